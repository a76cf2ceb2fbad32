using Newtonsoft.Json.Linq;
using Swashbuckle.AspNetCore.Filters;

namespace SelleBex.Models
{
    /// <summary>
    /// Request example with all six fields, as PrepareTrainTestClassifiersClean reads them and as
    /// Download and RemoveClassifier need them to find the zip.
    /// </summary>
    public class PrepareTrainTestClassifiersCleanExample : IExamplesProvider<JObject>
    {
        public JObject GetExamples()
        {
            return new JObject
            {
                ["start_year_train"] = 2014,
                ["end_year_train"] = 2015,
                ["start_year_test"] = 2016,
                ["end_year_test"] = 2016,
                ["company"] = "company-1",
                ["num_of_folds"] = 3
            };
        }
    }
}
