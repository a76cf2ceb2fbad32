using System.IO;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Moq;
using SelleBex.Handlers;
using SelleBex.Services.PrepareData;
using Xunit;

namespace GarroRia.Services
{
    /// <summary>
    /// Imports the sample company from the SQL Server stand-in, which must be running with the
    /// sample database where the API's settings point for company-1.
    /// </summary>
    public class ImportDatasetsServiceTest
    {
        private const string Company = "import";

        [Fact]
        public void ImportTest()
        {
            var configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
            var path = Path.Combine("Resources/Datasets/", Company);
            Directory.CreateDirectory(path);

            new ImportDatasetsService(new Mock<ILogger<ImportDatasetsService>>().Object)
                .Import(configuration.GetConnectionString("company-1"), Company);

            // The adapter's "id1" is named back to "id", beside the link's own "ID".
            var material = File.ReadLines(Path.Combine(path, "material.csv")).ToList();
            Assert.Equal("ID,id,name,material,id_down,name_down,amount", material[0]);
            Assert.Equal(12, material.Count - 1);
            Assert.Equal(14, new CsvHandler().CsvToDataTable(Path.Combine(path, "stock_price.csv")).Rows.Count);
            Assert.StartsWith("nazev1,nazev,TAC,id", File.ReadLines(Path.Combine(path, "slozitost.csv")).First());
            Assert.StartsWith("id,product_name,store_group,load_unload,amount,sign_amount,date",
                File.ReadLines(Path.Combine(path, "stock_load.csv")).First());

            // The command still running: its start as Unix seconds (2017-11-02 06:00 UTC), no end.
            var open = new CsvHandler().CsvToDataTable(Path.Combine(path, "manufacture_command.csv"))
                .Select("superior_command = 'P2014-001'").Single();
            Assert.Equal("1509602400", open["start_date"]);
            Assert.Equal("", open["end_date"]);
            Assert.Equal("DIL-B1", open["product_id"]);

            Directory.Delete(path, true);
        }
    }
}
