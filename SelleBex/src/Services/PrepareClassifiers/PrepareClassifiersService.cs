/*
 * Trains each named regression trainer on the train set, scores it on the test set and writes one
 * model zip and one metrics text per trainer, then saves the model with the lowest test RMSE once
 * more under Optimal. Every pipeline concatenates the eighteen feature columns into one vector,
 * rescales it by minimum and maximum, and feeds it to the trainer with cost_sin_2_6 as label. One
 * seeded MLContext serves every step, and the same ClassificationHandler saves every zip.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.ML;
using SelleBex.Constants;
using SelleBex.Handlers;

namespace SelleBex.Services.PrepareClassifiers
{
	public class PrepareClassifiersService : IPrepareClassifiersService
	{
		/// <summary>
		/// Names of the regression trainers; each gets its own folder of model and evaluation.
		/// </summary>
		public static string[] RegressionClassifiers =
			{"Sdca", "LbfgsPoissonRegression", "OnlineGradientDescent"};

		/// <summary>
		/// Name of the vector column that the concatenation builds and every trainer reads.
		/// </summary>
		private const string Features = "Features";
		private const string Optimal = "Optimal";

		/// <summary>
		/// The model features: every column of the dataset but index, start_date and the label.
		/// </summary>
		private static readonly string[] FeatureColumns =
		{
			ManufactureAttributes.CommandPrice, ManufactureAttributes.StartMonth, ManufactureAttributes.NrowTac,
			ManufactureAttributes.SumTac, ManufactureAttributes.MaterialSum, ManufactureAttributes.MaterialNrow,
			ManufactureAttributes.ParentPiecesOrderCount, ManufactureAttributes.ParentPiecesOrderMean,
			ManufactureAttributes.ParentPiecesOrderMax, ManufactureAttributes.ParentPiecesOrderMin,
			ManufactureAttributes.ParentDepth, ManufactureAttributes.ParentCount, ManufactureAttributes.EndStockPrice,
			ManufactureAttributes.ActualCost, ManufactureAttributes.OngoingSamePieces,
			ManufactureAttributes.OngoingSameCommand, ManufactureAttributes.OngoingAllCommand,
			ManufactureAttributes.OngoingAllPieces
		};

		private readonly ILogger<PrepareClassifiersService> _logger;

		public PrepareClassifiersService(ILogger<PrepareClassifiersService> logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Trains every regression trainer on companyPath/trainDataset.csv, evaluates it on
		/// testDataset.csv and writes classifiersPath/name/nameModel.zip and nameEval.txt; with two or
		/// more folds the train set is cross-validated first. The model with the lowest test RMSE is
		/// also saved as classifiersPath/Optimal/OptimalModel.zip.
		/// </summary>
		public void Call(string companyPath, int numOfFolds, string classifiersPath)
		{
			_logger.LogInformation("Starting preparation of classifiers.");
			var mlContext = new MLContext(seed: 0);
			var manufactureHandler = new ManufactureHandler();
			var classificationHandler = new ClassificationHandler();
			var trainData = mlContext.Data.LoadFromEnumerable(
				manufactureHandler.CsvToManufactureArr(Path.Combine(companyPath, PathConstants.TrainDataset), true));
			var testData = mlContext.Data.LoadFromEnumerable(
				manufactureHandler.CsvToManufactureArr(Path.Combine(companyPath, PathConstants.TestDataset), true));

			ITransformer optimalModel = null;
			// Starts above any finite RMSE, so the first trainer with a finite test RMSE becomes
			// the candidate; a later one replaces it only when strictly lower, so a tie keeps the
			// earlier trainer.
			var optimalRmse = double.MaxValue;
			foreach (var name in RegressionClassifiers)
			{
				// The normaliser is a pipeline step, so its bounds are learnt from the train data
				// inside Fit and kept in the saved model; test and later input are scaled with
				// those same bounds.
				var pipeline = mlContext.Transforms.Concatenate(Features, FeatureColumns)
					.Append(mlContext.Transforms.NormalizeMinMax(Features))
					.Append(CreateTrainer(mlContext, name));
				var eval = new StringBuilder();

				// With zero or one fold, the text holds only the test metrics. With 3 folds, each
				// trainer is fitted three more times, each time on two thirds of the train set,
				// and the text holds each metric's mean over the folds.
				if (numOfFolds >= 2)
				{
					var folds = mlContext.Regression.CrossValidate(trainData, pipeline, numOfFolds,
						ManufactureAttributes.CostSin26);
					eval.AppendLine($"Cross-validation with {numOfFolds} folds (averages)");
					AppendMetrics(eval, folds.Select(f => f.Metrics.RootMeanSquaredError).Average(),
						folds.Select(f => f.Metrics.MeanAbsoluteError).Average(),
						folds.Select(f => f.Metrics.MeanSquaredError).Average(),
						folds.Select(f => f.Metrics.RSquared).Average());
				}

				// The saved model is fitted on the whole train set whatever the fold count; the
				// cross-validation models serve only for their metrics.
				var model = pipeline.Fit(trainData);
				var metrics = mlContext.Regression.Evaluate(model.Transform(testData), ManufactureAttributes.CostSin26);
				eval.AppendLine("Test dataset");
				AppendMetrics(eval, metrics.RootMeanSquaredError, metrics.MeanAbsoluteError,
					metrics.MeanSquaredError, metrics.RSquared);

				// CreateDirectory returns an existing folder as it is, so a rerun writes into the
				// same trainer folder.
				var folder = Directory.CreateDirectory(Path.Combine(classifiersPath, name)).FullName;
				classificationHandler.SaveModel(mlContext, model, Path.Combine(folder, $"{name}Model.zip"));
				File.WriteAllText(Path.Combine(folder, $"{name}Eval.txt"), eval.ToString());
				_logger.LogInformation($"{name}: test RMSE {metrics.RootMeanSquaredError}.");

				if (metrics.RootMeanSquaredError < optimalRmse)
				{
					optimalRmse = metrics.RootMeanSquaredError;
					optimalModel = model;
				}
			}

			// Optimal sits beside the trainer folders, and its zip holds the winning model again,
			// so a caller can load it without knowing which trainer won.
			var optimalFolder = Directory.CreateDirectory(Path.Combine(classifiersPath, Optimal)).FullName;
			classificationHandler.SaveModel(mlContext, optimalModel, Path.Combine(optimalFolder, $"{Optimal}Model.zip"));
			_logger.LogInformation("Classifiers prepared.");
		}

		/// <summary>
		/// Maps a name from RegressionClassifiers to its estimator; a name without a case here
		/// throws on that trainer's turn in Call, after earlier trainers' files are already
		/// written.
		/// </summary>
		private static IEstimator<ITransformer> CreateTrainer(MLContext mlContext, string name)
		{
			var trainers = mlContext.Regression.Trainers;
			switch (name)
			{
				case "Sdca":
					return trainers.Sdca(ManufactureAttributes.CostSin26, Features);
				case "LbfgsPoissonRegression":
					return trainers.LbfgsPoissonRegression(ManufactureAttributes.CostSin26, Features);
				case "OnlineGradientDescent":
					return trainers.OnlineGradientDescent(ManufactureAttributes.CostSin26, Features);
				default:
					throw new ArgumentException($"Unknown regression trainer {name}.", nameof(name));
			}
		}

		/// <summary>
		/// The invariant culture keeps a decimal point whatever the server locale, so an RMSE of
		/// 12.5 is written as "RootMeanSquaredError: 12.5".
		/// </summary>
		private static void AppendMetrics(StringBuilder eval, double rmse, double mae, double mse, double rSquared)
		{
			eval.AppendLine(string.Format(CultureInfo.InvariantCulture,
				"RootMeanSquaredError: {0}\nMeanAbsoluteError: {1}\nMeanSquaredError: {2}\nRSquared: {3}",
				rmse, mae, mse, rSquared));
		}
	}
}
