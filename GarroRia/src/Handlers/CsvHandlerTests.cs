/*
 * Reads Resources/test.csv through CsvHandler and expects the header line to become the column
 * names. It also expects the second field of the first row to come back whole as "sth,sth", not
 * split at its comma.
 */
using System.Data;
using SelleBex.Handlers;
using Xunit;

namespace GarroRia.Handlers
{
    public class CsvHandlerTests
    {
        private readonly CsvHandler _csvHandler;
        private const string CsvPath = "Resources/test.csv";

        public CsvHandlerTests()
        {
            _csvHandler = new CsvHandler();
        }

        [Fact]
        public void CsvToDataTableTest()
        {
            DataTable dt = _csvHandler.CsvToDataTable(CsvPath);

            Assert.Equal("id", dt.Columns[0].ToString());
            Assert.Equal("name", dt.Columns[1].ToString());
            Assert.Equal("1", dt.Rows[0][0].ToString());
            Assert.Equal("sth,sth", dt.Rows[0][1].ToString());
        }
    }
}
