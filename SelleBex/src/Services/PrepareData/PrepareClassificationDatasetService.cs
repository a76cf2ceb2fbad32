using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using SelleBex.Constants;
using SelleBex.Handlers;
using Microsoft.Extensions.Logging;

namespace SelleBex.Services.PrepareData
{
	public class PrepareClassificationDatasetService : IPrepareClassificationDatasetService
	{
		#region Private variables

		private const string PrepareDataPath = "Resources/Python/prepare_data.py";

		private readonly ILogger<PrepareClassificationDatasetService> _logger;

        #endregion

        #region Constructor and start method

        public PrepareClassificationDatasetService(ILogger<PrepareClassificationDatasetService> logger)
		{
			_logger = logger;
        }

        /// <summary>
        /// Returns false without running Python when any of the five imported CSVs is missing, and
        /// false when the script exits with a nonzero status; returns true once it succeeds.
        /// </summary>
        public bool PrepareData(string company, string pythonPath)
        {
            _logger.LogInformation("Starting preparation of manufacture_command_ex.csv.");
            // pythonPath names the interpreter executable; the script path and company folder are
            // passed as separate arguments, so spaces in them need no quoting.
            var processInfo = new ProcessStartInfo {FileName = pythonPath};
            //                          Resources/Datasets/company-1
            var datasetsCompanyFolder = CompanyFolder(company);
            if (!CheckFilesForPreparation(datasetsCompanyFolder))
                return false;
            processInfo.ArgumentList.Add(PrepareDataPath);
            processInfo.ArgumentList.Add(datasetsCompanyFolder);
            processInfo.UseShellExecute = false;
            processInfo.CreateNoWindow = true;
            processInfo.RedirectStandardOutput = true;
            processInfo.RedirectStandardError = true;
            _logger.LogInformation("Calling prepare_data.py for company " + company);
            string errors;
            string output;
            int? exitCode;
            using (var process = Process.Start(processInfo))
            {
                // stdout is read in the background while stderr is read here, so a full pipe on
                // either side cannot block the script.
                var outputTask = process?.StandardOutput.ReadToEndAsync();
                errors = process?.StandardError.ReadToEnd();
                output = outputTask?.Result;
                process?.WaitForExit();
                exitCode = process?.ExitCode;
            }

            _logger.LogInformation(errors);
            _logger.LogInformation(output);
            // A failed script leaves no new manufacture_command_ex.csv, only an older one, if any.
            if (exitCode != 0)
                return false;
            PrepareFinalDataset(company);
            return true;
        }

		#endregion

		#region Private helper methods

