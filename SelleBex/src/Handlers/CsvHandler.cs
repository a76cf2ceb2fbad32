/*
 * Reads CSV records, from a file path or an open stream, with CsvTextFieldParser into an array
 * holding one field array per record. It then turns that array into a DataTable through
 * DataTableHandler.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using NotVisualBasic.FileIO;

namespace SelleBex.Handlers
{
    public class CsvHandler
    {
        private readonly DataTableHandler _handler;

        public CsvHandler()
        {
            _handler = new DataTableHandler();
        }

        /// <summary>
        /// Converts csv file to Datatable
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public DataTable CsvToDataTable(string filePath)
        {
            // Passing true keeps the first record, which ArrayToDataTable then uses as column
            // names; both public overloads do this.
            return _handler.ArrayToDataTable(CsvToArray(filePath, true));
        }

        public DataTable CsvToDataTable(Stream stream)
        {
            return _handler.ArrayToDataTable(CsvToArray(stream, true));
        }

        /// <summary>
        /// Converts csv file to two dimenstional array of strings
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="includingHeader"></param>
        /// <returns></returns>
        private string[][] CsvToArray(string filePath, bool includingHeader)
        {
            var lines = new List<string[]>();

            using (var csvReader = new CsvTextFieldParser(filePath))
            {
                // With false, the first record would be read and dropped, and on empty input even
                // that read is skipped.
                if (!includingHeader)
                {
                    if (!csvReader.EndOfData)
                        csvReader.ReadFields();
                }

                // Records are kept with as many fields as they had. ArrayToDataTable later reads
                // as many fields from each row as the header has, so a shorter record makes it
                // throw.
                while (!csvReader.EndOfData)
                {
                    string[] fields = csvReader.ReadFields();
                    lines.Add(fields);
                }
            }

            return lines.ToArray();
        }

        /// <summary>
        /// This overload reads the same way as the path overload, but from a stream the caller has
        /// already opened.
        /// </summary>
        private string[][] CsvToArray(Stream stream, bool includingHeader)
        {
            var lines = new List<string[]>();

            using (var csvReader = new CsvTextFieldParser(stream))
            {
                if (!includingHeader)
                {
                    if (!csvReader.EndOfData)
                        csvReader.ReadFields();
                }

                while (!csvReader.EndOfData)
                {
                    string[] fields = csvReader.ReadFields();
                    lines.Add(fields);
                }
            }

            return lines.ToArray();
        }
    }
}
