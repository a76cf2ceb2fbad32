using System;
using System.Data;
using System.Globalization;
using System.IO;
using SelleBex.Models;

namespace SelleBex.Handlers
{
    public class DataTableHandler
    {
        /// <summary>
        /// Converts two dimensional string array to datatable type.
        /// </summary>
        /// <param name="arr"></param>
        /// <returns></returns>
        public DataTable ArrayToDataTable(string[][] arr)
        {
            // The first record becomes the column names, and every later record becomes one row.
            var dt = new DataTable();

            var rows = arr.Length;
            // Throws on an empty array; each later record must have at least as many fields as the
            // header, or the indexer throws.
            var cols = arr[0].Length;

            for (var i = 0; i < cols; i++)
            {
                dt.Columns.Add(arr[0][i]);
            }

            for (var row = 1; row < rows; row++)
            {
                var newRow = dt.NewRow();
                for (var col = 0; col < cols; col++)
                {
                    // Every field is stored as the text read, so readers cast each cell to string.
                    newRow[col] = arr[row][col];
                }
                dt.Rows.Add(newRow);
            }

            return dt;
        }

        /// <summary>
        /// Converts datatable to file
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="fileOutputPath"></param>
        /// <param name="firstRowIsColumnHeader"></param>
        /// <param name="separator"></param>
        public void DataTableToFile(DataTable dataSource, string fileOutputPath, bool firstRowIsColumnHeader = true,
            string separator = ",")
        {
            // Overwrites any existing file; the writer is not disposed if a write throws.
            var outputFile = new StreamWriter(fileOutputPath, false);

            var cols = dataSource.Columns.Count;

            if (firstRowIsColumnHeader)
            {
                for (var col = 0; col < cols; col++)
                {
                    outputFile.Write(dataSource.Columns[col]);
                    if (col < cols - 1)
                        outputFile.Write(separator);
                }

                outputFile.Write(outputFile.NewLine);
            }


            foreach (DataRow row in dataSource.Rows)
            {
                for (var col = 0; col < cols; col++)
                {
                    // DBNull cells are written as nothing between separators, with no quotes.
                    if (!Convert.IsDBNull(row[col]))
                    {
                        var value = row[col].ToString();

                        if (value.Length != 0)
                        {
                            // Any value that parses as a date, in the current culture, is replaced
                            // by its Unix seconds; numbers are kept as they are.
                            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                                && DateTime.TryParse(value, out var tempDate))
                            {
                                var seconds = UnixTimestamp.FromDateTime(tempDate).SecondsSinceEpoch;
                                value = $"{seconds}";
                            }
                        }

                        // Embedded quotes are doubled and every value is quoted, following the
                        // usual CSV quoting rule.
                        if (value.Contains("\""))
                        {
                            value = value.Replace("\"", "\"\"");
                        }

                        value = "\"" + value + "\"";
                        outputFile.Write(value);
                    }

                    if (col < cols - 1)
                        outputFile.Write(separator);
                }

                outputFile.Write(outputFile.NewLine);
            }

            outputFile.Close();
        }
    }
}
