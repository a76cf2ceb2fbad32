using Newtonsoft.Json.Linq;
using Swashbuckle.AspNetCore.Filters;

namespace SelleBex.Models
{
    /// <summary>
    /// Request example of PrepareTrainTest: the years of the train and test sets and the company.
    /// </summary>
    public class TrainTestExample : IExamplesProvider<JObject>
    {
        public JObject GetExamples()
        {
            return new JObject
            {
                ["start_year_train"] = 2014,
                ["end_year_train"] = 2015,
                ["start_year_test"] = 2016,
                ["end_year_test"] = 2016,
                ["company"] = "company-1"
            };
        }
    }
}
