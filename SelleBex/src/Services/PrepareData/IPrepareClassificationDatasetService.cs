/*
 * Declares preparation for a company using a Python path. The controller treats a false result as
 * failure.
 */
namespace SelleBex.Services.PrepareData
{
    public interface IPrepareClassificationDatasetService
    {
        bool PrepareData(string company, string pythonPath);
    }
}
