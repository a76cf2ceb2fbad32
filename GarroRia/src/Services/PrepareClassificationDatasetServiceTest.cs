using System.IO;
using Microsoft.Extensions.Logging;
using Moq;
using SelleBex.Handlers;
using SelleBex.Services.PrepareData;
using Xunit;

namespace GarroRia.Services
{
    /// <summary>
    /// Runs Resources/Python/prepare_data.py through the service on five small CSVs and checks the
    /// features computed for one command.
    /// </summary>
    public class PrepareClassificationDatasetServiceTest
    {
        private const string Company = "prepareData";
        private const long Start = 1420070400;
        private const long Day = 86400;

        [Fact]
        public void PrepareDataTest()
        {
            var path = Path.Combine("Resources/Datasets/", Company);
            Directory.CreateDirectory(path);
            // Item C uses A, A uses B. The B command starting at Start meets the A command and an
            // open B command running.
            File.WriteAllLines(Path.Combine(path, "manufacture_command.csv"), new[]
            {
                "idd,amount,product_id,start_date,end_date",
                $"1,10,B,{Start},{Start + 10 * Day}",
                $"2,4,A,{Start - 5 * Day},{Start + 20 * Day}",
                $"3,6,B,{Start - 2 * Day},"
            });
            File.WriteAllLines(Path.Combine(path, "material.csv"), new[] {"id,id_down,amount", "A,B,2", "C,A,1"});
            File.WriteAllLines(Path.Combine(path, "stock_price.csv"), new[] {"id,manufacture_cost", "B,100", "B,200"});
            File.WriteAllLines(Path.Combine(path, "slozitost.csv"), new[] {"id,TAC", "B,1.5", "B,2.5"});
            // 5 in stock before the start, 3 more at it, 2 out 70 days after the end.
            File.WriteAllLines(Path.Combine(path, "stock_load.csv"), new[]
            {
                "id,sign_amount,date", $"B,5,{Start - Day}", $"B,3,{Start}", $"B,-2,{Start + 80 * Day}"
            });
            var service = new PrepareClassificationDatasetService(
                new Mock<ILogger<PrepareClassificationDatasetService>>().Object);

            Assert.True(service.PrepareData(Company, "python3"));

            var rows = new CsvHandler().CsvToDataTable(Path.Combine(path, "manufacture_command_ex.csv")).Rows;
            Assert.Equal(2, rows.Count);
            Assert.Equal("1", rows[1]["index"]);
            Assert.Equal(Start.ToString(), rows[1]["start_date"]);
            Assert.Equal("2", rows[1]["ongoing_all_command"]);
            Assert.Equal("1", rows[1]["ongoing_same_command"]);
            Assert.Equal("2", rows[1]["parent_depth"]);
            Assert.Equal("4", rows[1]["parent_pieces_order_mean"]);
            // Mean price 150 times the 5 pieces in stock just before the start.
            Assert.Equal("750", rows[1]["actual_cost"]);
            // 150 times the stock 60, 90, 120, 150 and 180 days after the end: 8 + 4 * 6.
            Assert.Equal("4800", rows[1]["cost_sin_2_6"]);

            // The script fails on a CSV without its columns; the older output is no success.
            File.WriteAllLines(Path.Combine(path, "stock_price.csv"), new[] {"id,cost", "B,100"});
            Assert.False(service.PrepareData(Company, "python3"));
            File.Delete(Path.Combine(path, "stock_price.csv"));
            Assert.False(service.PrepareData(Company, "python3"));
            Directory.Delete(path, true);
        }
    }
}
