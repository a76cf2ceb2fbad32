/*
 * Unit tests for the classifier controller: each test builds a JObject request body, calls one
 * action on a controller wired to Moq mocks, and verifies the service call and path that the
 * action produced. Expected paths are rebuilt in the test from the same JSON keys, so a change in
 * how the controller joins them shows up as a Verify failure. xUnit creates a new instance for
 * every test, so mocks never carry setups or recorded calls between tests. Two tests go beyond
 * mocks: one runs two concurrent requests, and one writes a real zip under
 * Resources/CreatedClassifiers.
 */
using System;
using System.IO;
using System.Threading;
using SelleBex.Controllers;
using SelleBex.Services;
using SelleBex.Services.PrepareClassifiers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Moq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarroRia.Controllers
{
    public class PrepareClassifiersControllerTests
    {
        private readonly Mock<IPrepareTrainTestDatasetService> _prepareTrainTestDatasetService;
        private readonly Mock<IPrepareClassifiersService> _prepareClassifiersService;
        private readonly Mock<ICleanService> _cleanService;
        /// <summary>
        /// The three service mocks stay as fields so tests can Verify them after calling this
        /// controller.
        /// </summary>
        private readonly PrepareClassifiersController _classifiersController;
        
        private const string Zip = ".zip";
        /// <summary>
        /// Company value used in the bodies; expected dataset paths append it to
        /// Resources/Datasets/.
        /// </summary>
        private const string CompanyValue = "str";
        /// <summary>
        /// JSON keys the controller reads, reused here to recompute the file names it should build.
        /// </summary>
        private const string StartYearTrain = "start_year_train";
        private const string EndYearTrain = "end_year_train";
        private const string StartYearTest = "start_year_test";
        private const string EndYearTest = "end_year_test";
        private const string Company = "company";
        private const string NumOfFolds = "num_of_folds";

        public PrepareClassifiersControllerTests()
        {
            _prepareTrainTestDatasetService = new Mock<IPrepareTrainTestDatasetService>();
            // The logger mock stays local because no test inspects logging.
            Mock<ILogger<PrepareClassifiersController>> logger =
                new Mock<ILogger<PrepareClassifiersController>>();
            _prepareClassifiersService = new Mock<IPrepareClassifiersService>();
            _cleanService = new Mock<ICleanService>();
            _classifiersController = new PrepareClassifiersController(_prepareTrainTestDatasetService.Object,
                logger.Object, _prepareClassifiersService.Object, _cleanService.Object);
        }

        [Fact]
        public void RemoveAllClassifiersTest()
        {
            _classifiersController.RemoveAllClassifiers();
            // Verify matches the argument exactly, including the trailing slash of the directory.
            _cleanService.Verify(a => a.RemoveAllFiles("Resources/CreatedClassifiers/"));
        }

        [Fact]
        public void RemoveClassifierTest()
        {
            // This body has no company or num_of_folds, so GetValue returns null for both and
            // string.Concat treats them as empty, giving Resources/CreatedClassifiers/2222.zip.
            const string jsonString = @"{
            ""start_year_train"":""2"",
            ""end_year_train"":""2"",
            ""start_year_test"":""2"",
            ""end_year_test"":""2"",}";
            JObject json = JObject.Parse(jsonString);

            var startYearTrainStr = (string) json.GetValue(StartYearTrain);
            var endYearTrainStr = (string) json.GetValue(EndYearTrain);
            var startYearTestStr = (string) json.GetValue(StartYearTest);
            var endYearTestStr = (string) json.GetValue(EndYearTest);
            var companyStr = (string) json.GetValue(Company);
            var numOfFoldsStr = (string) json.GetValue(NumOfFolds);

            string classifiersPath = Path.Combine("Resources/CreatedClassifiers/",
                string.Concat(startYearTrainStr, endYearTrainStr, startYearTestStr, endYearTestStr, companyStr,
                    numOfFoldsStr) + Zip);

            _classifiersController.RemoveClassifier(json);

            _cleanService.Verify(a => a.RemoveFileIfExists(classifiersPath));
        }

        [Fact]
        public void PrepareTrainTestTest()
        {
            const string jsonString = @"{
            ""start_year_train"":""2"",
            ""end_year_train"":""2"",
            ""start_year_test"":""2"",
            ""end_year_test"":""2"",
            ""company"":""str"",}";
            string companyPath = Path.Combine("Resources/Datasets/", CompanyValue);
            JObject json = JObject.Parse(jsonString);

            _classifiersController.PrepareTrainTest(json);

            // The year strings must arrive parsed as the ints 2, and the company as the path
            // Resources/Datasets/str.
            _prepareTrainTestDatasetService.Verify(a => a.Prepare(2, 2, 2, 2, companyPath));
        }

        [Fact]
        public void ClassifiersTest()
        {
            const string jsonString = @"{
            ""company"":""str"",
            ""num_of_folds"":""2"",}";
            
            JObject json = JObject.Parse(jsonString);
            _classifiersController.PrepareClassifiers(json);
            
            string companyPath = Path.Combine("Resources/Datasets/", CompanyValue);

            // The string "2" for num_of_folds must arrive as the int 2, with
            // Resources/Classifiers/ as the output folder.
            _prepareClassifiersService.Verify(a => a.Call(companyPath,2,"Resources/Classifiers/"));
        }

        [Fact]
        public void ClassifiersOneAtATimeTest()
        {
            // Every request trains in Resources/Classifiers/, so a second one waits for the first.
            var running = 0;
            var overlapped = false;
            // The callback counts how many calls are inside at once; any moment with two inside
            // sets overlapped.
            _prepareClassifiersService.Setup(a => a.Call(It.IsAny<string>(), It.IsAny<int>(), It.IsAny<string>()))
                .Callback(() =>
                {
                    overlapped |= Interlocked.Increment(ref running) > 1;
                    // The sleep keeps the first call inside long enough that a second call running
                    // alongside it would be counted.
                    Thread.Sleep(500);
                    Interlocked.Decrement(ref running);
                });
            JObject json = JObject.Parse(@"{""company"":""str"",""num_of_folds"":""2""}");

            // One request runs on a new thread and one on the test thread; Join waits for both
            // before the assertion.
            var other = new Thread(() => _classifiersController.PrepareClassifiers(json));
            other.Start();
            _classifiersController.PrepareClassifiers(json);
            other.Join();

            Assert.False(overlapped);
        }

        [Fact]
        public void DownloadTest()
        {
            JObject json = JObject.Parse(@"{""company"":""str"",""num_of_folds"":""2""}");
            // str2.zip is the company plus num_of_folds from this body, which is the name the
            // download is expected to find.
            Directory.CreateDirectory("Resources/CreatedClassifiers");
            File.WriteAllBytes("Resources/CreatedClassifiers/str2.zip", new byte[] {1, 2});
            // A controller built with new has no HttpContext, so a default one is supplied for the
            // action.
            _classifiersController.ControllerContext = new ControllerContext {HttpContext = new DefaultHttpContext()};

            var result = Assert.IsType<FileContentResult>(_classifiersController.Download(json));
            Assert.Equal("Classifiers.zip", result.FileDownloadName);
            Assert.Equal(new byte[] {1, 2}, result.FileContents);

            // Another body names no zip.
            File.Delete("Resources/CreatedClassifiers/str2.zip");
            // With the zip deleted, the same body finds no file and the action answers with status
            // 406.
            Assert.Equal(406, Assert.IsType<ObjectResult>(_classifiersController.Download(json)).StatusCode);
        }

        [Fact]
        public void PrepareTrainTestClassifiersClean()
        {
            const string jsonString = @"{
            ""start_year_train"":""2"",
            ""end_year_train"":""2"",
            ""start_year_test"":""2"",
            ""end_year_test"":""2"",
            ""num_of_folds"":""2"",
            ""company"":""str"",}";
            JObject json = JObject.Parse(jsonString);

            // A single call is expected to reach all three services: preparing the dataset,
            // training the classifiers and removing the created zip.
            _classifiersController.PrepareTrainTestClassifiersClean(json);
            
            string companyPath = Path.Combine("Resources/Datasets/", CompanyValue);
            
            _prepareTrainTestDatasetService.Verify(a => a.Prepare(2, 2, 2, 2, companyPath));
            _prepareClassifiersService.Verify(a => a.Call(companyPath,2,"Resources/Classifiers/"));

            var startYearTrainStr = (string) json.GetValue(StartYearTrain);
            var endYearTrainStr = (string) json.GetValue(EndYearTrain);
            var startYearTestStr = (string) json.GetValue(StartYearTest);
            var endYearTestStr = (string) json.GetValue(EndYearTest);
            var companyStr = (string) json.GetValue(Company);
            var numOfFoldsStr = (string) json.GetValue(NumOfFolds);
            
            // This body includes company and num_of_folds, so the expected path is
            // Resources/CreatedClassifiers/2222str2.zip.
            string classifiersPath = Path.Combine("Resources/CreatedClassifiers/",
                string.Concat(startYearTrainStr, endYearTrainStr, startYearTestStr, endYearTestStr, companyStr,
                    numOfFoldsStr) + Zip);
            
            _cleanService.Verify(a => a.RemoveFileIfExists(classifiersPath));
            
        }
    }
}
