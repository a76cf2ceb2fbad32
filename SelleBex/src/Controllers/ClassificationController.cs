/*
 * Scores an uploaded dataset with an uploaded ML.NET model and sends the resulting priorities back
 * as a downloadable CSV file. Classify loads the model from the upload stream and hands it, with
 * the still-open dataset stream, to IClassificationService.Call. It then passes the returned
 * priorities to FillBuffer, which renders them into a byte array. Any exception on this path is
 * logged and answered with status 400 and the exception message.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using SelleBex.Services;
using Microsoft.ML;
using SelleBex.Services.Classification;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using SelleBex.Models;
using System.Collections.Generic;

namespace SelleBex.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ClassificationController : Controller
    {
        private readonly IClassificationService
            _classificationService;

        private readonly ILogger<ClassificationController> _logger;
        /// <summary>
        /// Every result is offered under the same file name and labeled as CSV, whatever the
        /// uploaded files were called.
        /// </summary>
        private const string ResultName = "results.csv";
        private const string MediaType = "text/csv";


        public ClassificationController(IClassificationService classificationService,
            ILogger<ClassificationController> logger)
        {
            _classificationService = classificationService;
            _logger = logger;
        }

        /// <summary>
        /// Classifies the uploaded dataset with the uploaded model
        /// </summary>
        /// <param name="model"></param>
        /// <param name="dataset"></param>
        /// <returns>csv file with index and priority of each manufacture</returns>
        [HttpPost("[action]")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        public ActionResult Classify(IFormFile model, IFormFile dataset)
        {
            try
            {
                // A fixed seed makes any randomness inside this context repeat the same way on
                // every request.
                var mlContext = new MLContext(seed: 0);
                // Model.Load reads the model straight from the upload stream; the input schema it
                // also returns is discarded.
                var openedModel = mlContext.Model.Load(model.OpenReadStream(), out _);

                var openedDataset = dataset.OpenReadStream();

                var priorities =
                    _classificationService.Call(openedModel, openedDataset);

                // The whole CSV is built in memory before any response is created, so a failure
                // while enumerating the priorities still reaches the catch below.
                var buffer = FillBuffer(priorities);


                return new FileStreamResult(new MemoryStream(buffer), new MediaTypeHeaderValue(MediaType))
                {
                    FileDownloadName = ResultName
                };
            }
            catch (Exception e)
            {
                // A missing form field makes OpenReadStream fail on null, and that also ends here
                // with 400.
                _logger.LogError($"Something went wrong: {e}");
                return StatusCode(400, "Unsuccessful: " + e.Message);
            }
        }

        /// <summary>
        /// Writes the header line "index,priority" and then one "Index,Priority" line per item, in
        /// enumeration order; an empty sequence yields only the header.
        /// </summary>
        private byte[] FillBuffer(IEnumerable<ManufacturePriority> priorities)
        {
            var memStream = new MemoryStream();
            TextWriter writer = new StreamWriter(memStream);
            writer.WriteLine("index,priority");

            foreach (var element in priorities)
            {
                writer.WriteLine(element.Index + "," + element.Priority);
            }

            // StreamWriter buffers its output, so without Flush the last lines could be missing
            // from memStream when ToArray copies it.
            writer.Flush();
            return memStream.ToArray();
        }
    }
}
