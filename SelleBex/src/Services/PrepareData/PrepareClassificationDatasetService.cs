/*
 * Builds the company's extended manufacture command dataset by running an external Python script
 * on the five imported CSVs, then trims the script's output to a fixed set of columns. PrepareData
 * first confirms the inputs exist with CheckFilesForPreparation. It then starts the interpreter at
 * pythonPath with the script and the company folder, captures both output streams, waits for the
 * exit and logs the output. Only on a zero exit code does PrepareFinalDataset read the script's
 * CSV back, copy 21 named columns in a fixed order into a new table, and overwrite the file.
 */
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

		/// <summary>
		/// This is a relative path. The child process inherits the working directory, because none
		/// is set, so the script must sit under that directory.
		/// </summary>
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
            // pythonPath names the interpreter executable itself. With UseShellExecute off, it is
            // started directly and not through a shell.
            var processInfo = new ProcessStartInfo {FileName = pythonPath};
            //                          Resources/Datasets/company-1
            var datasetsCompanyFolder = CompanyFolder(company);
            // Checked before Python starts, so a missing input returns false and nothing is logged
            // after the start message.
            if (!CheckFilesForPreparation(datasetsCompanyFolder))
                return false;
            // ArgumentList passes each entry as its own argument, so a folder with spaces reaches
            // the script intact. The script receives its own path first, then the company folder.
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
            // Process.Start can return null. Every use below is null-conditional, which leaves
            // exitCode null, and null != 0 then makes PrepareData return false.
            using (var process = Process.Start(processInfo))
            {
                // stdout is read in the background while stderr is read here, so a full pipe on
                // either side cannot block the script.
                var outputTask = process?.StandardOutput.ReadToEndAsync();
                errors = process?.StandardError.ReadToEnd();
                output = outputTask?.Result;
                process?.WaitForExit();
                // Read only after WaitForExit, because ExitCode throws while the process is still
                // running.
                exitCode = process?.ExitCode;
            }

            // stderr is logged at information level, ahead of stdout.
            _logger.LogInformation(errors);
            _logger.LogInformation(output);
            // A failed script leaves no new manufacture_command_ex.csv, only an older one, if any.
            if (exitCode != 0)
                return false;
            // Reached only after a zero exit code, so it reads the file the script has just
            // written.
            PrepareFinalDataset(company);
            return true;
        }

		#endregion

		#region Private helper methods

        /// <summary>
        /// Rewrites the script's CSV so that it keeps only these 21 ManufactureAttributes columns,
        /// in this order. Any other column the script wrote is dropped. Every target column is
        /// typed string, so each copied value is stored as a string.
        /// </summary>
        private void PrepareFinalDataset(string company)
        {
            // Resources/Datasets/company-1/manufacture_command_ex.csv
            var manufactureCommandExCsv = Path.Combine(CompanyFolder(company),
                PathConstants.ManufactureCommandEx);
            var csvHandler = new CsvHandler();
            var tempManufactureCommandEx = csvHandler.CsvToDataTable(manufactureCommandExCsv);

            // A new table is built instead of removing columns, which fixes both the set and the
            // order of the output headers.
            var finalManufactureCommandEx = new DataTable();
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.Index, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.CommandPrice, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.StartMonth, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.NrowTac, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.SumTac, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.MaterialSum, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.MaterialNrow, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.ParentPiecesOrderCount, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.ParentPiecesOrderMean, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.ParentPiecesOrderMax, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.ParentPiecesOrderMin, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.ParentDepth, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.ParentCount, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.EndStockPrice, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.ActualCost, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.OngoingSamePieces, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.OngoingSameCommand, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.OngoingAllCommand, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.OngoingAllPieces, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.CostSin26, typeof(string));
            finalManufactureCommandEx.Columns.Add(ManufactureAttributes.StartDate, typeof(string));

            // If a named column is absent from the script output, the row indexer throws
            // ArgumentException. That happens before the old file is deleted, so the file remains.
            // A CSV with no data rows produces a file with headers only.
            for (var i = 0; i < tempManufactureCommandEx.Rows.Count; i++)
            {
                finalManufactureCommandEx.Rows.Add(
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.Index],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.CommandPrice],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.StartMonth],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.NrowTac],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.SumTac],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.MaterialSum],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.MaterialNrow],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.ParentPiecesOrderCount],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.ParentPiecesOrderMean],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.ParentPiecesOrderMax],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.ParentPiecesOrderMin],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.ParentDepth],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.ParentCount],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.EndStockPrice],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.ActualCost],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.OngoingSamePieces],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.OngoingSameCommand],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.OngoingAllCommand],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.OngoingAllPieces],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.CostSin26],
                    tempManufactureCommandEx.Rows[i][ManufactureAttributes.StartDate]
                );
            }

            // The old file is removed, then rewritten with headers and comma separators, the same
            // format Import uses for the five input files.
            File.Delete(manufactureCommandExCsv);
            var dataTableHandler = new DataTableHandler();
            dataTableHandler.DataTableToFile(finalManufactureCommandEx, manufactureCommandExCsv, true, ",");
        }

        /// <summary>
        /// Same guard as in the import and clean services. For example, a name such as ../x throws
        /// ArgumentException out of PrepareData instead of returning false.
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
        /// Returns false at the first missing file. For example, if only the stock price file is
        /// absent, the first four checks pass and the fifth fails. Only existence is checked, not
        /// content.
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
