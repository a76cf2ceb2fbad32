/*
 * Runs PrepareClassifiersService.Call on the Resources/Datasets/prepareClassifiers data and checks
 * the files it writes under Resources/PrepareClassifiers. It expects a model file and an
 * evaluation file for each name in the service's RegressionClassifiers list, plus an optimal
 * model. The test then deletes those files so the next run starts from the same state.
 */
using System.IO;
using SelleBex.Services.PrepareClassifiers;
using Microsoft.Extensions.Logging;
using Moq;
using Xunit;

namespace GarroRia.Services
{
    public class PrepareClassifiersServiceTest
    {
        private readonly PrepareClassifiersService _service;
        /// <summary>
        /// The field is static, yet the constructor refills it from
        /// PrepareClassifiersService.RegressionClassifiers for each test instance xUnit creates.
        /// </summary>
        private static string[] _regressionClassifiers;
        private const string CompanyPath = "Resources/Datasets/prepareClassifiers";
        private const string ClassifiersFolderPath = "Resources/PrepareClassifiers";
        private const string Model = "Model.zip";
        private const string Eval = "Eval.txt";
        private const string Optimal = "Optimal";

        public PrepareClassifiersServiceTest()
        {
            ILogger<PrepareClassifiersService> logger = new Mock<ILogger<PrepareClassifiersService>>().Object;
            _service = new PrepareClassifiersService(logger);
            _regressionClassifiers = PrepareClassifiersService.RegressionClassifiers;
        }

        [Fact]
        public void CallTest()
        {
            _service.Call(CompanyPath, 1, ClassifiersFolderPath);

            foreach (var regClass in _regressionClassifiers)
            {
                // Each path uses the classifier name both as the folder and as the file prefix;
                // for a name X, the expected model is Resources/PrepareClassifiers/X/XModel.zip.
                Assert.True(File.Exists(Path.Combine(ClassifiersFolderPath, regClass, $"{regClass}{Model}")));
                Assert.True(File.Exists(Path.Combine(ClassifiersFolderPath, regClass, $"{regClass}{Eval}")));
            }

            Assert.True(File.Exists(Path.Combine(ClassifiersFolderPath, Optimal, "OptimalModel.zip")));

            foreach (var regClass in _regressionClassifiers)
            {
                File.Delete(Path.Combine(ClassifiersFolderPath, regClass, $"{regClass}{Model}"));
                File.Delete(Path.Combine(ClassifiersFolderPath, regClass, $"{regClass}{Eval}"));
            }

            File.Delete(Path.Combine(ClassifiersFolderPath, Optimal, "OptimalModel.zip"));
        }
    }
}