        /// <summary>
        /// Rewrites manufacture_command_ex.csv keeping only these 21 columns in this order; any
        /// other column produced by the script is dropped, and a missing one throws.
        /// </summary>
        private void PrepareFinalDataset(string company)
        {
            // Resources/Datasets/company-1/manufacture_command_ex.csv
            var manufactureCommandExCsv = Path.Combine(CompanyFolder(company),
                PathConstants.ManufactureCommandEx);
            var csvHandler = new CsvHandler();
            var tempManufactureCommandEx = csvHandler.CsvToDataTable(manufactureCommandExCsv);

            // All columns are typed as string so values are copied as read from the CSV without
            // conversion.
            var finalManufactureCommandEx = new DataTable();
            finalManufactureCommandEx.Columns.Add("index", typeof(string));
            finalManufactureCommandEx.Columns.Add("command_price", typeof(string));
            finalManufactureCommandEx.Columns.Add("start_month", typeof(string));
            finalManufactureCommandEx.Columns.Add("nrow_TAC", typeof(string));
            finalManufactureCommandEx.Columns.Add("sum_TAC", typeof(string));
            finalManufactureCommandEx.Columns.Add("material_sum", typeof(string));
            finalManufactureCommandEx.Columns.Add("material_nrow", typeof(string));
            finalManufactureCommandEx.Columns.Add("parent_pieces_order_count", typeof(string));
            finalManufactureCommandEx.Columns.Add("parent_pieces_order_mean", typeof(string));
            finalManufactureCommandEx.Columns.Add("parent_pieces_order_max", typeof(string));
            finalManufactureCommandEx.Columns.Add("parent_pieces_order_min", typeof(string));
            finalManufactureCommandEx.Columns.Add("parent_depth", typeof(string));
            finalManufactureCommandEx.Columns.Add("parent_count", typeof(string));
            finalManufactureCommandEx.Columns.Add("end_stock_price", typeof(string));
            finalManufactureCommandEx.Columns.Add("actual_cost", typeof(string));
            finalManufactureCommandEx.Columns.Add("ongoing_same_pieces", typeof(string));
            finalManufactureCommandEx.Columns.Add("ongoing_same_command", typeof(string));
            finalManufactureCommandEx.Columns.Add("ongoing_all_command", typeof(string));
            finalManufactureCommandEx.Columns.Add("ongoing_all_pieces", typeof(string));
            finalManufactureCommandEx.Columns.Add("cost_sin_2_6", typeof(string));
            finalManufactureCommandEx.Columns.Add("start_date", typeof(string));

            for (var i = 0; i < tempManufactureCommandEx.Rows.Count; i++)
            {
                finalManufactureCommandEx.Rows.Add(
                    tempManufactureCommandEx.Rows[i]["index"],
                    tempManufactureCommandEx.Rows[i]["command_price"],
                    tempManufactureCommandEx.Rows[i]["start_month"],
                    tempManufactureCommandEx.Rows[i]["nrow_TAC"],
                    tempManufactureCommandEx.Rows[i]["sum_TAC"],
                    tempManufactureCommandEx.Rows[i]["material_sum"],
                    tempManufactureCommandEx.Rows[i]["material_nrow"],
                    tempManufactureCommandEx.Rows[i]["parent_pieces_order_count"],
                    tempManufactureCommandEx.Rows[i]["parent_pieces_order_mean"],
                    tempManufactureCommandEx.Rows[i]["parent_pieces_order_max"],
                    tempManufactureCommandEx.Rows[i]["parent_pieces_order_min"],
                    tempManufactureCommandEx.Rows[i]["parent_depth"],
                    tempManufactureCommandEx.Rows[i]["parent_count"],
                    tempManufactureCommandEx.Rows[i]["end_stock_price"],
                    tempManufactureCommandEx.Rows[i]["actual_cost"],
                    tempManufactureCommandEx.Rows[i]["ongoing_same_pieces"],
                    tempManufactureCommandEx.Rows[i]["ongoing_same_command"],
                    tempManufactureCommandEx.Rows[i]["ongoing_all_command"],
                    tempManufactureCommandEx.Rows[i]["ongoing_all_pieces"],
                    tempManufactureCommandEx.Rows[i]["cost_sin_2_6"],
                    tempManufactureCommandEx.Rows[i]["start_date"]
                );
            }

            // The source file is deleted before the new one is written, so a failure during the
            // write leaves no prepared dataset at all.
            File.Delete(manufactureCommandExCsv);
            var dataTableHandler = new DataTableHandler();
            dataTableHandler.DataTableToFile(finalManufactureCommandEx, manufactureCommandExCsv, true, ",");
        }

        /// <summary>
        /// Rejects company names resolving outside Resources/Datasets; the returned relative path
        /// is passed to the Python script as its working folder.
        /// </summary>
        private static string CompanyFolder(string company)
        {
            var basePath = Path.GetFullPath(PathConstants.Datasets);
            var folder = Path.GetFullPath(Path.Combine(basePath, company));
            if (!folder.StartsWith(basePath, StringComparison.Ordinal))
                throw new ArgumentException("Invalid company name.", nameof(company));
            return Path.Combine(PathConstants.Datasets, company);
        }

        /// <summary>
        /// Checks only that the five files written by the import step exist; empty or partial files
        /// pass.
        /// </summary>
        private bool CheckFilesForPreparation(string path)
        {
            var material = Path.Combine(path, PathConstants.Material);
            var slozitost = Path.Combine(path, PathConstants.Slozitost);
            var manufactureCommand = Path.Combine(path, PathConstants.ManufactureCommand);
            var stockLoad = Path.Combine(path, PathConstants.StockLoad);
            var stockPrice = Path.Combine(path, PathConstants.StockPrice);
            if (!File.Exists(material))
                return false;
            if (!File.Exists(slozitost))
                return false;
            if (!File.Exists(manufactureCommand))
                return false;
            if (!File.Exists(stockLoad))
                return false;
            if (!File.Exists(stockPrice))
                return false;
            return true;
        }

        #endregion
    }
}
