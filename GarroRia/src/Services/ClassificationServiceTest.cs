/*
 * Runs ClassificationService.Call end to end. It passes a model loaded by ClassificationHandler
 * from Resources/Model.zip and a stream over Resources/manufactureClass.csv, then expects every
 * returned priority to lie from 0 to 2.
 */
using System.IO;
using SelleBex.Handlers;
using SelleBex.Services.Classification;
using Microsoft.Extensions.Logging;
using Microsoft.ML;
using Moq;
using Xunit;

namespace GarroRia.Services
{
    public class ClassificationServiceTest
    {
        private readonly ClassificationService _service;
        private readonly ClassificationHandler _classificationHandler;
        private const string ModelPath = "Resources/Model.zip";
        private const string ManufactureClass = "Resources/manufactureClass.csv";

        public ClassificationServiceTest()
        {
            // The logger is a bare Moq mock, so any logging calls the service makes do nothing.
            ILogger<ClassificationService> logger = new Mock<ILogger<ClassificationService>>().Object;
            _service = new ClassificationService(logger);
            _classificationHandler = new ClassificationHandler();
        }

        [Fact]
        public void ClassifyTest()
        {
            var model = _classificationHandler.LoadModel(new MLContext(), ModelPath);
            var stream = File.Open(ManufactureClass, FileMode.Open);

            var result = _service.Call(model, stream);

            // If Call returns no items, the loop asserts nothing and the test passes.
            foreach (var manufacturePriority in result)
            {
                Assert.True(IsWithin(manufacturePriority.Priority, 0, 2));
            }
        }

        /// <summary>
        /// Both bounds are inclusive, so 0 and 2 count as within range.
        /// </summary>
        private bool IsWithin(int value, int minimum, int maximum)
        {
            return value >= minimum && value <= maximum;
        }
    }
}
