/*
 * Declares dataset preparation from separate train and test year ranges for a company path.
 */
namespace SelleBex.Services.PrepareClassifiers
{
    public interface IPrepareTrainTestDatasetService
    {
        void Prepare(int startYearTrain, int endYearTrain, int startYearTest, int endYearTest, string companyPath);
    }
}
