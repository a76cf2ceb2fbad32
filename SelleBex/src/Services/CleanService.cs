/*
 * Deletes files from dataset and classifier folders, always sparing a folder's .empty placeholder,
 * and logs each deletion. RemoveHelpFiles clears a company's dataset folder but keeps the prepared
 * dataset and the train and test datasets. RemoveClassifiers empties the subfolders of a given
 * path. The other two methods remove one file, or every file in one folder.
 */
using System;
using System.IO;
using Microsoft.Extensions.Logging;
using SelleBex.Constants;

namespace SelleBex.Services
{
	public class CleanService : ICleanService
	{
		/// <summary>
		/// Every removal loop skips this name, so a folder emptied here still holds its placeholder
		/// file.
		/// </summary>
		private const string EmptyFile = @".empty";

		private readonly ILogger<CleanService> _logger;

		public CleanService(ILogger<CleanService> logger)
		{
			_logger = logger;
		}

		public void RemoveHelpFiles(string company)
		{
			_logger.LogInformation("Starting removing help files.");

			var directory = new DirectoryInfo(CompanyFolder(company));
			foreach (var file in directory.EnumerateFiles())
			{
				var fileName = file.Name;
				// Only top-level files are enumerated, so subfolders of the company folder and
				// their contents stay.
				if (fileName.Equals(EmptyFile) || fileName.Equals(PathConstants.ManufactureCommandEx)
                                               || fileName.Equals(PathConstants.TrainDataset) || fileName.Equals(PathConstants.TestDataset))
                    continue;
				file.Delete();
				_logger.LogInformation($@"File {fileName} was deleted.");
			}

			_logger.LogInformation("All help files were removed.");
		}

		private static string CompanyFolder(string company)
		{
			var basePath = Path.GetFullPath(PathConstants.Datasets);
			var folder = Path.GetFullPath(Path.Combine(basePath, company));
			// Rejects names that resolve outside the datasets root, such as ../other, or a rooted
			// path, which Path.Combine would use in place of the base.
			if (!folder.StartsWith(basePath, StringComparison.Ordinal))
				throw new ArgumentException("Invalid company name.", nameof(company));
			return Path.Combine(PathConstants.Datasets, company);
		}

		public void RemoveClassifiers(string classifiersPath)
		{
			var directory = new DirectoryInfo(classifiersPath);

			// Only files one level down are deleted. Files lying directly in classifiersPath are
			// left in place.
			foreach (var dir in directory.GetDirectories())
			foreach (var file in dir.EnumerateFiles())
			{
				var fileName = file.Name;
				if(fileName.Equals(EmptyFile))
                    continue;
                file.Delete();
                _logger.LogInformation($@"File {fileName} was deleted.");
            }
		}

		public void RemoveFileIfExists(string filePath)
		{
			// Returns quietly when the file is absent, so calling this twice is harmless.
			if (!File.Exists(filePath))
				return;
			File.Delete(filePath);
			_logger.LogInformation($@"{filePath} was deleted.");
		}

		public void RemoveAllFiles(string folderPath)
		{
			var directory = new DirectoryInfo(folderPath);
			foreach (var file in directory.EnumerateFiles())
			{
				var fileName = file.Name;
				if (fileName.Equals(EmptyFile))
					continue;
				file.Delete();
				_logger.LogInformation($@"File {fileName} was deleted.");
			}

			_logger.LogInformation("All files were removed.");
		}
	}
}
