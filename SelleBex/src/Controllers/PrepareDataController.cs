/*
 * Exposes HTTP endpoints under api/PrepareData that run data preparation steps for a company named
 * in the route. The steps are importing datasets with the connection string stored under that
 * company's name, preparing the classification dataset through a configured Python 3 path, and
 * removing help files. ImportPrepareClean chains all three in that order and stops before cleanup
 * when preparation returns false. Successes answer 201, except Clean, which answers 200. Failures
 * answer 404 with a message, and caught exceptions are logged in full.
 */
using SelleBex.Services;
using SelleBex.Services.PrepareData;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;

namespace SelleBex.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class PrepareDataController : Controller
    {
        private readonly IConfiguration _configuration;
        private readonly ILogger<PrepareDataController> _logger;
        private readonly IImportDatasetsService _importDatasetsService;
        private readonly ICleanService _clean;
        private readonly IPrepareClassificationDatasetService _prepareClassificationDatasetService;

        /// <summary>
        /// The configuration key whose string value is passed to PrepareData as the Python path. If
        /// the key is missing, GetValue returns null and null is passed on.
        /// </summary>
        private const string PythonPathKey = "Python3Path";

        public PrepareDataController(IConfiguration configuration,
            ILogger<PrepareDataController> logger, IImportDatasetsService importDatasetsService,
            IPrepareClassificationDatasetService prepareClassificationDatasetService,
            ICleanService clean)
        {
            _configuration = configuration;
            _logger = logger;
            _importDatasetsService = importDatasetsService;
            _prepareClassificationDatasetService = prepareClassificationDatasetService;
            _clean = clean;
        }

        /// <summary>
        /// GET: api/PrepareData/ImportPrepareClean/{company}
        /// </summary>
        [HttpGet("[action]/{company}")]
        [ProducesResponseType(201)]
        [ProducesResponseType(404)]
        public IActionResult ImportPrepareClean(string company)
        {
            try
            {
                // GetConnectionString looks up the ConnectionStrings entry named exactly like the
                // route's company value. If there is no such entry, Import receives null.
                _importDatasetsService.Import(_configuration.GetConnectionString(company), company);
                // The Python 3 path comes from configuration. A false return keeps the help files
                // and answers 404, as the Prepare action does.
                if (!_prepareClassificationDatasetService.PrepareData(company, _configuration.GetValue<string>(PythonPathKey)))
                    return StatusCode(404, $"Unsuccessful. File manufacture_command_ex.csv for the company: {company} was not created.");
                // Cleanup runs only after Import and PrepareData have both succeeded. After an
                // early 404 or an exception, the help files stay in place.
                _clean.RemoveHelpFiles(company);
                return StatusCode(201,$"File manufacture_command_ex.csv for the company: {company} was successfully created.");
            }
            catch (Exception e)
            {
                // The log gets the whole exception, including its stack trace, while the response
                // body carries only e.Message.
                _logger.LogError($"Something went wrong: {e}");
                return StatusCode(404, "Unsuccessful: " + e.Message);
            }
        }

        /// <summary>
        /// GET: api/PrepareData/Import/{company}
        /// </summary>
        [HttpGet("[action]/{company}")]
        [ProducesResponseType(201)]
        [ProducesResponseType(404)]
        public IActionResult Import(string company)
        {
            try
            {
                _importDatasetsService.Import(_configuration.GetConnectionString(company), company);
                return StatusCode(201, $"Datasets for the company: {company} where successfully created.");
            }
            catch (Exception e)
            {
                _logger.LogError($"Something went wrong: {e}");
                return StatusCode(404, "Unsuccessful: " + e.Message);
            }
        }

        /// <summary>
        /// GET: api/PrepareData/Prepare/{company}
        /// </summary>
        [HttpGet("[action]/{company}")]
        [ProducesResponseType(201)]
        [ProducesResponseType(404)]
        public IActionResult Prepare(string company)
        {
            // This action has no try/catch, so an exception thrown by PrepareData is not turned
            // into the 404 below.
            if (_prepareClassificationDatasetService.PrepareData(company, _configuration.GetValue<string>(PythonPathKey)))
            {
                return StatusCode(201, $"Classification dataset for the company: {company} was successfully created.");
            }

            // The file names listed here match the PathConstants inputs.
            return StatusCode(404, "Unsuccessful. Check if the company folder exists and is filled with the following datasets: material.csv,stock_price.csv,stock_load.csv,manufacture_command.csv,slozitost.csv.");
        }

        /// <summary>
        /// DELETE: api/PrepareData/Clean/{company}
        /// </summary>
        [HttpDelete("[action]/{company}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public IActionResult Clean(string company)
        {
            try
            {
                _clean.RemoveHelpFiles(company);
                return Ok($"Help files for the company: {company} where removed.");
            }
            catch (Exception e)
            {
                _logger.LogError($"Something went wrong: {e}");
                // Every exception from RemoveHelpFiles maps to this same folder-not-found text.
                // The actual cause appears only in the log.
                return StatusCode(404, $"Folder for company: {company} was not found.");
            }
        }
    }
}
