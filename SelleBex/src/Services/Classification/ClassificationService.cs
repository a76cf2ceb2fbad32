using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.ML;
using SelleBex.Handlers;
using SelleBex.Models;

namespace SelleBex.Services.Classification
{
	public class ClassificationService : IClassificationService
	{
		private readonly ILogger<ClassificationService> _logger;

		public ClassificationService(ILogger<ClassificationService> logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Predicts the cost of each row of the dataset with the model and maps it to a priority,
		/// keeping the row's index.
		/// </summary>
		public IEnumerable<ManufacturePriority> Call(ITransformer model, Stream dataset)
		{
			var manufactures = new ManufactureHandler().CsvToManufactureArr(dataset, false);
			_logger.LogInformation($"Classifying {manufactures.Length} manufacture commands.");

			var engine = new MLContext(seed: 0).Model.CreatePredictionEngine<Manufacture, ManufacturePrediction>(model);
			var classificationHandler = new ClassificationHandler();

			return manufactures.Select(manufacture => new ManufacturePriority
			{
				Index = manufacture.index,
				Priority = classificationHandler.Classify(engine.Predict(manufacture).Score)
			}).ToList();
		}
	}
}
