/*
 * Declares four removal operations, keyed either by company name or by a file or folder path.
 */
namespace SelleBex.Services
{
    public interface ICleanService
    {
        void RemoveHelpFiles(string company);
        void RemoveClassifiers(string classifiersPath);
        void RemoveFileIfExists(string filePath);
        void RemoveAllFiles(string folderPath);
    }
}
