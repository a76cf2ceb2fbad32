/*
 * Tests DataTableHandler in both directions. ArrayToDataTable turns a jagged string array into a
 * table, and DataTableToFile writes a table to Resources/file.csv, which the tests read back with
 * CsvHandler or as raw lines. Both file tests share that one path, so each deletes it when done.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using SelleBex.Handlers;
using Xunit;

namespace GarroRia.Handlers
{
    public class DataTableHandlerTests
    {
        private readonly DataTableHandler _dataTableHandler;
        private const string DtPath = "Resources/file.csv";

        public DataTableHandlerTests()
        {
            _dataTableHandler = new DataTableHandler();
        }

        [Fact]
        public void ArrayToDataTableTest()
        {
            // The first inner array supplies the column names and each later one a row, so this
            // yields columns id and name and a single data row.
            var arr = new string[][] { new string[] { "id", "name" }, new string[] { "1", "sth, sth" } };

            DataTable dt = _dataTableHandler.ArrayToDataTable(arr);

            Assert.Equal("id", dt.Columns[0].ToString());
            Assert.Equal("name", dt.Columns[1].ToString());
            Assert.Equal("1", dt.Rows[0][0].ToString());
            Assert.Equal("sth, sth", dt.Rows[0][1].ToString());
        }

        [Fact]
        public void DataTableToFileTest()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("id", typeof(String));
            dt.Columns.Add("name", typeof(string));
            dt.Rows.Add("1", "sth, sth");

            _dataTableHandler.DataTableToFile(dt, DtPath, true, ",");

            // Reading back through CsvHandler makes this a round trip: the field holding a comma
            // and a space must pass through the writer and the reader unchanged.
            DataTable dt2 = new CsvHandler().CsvToDataTable(DtPath);

            Assert.Equal(dt.Rows[0][0].ToString(), dt2.Rows[0][0].ToString());
            Assert.Equal(dt.Rows[0][1].ToString(), dt2.Rows[0][1].ToString());
            Assert.Equal(dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName),
                dt2.Columns.Cast<DataColumn>().Select(c => c.ColumnName));

            File.Delete(DtPath);
        }

        [Fact]
        public void DataTableToFileKeepsNumbersAndConvertsDatesTest()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("amount", typeof(string));
            dt.Columns.Add("date", typeof(DateTime));
            // The amount goes into a string column as the text "2.5", while the date column is
            // typed DateTime, so the writer gets one value of each kind.
            dt.Rows.Add("2.5", new DateTime(2015, 1, 1));

            _dataTableHandler.DataTableToFile(dt, DtPath, true, ",");

            // A number that also parses as a date stays a number; a date becomes Unix seconds.
            Assert.Equal("\"2.5\",\"1420070400\"", File.ReadAllLines(DtPath)[1]);
            File.Delete(DtPath);
        }
    }
}
