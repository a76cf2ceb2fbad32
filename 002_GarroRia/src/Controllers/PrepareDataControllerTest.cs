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
        /// <summary>
        /// Only the import and clean-up mocks are kept as fields, because these are the only
        /// services the tests verify.
        /// </summary>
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
            _clean = new Mock<ICleanService>();
            // The constructor argument order must match the controller's signature.
            _controller =
                new PrepareDataController(configuration.Object, logger.Object, _importDatasetsService.Object,
                    prepareClassificationDatasetService.Object, _clean.Object);
        }

        [Fact]
        public void CleanTest()
        {
            _controller.Clean(ExampleString);
            // The same string passed to Clean is expected to reach RemoveHelpFiles unchanged.
            _clean.Verify(a => a.RemoveHelpFiles(ExampleString));
        }

        [Fact]
        public void ImportTest()
        {
            _controller.Import(ExampleString);
            // The first argument must be null; Verify with a null literal matches only a call that
            // passes null.
            _importDatasetsService.Verify(a => a.Import(null, ExampleString));
        }
    }
}
