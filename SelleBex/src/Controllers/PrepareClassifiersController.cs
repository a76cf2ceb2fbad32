/*
 * Exposes HTTP actions that prepare a company's train and test datasets, train classifiers into a
 * shared classifiers folder, pack that folder into a zip under the models folder, and later
 * download or delete those zips. Each request body is a JObject whose year, company and fold
 * fields are cast directly. CreateUniqueName concatenates the same fields to name the zip, so a
 * later Download or RemoveClassifier must send the same values. Every path built from request data
 * goes through CombineWithinBase, which rejects names that resolve outside their base folder.
 * Training, zipping and emptying the classifiers folder run under one static lock. Each action
 * catches any exception, logs it and answers with its own error status and the exception message.
 */
using SelleBex.Constants;
using SelleBex.Models;
using SelleBex.Services;
using SelleBex.Services.PrepareClassifiers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Swashbuckle.AspNetCore.Filters;
using System;
using System.IO;
using System.IO.Compression;

namespace SelleBex.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class PrepareClassifiersController : Controller
    {
        private readonly IPrepareTrainTestDatasetService
            _prepareTrainTestDatasetService;

        private readonly IPrepareClassifiersService
            _prepareClassifiersService;

        private readonly ICleanService _clean;

        private readonly ILogger<PrepareClassifiersController> _logger;

        /// <summary>
        /// Resources/Classifiers/ is the working folder of every request, so the requests that
        /// write, zip and empty it take this lock one at a time.
        /// </summary>
        private static readonly object ClassifiersLock = new object();

        private const string ClassifiersResultName = "Classifiers.zip";
        private const string Zip = ".zip";
        private const string ContentType = "application/zip";

        /// <summary>
        /// These keys are read both by the actions and by CreateUniqueName, so renaming one changes
        /// how bodies are parsed and what the zips are called.
        /// </summary>
        private const string StartYearTrain = "start_year_train";
        private const string EndYearTrain = "end_year_train";
        private const string StartYearTest = "start_year_test";
        private const string EndYearTest = "end_year_test";
        private const string Company = "company";
        private const string NumOfFolds = "num_of_folds";

        public PrepareClassifiersController(IPrepareTrainTestDatasetService prepareTrainTestDatasetService,
            ILogger<PrepareClassifiersController> logger, IPrepareClassifiersService prepareClassifiersService,
            ICleanService clean)
        {
            _prepareTrainTestDatasetService = prepareTrainTestDatasetService;
            _logger = logger;
            _prepareClassifiersService = prepareClassifiersService;
            _clean = clean;
        }

        /// <summary>
        /// Answer with success message and prepared classifiers; the train and test datasets are removed afterwards.
        /// </summary>
        [HttpPost("[action]")]
        [SwaggerRequestExample(typeof(JObject), typeof(PrepareTrainTestClassifiersCleanExample))]
        [ProducesResponseType(200)]
        [ProducesResponseType(500)]
        public IActionResult PrepareTrainTestClassifiersClean([FromBody] JObject data)
        {
            try
            {
                // Each explicit JToken cast throws when its key is missing or its value cannot
                // become an int, so a malformed body ends in the catch below with status 500.
                var start_year_train = (int) data.GetValue(StartYearTrain);
                var end_year_train = (int) data.GetValue(EndYearTrain);
                var start_year_test = (int) data.GetValue(StartYearTest);
                var end_year_test = (int) data.GetValue(EndYearTest);
                var company = (string) data.GetValue(Company);
                var num_of_folds = (int) data.GetValue(NumOfFolds);
                // The company value selects a subfolder of the datasets folder; CombineWithinBase
                // throws for a name such as "../x", and Path.Combine itself throws on a null
                // company.
                var path = CombineWithinBase(PathConstants.Datasets, company);

                // Parsing and the path check happen before the lock, so a bad body fails without
                // waiting for another request's training.
                lock (ClassifiersLock)
                {
                    // Prepare receives the company folder, and the train and test dataset files in
                    // that same folder are removed at the end of this block.
                    _prepareTrainTestDatasetService.Prepare(start_year_train, end_year_train, start_year_test,
                        end_year_test, path);

                    // Resources/Classifiers/ is shared by all requests, so the lock keeps the sets,
                    // the training, the zip and the cleanup of overlapping requests apart.
                    _prepareClassifiersService.Call(path, num_of_folds, PathConstants.Classifiers);


                    // The zip name comes from the raw request values: with train years 2015 to
                    // 2018, test years 2019 to 2019, company "abc" and 5 folds it is
                    // "2015201820192019abc5", stored as "2015201820192019abc5.zip".
                    var unique = CreateUniqueName(data);

                    var resultsPath =
                        CombineWithinBase(PathConstants.Models, unique + Zip);

                    // ZipFile.CreateFromDirectory throws IOException when its target already
                    // exists, so a zip from an earlier identical request is deleted first and
                    // replaced.
                    _clean.RemoveFileIfExists(resultsPath);

                    // The zip must be written before the classifiers folder is emptied on the next
                    // line, because it packs that folder's current contents.
                    ZipFile.CreateFromDirectory(PathConstants.Classifiers, resultsPath);

                    _clean.RemoveClassifiers(PathConstants.Classifiers);

                    // These files are removed only after training and zipping succeed; an
                    // exception earlier leaves them in place.
                    _clean.RemoveFileIfExists(Path.Combine(path, PathConstants.TrainDataset));
                    _clean.RemoveFileIfExists(Path.Combine(path, PathConstants.TestDataset));
                }

                return Ok("Classifiers were successfully saved.");
            }
            catch (Exception e)
            {
                // The log gets the full exception text including its stack trace, while the client
                // gets only e.Message.
                _logger.LogError($"Something went wrong: {e}");
                return StatusCode(500, "Unsuccessful: " + e.Message);
            }
        }


        /// <summary>
        /// Removes specified classifiers.
        /// </summary>
        [HttpDelete("[action]")]
        [SwaggerRequestExample(typeof(JObject), typeof(PrepareTrainTestClassifiersCleanExample))]
        [ProducesResponseType(200)]
        [ProducesResponseType(500)]
        public IActionResult RemoveClassifier([FromBody] JObject data)
        {
            try
            {
                // The zip name is rebuilt from the same six fields the creating action used, so
                // the body must repeat those values; any other fields are ignored.
                var unique = CreateUniqueName(data);

                var resultsPath =
                    CombineWithinBase(PathConstants.Models, unique + Zip);

                // No existence check is made here; the answer is 200 whenever RemoveFileIfExists
                // returns without throwing.
                _clean.RemoveFileIfExists(resultsPath);

                return Ok();
            }
            catch (Exception e)
            {
                _logger.LogError($"Something went wrong: {e}");
                return StatusCode(500, "Unsuccessful: " + e.Message);
            }
        }

        /// <summary>
        /// Removes all created classifiers.
        /// </summary>
        [HttpDelete("[action]")]
        [ProducesResponseType(200)]
        [ProducesResponseType(500)]
        public IActionResult RemoveAllClassifiers()
        {
            try
            {
                // The whole models folder is handed to the clean service; no request data is read,
                // so no path here comes from the client.
                _clean.RemoveAllFiles(PathConstants.Models);

                return Ok();
            }
            catch (Exception e)
            {
                _logger.LogError($"Something went wrong: {e}");
                return StatusCode(500, "Unsuccessful: " + e.Message);
            }
        }

        /// <summary>
        /// Answer with success message and prepared train and test datasets.
        /// </summary>
        [HttpPost("[action]")]
        [SwaggerRequestExample(typeof(JObject), typeof(TrainTestExample))]
        [ProducesResponseType(201)] // Created
        [ProducesResponseType(404)] // Not found.
        public IActionResult PrepareTrainTest([FromBody] JObject data)
        {
            try
            {
                // These are the same casts as in the full pipeline, but here any failure,
                // including a malformed body, is answered with 404.
                var start_year_train = (int) data.GetValue(StartYearTrain);
                var end_year_train = (int) data.GetValue(EndYearTrain);
                var start_year_test = (int) data.GetValue(StartYearTest);
                var end_year_test = (int) data.GetValue(EndYearTest);
                var company = (string) data.GetValue(Company);
                var path = CombineWithinBase(PathConstants.Datasets, company);

                // Only Prepare runs here, outside ClassifiersLock, and the files it leaves in the
                // company folder are not removed by this action.
                _prepareTrainTestDatasetService.Prepare(start_year_train, end_year_train, start_year_test,
                    end_year_test, path);

                return StatusCode(201, "Train and test dataset where saved to: " + company + " folder.");
            }
            catch (Exception e)
            {
                _logger.LogError($"Something went wrong: {e}");
                return StatusCode(404, "Unsuccessful: " + e.Message);
            }
        }

        /// <summary>
        /// Answer with success message and prepared classifiers.
        /// </summary>
        [HttpPost("[action]")]
        [SwaggerRequestExample(typeof(JObject), typeof(PrepareClassifiersExample))]
        [ProducesResponseType(201)] // Created
        [ProducesResponseType(404)] // Not found
        public IActionResult PrepareClassifiers([FromBody] JObject data)
        {
            try
            {
                var company = (string) data.GetValue(Company);
                var path = CombineWithinBase(PathConstants.Datasets, company);
                // No years are parsed here; the year fields in the body affect only the zip name,
                // and a missing one simply drops out of it.
                var num_of_folds = (int) data.GetValue(NumOfFolds);

                lock (ClassifiersLock)
                {
                    _prepareClassifiersService.Call(path, num_of_folds, PathConstants.Classifiers);


                    var unique = CreateUniqueName(data);

                    var resultsPath =
                        CombineWithinBase(PathConstants.Models, unique + Zip);

                    _clean.RemoveFileIfExists(resultsPath);

                    ZipFile.CreateFromDirectory(PathConstants.Classifiers, resultsPath);

                    // Unlike PrepareTrainTestClassifiersClean, this action keeps the train and
                    // test files in the company folder.
                    _clean.RemoveClassifiers(PathConstants.Classifiers);
                }

                return StatusCode(201, "Classifiers were successfully saved.");
            }
            catch (Exception e)
            {
                _logger.LogError($"Something went wrong: {e}");
                return StatusCode(404, "Unsuccessful: " + e.Message);
            }
        }

        /// <summary>
        /// Downloads requested zip file with classifiers. As a params, one must give same data that he
        /// gave in method PrepareClassifiers because zip file has unique name produced from these params.
        /// </summary>
        [HttpPost("[action]")]
        [SwaggerRequestExample(typeof(JObject), typeof(PrepareTrainTestClassifiersCleanExample))]
        [ProducesResponseType(200)]
        [ProducesResponseType(406)] // Not acceptable.
        public IActionResult Download([FromBody] JObject data)
        {
            try
            {
                // A body that differs in any of the six fields gives another name, and
                // File.ReadAllBytes then throws FileNotFoundException, which is answered with 406.
                var unique = CreateUniqueName(data);

                this.HttpContext.Response.ContentType = ContentType;


                // The whole zip is read into memory before the response is built, and this read
                // does not take ClassifiersLock.
                return new FileContentResult(
                    System.IO.File.ReadAllBytes(CombineWithinBase(PathConstants.Models, unique + Zip)),
                    ContentType)
                {
                    // Every download is offered as Classifiers.zip, whatever name it is stored
                    // under.
                    FileDownloadName = ClassifiersResultName
                };
            }
            catch (Exception e)
            {
                _logger.LogError($"Something went wrong: {e}");
                return StatusCode(406, "Unsuccessful: " + e.Message);
            }
        }

        /// <summary>
        /// Each JToken is cast to string, so the integer 2015 and the JSON string "2015" both give
        /// "2015", and a missing key gives null, which concatenation treats as empty; the six
        /// values are joined in a fixed order with no separator.
        /// </summary>
        private string CreateUniqueName(JObject data)
        {
            var start_year_train = (string) data.GetValue(StartYearTrain);
            var end_year_train = (string) data.GetValue(EndYearTrain);
            var start_year_test = (string) data.GetValue(StartYearTest);
            var end_year_test = (string) data.GetValue(EndYearTest);
            var company = (string) data.GetValue(Company);
            var num_of_folds = (string) data.GetValue(NumOfFolds);

            return start_year_train + end_year_train + start_year_test +
                   end_year_test + company + num_of_folds;
        }

        /// <summary>
        /// Returns Path.Combine(baseDir, name) unchanged, but only after checking that its absolute
        /// form lies inside the absolute baseDir; otherwise it throws ArgumentException, which each
        /// action turns into its error status.
        /// </summary>
        private static string CombineWithinBase(string baseDir, string name)
        {
            var combined = Path.Combine(baseDir, name);
            var fullBase = Path.GetFullPath(baseDir);
            // The trailing separator keeps a sibling folder such as "base2" from passing the
            // prefix test for "base".
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                fullBase += Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(combined);
            // The ordinal comparison is case-sensitive. A name that resolves to the base itself,
            // such as "." or "", fails because the full path then lacks the trailing separator. A
            // rooted name replaces baseDir in Path.Combine and is rejected unless it points inside
            // baseDir.
            if (!fullPath.StartsWith(fullBase, StringComparison.Ordinal))
                throw new ArgumentException("Path is outside of the base directory.");
            return combined;
        }
    }
}
