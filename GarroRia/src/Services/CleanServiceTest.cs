/*
 * Exercises three CleanService deletions against real files: RemoveFileIfExists on a single path,
 * RemoveHelpFiles on a named dataset folder under Resources/Datasets, and RemoveClassifiers on a
 * folder with subfolders. Each test creates its files first with File.Create, so the directories
 * they go into must already exist.
 */
using System.IO;
using SelleBex.Services;
using Microsoft.Extensions.Logging;
using Moq;
using Xunit;

namespace GarroRia.Services
{
    public class CleanServiceTest
    {
        private const string NoExistingFileName = "noExistingFile.txt";
        private readonly CleanService _cleanService;
        private const string ExampleName = "example";
        private const string FileName = "file.csv";
        private const string Subfolder1 = "subfolder1";
        private const string Subfolder2 = "subfolder2";
        private const string Classifiers = "Resources/ClassifiersClean";
        private const string SthName = "sth.txt";

        public CleanServiceTest()
        {
            ILogger<CleanService> logger = new Mock<ILogger<CleanService>>().Object;
            _cleanService = new CleanService(logger);
        }

        [Fact]
        public void RemoveFileIfExistsTest()
        {
            // This call comes before the file exists, so the test also requires that a missing
            // file raises no exception.
            _cleanService.RemoveFileIfExists(NoExistingFileName);
            // File.Create returns an open FileStream; disposing it at once releases the handle so
            // the service can delete the file.
            File.Create(NoExistingFileName).Dispose();

            Assert.True(File.Exists(NoExistingFileName));
            _cleanService.RemoveFileIfExists(NoExistingFileName);
            Assert.False(File.Exists(NoExistingFileName));
        }

        [Fact]
        public void RemoveHelpFilesTest()
        {
            var path = Path.Combine("Resources/Datasets/", ExampleName, FileName);
            File.Create(path).Dispose();

            Assert.True(File.Exists(path));
            _cleanService.RemoveHelpFiles(ExampleName);
            // The asserts expect the service to delete file.csv but keep
            // manufacture_command_ex.csv in the same folder.
            Assert.True(File.Exists(Path.Combine("Resources/Datasets/", ExampleName, "manufacture_command_ex.csv")));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void RemoveClassifiersTest()
        {
            var path1 = Path.Combine(Classifiers, Subfolder1, SthName);
            var path2 = Path.Combine(Classifiers, Subfolder2, SthName);

            File.Create(path1).Dispose();
            File.Create(path2).Dispose();

            Assert.True(File.Exists(path1));
            Assert.True(File.Exists(path2));
            // Files in both subfolders must be gone afterwards, so the removal has to reach into
            // subdirectories, not just the top folder.
            _cleanService.RemoveClassifiers(Classifiers);
            Assert.False(File.Exists(path1));
            Assert.False(File.Exists(path2));
        }
    }
}
