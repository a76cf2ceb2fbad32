/*
 * Splits the feature dataset into train and test files by the calendar year in which each command
 * started. The source table is cloned twice for its columns, each row is checked against both year
 * ranges on its own, and both tables are written beside the source with headers and comma
 * separators.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using Microsoft.Extensions.Logging;
using SelleBex.Constants;
using SelleBex.Handlers;

namespace SelleBex.Services.PrepareClassifiers
{
	public class PrepareTrainTestDatasetService : IPrepareTrainTestDatasetService
	{
		private readonly ILogger<PrepareTrainTestDatasetService> _logger;

		public PrepareTrainTestDatasetService(ILogger<PrepareTrainTestDatasetService> logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Splits companyPath/manufacture_command_ex.csv by the UTC year of start_date (Unix seconds):
		/// rows from startYearTrain to endYearTrain go to trainDataset.csv, rows from startYearTest to
		/// endYearTest to testDataset.csv, both ranges inclusive and every column kept.
		/// </summary>
		public void Prepare(int startYearTrain, int endYearTrain, int startYearTest, int endYearTest, string companyPath)
		{
			_logger.LogInformation("Starting preparation of train and test datasets.");
			var dataset = new CsvHandler().CsvToDataTable(Path.Combine(companyPath, PathConstants.ManufactureCommandEx));
			var train = dataset.Clone();
			var test = dataset.Clone();

			foreach (DataRow row in dataset.Rows)
			{
				// start_date must be whole seconds as text, or long.Parse throws; 1509602400 gives
				// 2017.
				var seconds = long.Parse((string) row[ManufactureAttributes.StartDate], CultureInfo.InvariantCulture);
				var year = DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime.Year;
				// The ranges are checked separately, so overlapping ranges put a row in both
				// files.
				if (year >= startYearTrain && year <= endYearTrain)
					train.ImportRow(row);
				if (year >= startYearTest && year <= endYearTest)
					test.ImportRow(row);
			}

			var dataTableHandler = new DataTableHandler();
			dataTableHandler.DataTableToFile(train, Path.Combine(companyPath, PathConstants.TrainDataset), true, ",");
			dataTableHandler.DataTableToFile(test, Path.Combine(companyPath, PathConstants.TestDataset), true, ",");
			_logger.LogInformation($"Train dataset has {train.Rows.Count} rows, test dataset {test.Rows.Count}.");
		}
	}
}
