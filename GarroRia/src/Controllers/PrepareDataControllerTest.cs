/*
 * Tests for the data controller. Most wire it to Moq mocks and only verify which service call an
 * action makes. One builds the real services from appsettings.json and runs the full import,
 * prepare and clean path against a folder under Resources/Datasets. Failure handling is checked
 * through the prepare mock's default answer.
 */
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using SelleBex.Controllers;
using SelleBex.Services;
using SelleBex.Services.PrepareData;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Moq;
using Xunit;

namespace GarroRia.Controllers
{
    public class PrepareDataControllerTest
    {
        private readonly Mock<IImportDatasetsService> _importDatasetsService;
        private readonly Mock<ICleanService> _clean;
        private readonly PrepareDataController _controller;

        private const string ExampleString = "str";

        public PrepareDataControllerTest()
        {
            // An unconfigured IConfiguration mock returns null for any value it is asked for; its
            // sections are mocks too, as GetConnectionString reads the ConnectionStrings section.
            Mock<IConfiguration> configuration = new Mock<IConfiguration> {DefaultValue = DefaultValue.Mock};
            Mock<ILogger<PrepareDataController>> logger =
                new Mock<ILogger<PrepareDataController>>();
            _importDatasetsService = new Mock<IImportDatasetsService>();
            Mock<IPrepareClassificationDatasetService> prepareClassificationDatasetService =
                new Mock<IPrepareClassificationDatasetService>();
            // Kept as a field so tests can verify the clean calls the controller makes.
            _clean = new Mock<ICleanService>();
            _controller =
                new PrepareDataController(configuration.Object, logger.Object, _importDatasetsService.Object,
                    prepareClassificationDatasetService.Object, _clean.Object);
        }

        [Fact]
        public void CleanTest()
        {
            _controller.Clean(ExampleString);
            _clean.Verify(a => a.RemoveHelpFiles(ExampleString));
        }

        [Fact]
        public void ImportPrepareCleanTest()
        {
            // The real services, with the API's settings and the SQL Server stand-in running.
            var configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
            // CreateDirectory returns the folder even if it already exists; FullName gives the
            // later check and delete an absolute path.
            var path = Directory.CreateDirectory("Resources/Datasets/company-1").FullName;
            var controller = new PrepareDataController(configuration, new Mock<ILogger<PrepareDataController>>().Object,
                new ImportDatasetsService(new Mock<ILogger<ImportDatasetsService>>().Object),
                new PrepareClassificationDatasetService(new Mock<ILogger<PrepareClassificationDatasetService>>().Object),
                new CleanService(new Mock<ILogger<CleanService>>().Object));

            var result = Assert.IsType<ObjectResult>(controller.ImportPrepareClean("company-1"));

            Assert.Equal(201, result.StatusCode);
            // After a successful run only manufacture_command_ex.csv should remain, so any other
            // file left in the folder fails the test.
            Assert.Equal(new[] {"manufacture_command_ex.csv"}, Directory.GetFiles(path).Select(Path.GetFileName));
            // The recursive delete removes the folder and everything in it.
            Directory.Delete(path, true);
        }

        [Fact]
        public void ImportPrepareCleanKeepsHelpFilesWhenPrepareFailsTest()
        {
            // The prepare mock answers false.
            var result = Assert.IsType<ObjectResult>(_controller.ImportPrepareClean(ExampleString));

            Assert.Equal(404, result.StatusCode);
            // Times.Never with It.IsAny checks that RemoveHelpFiles was not called with any
            // argument.
            _clean.Verify(a => a.RemoveHelpFiles(It.IsAny<string>()), Times.Never);
        }

        [Fact]
        public void ImportTest()
        {
            _controller.Import(ExampleString);
            // The first argument is null because the mocked configuration yields no connection
            // string.
            _importDatasetsService.Verify(a => a.Import(null, ExampleString));
        }
    }
}
