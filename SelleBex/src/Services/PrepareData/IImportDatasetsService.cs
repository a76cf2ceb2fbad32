/*
 * Declares importing with a connection string for a named company.
 */
namespace SelleBex.Services.PrepareData
{
    public interface IImportDatasetsService
    {
        void Import(string connectionString, string company);
    }
}
