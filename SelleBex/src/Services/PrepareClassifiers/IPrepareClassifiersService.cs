/*
 * Declares one call that takes a company path, a fold count and a classifiers path.
 */
namespace SelleBex.Services.PrepareClassifiers
{
    public interface IPrepareClassifiersService
    {
        void Call(string companyPath, int numOfFolds, string classifiersPath);
    }
}
