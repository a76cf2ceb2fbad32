using Newtonsoft.Json.Linq;
using Swashbuckle.AspNetCore.Filters;

namespace SelleBex.Models
{
    /// <summary>
    /// Request example of PrepareClassifiers, which reads only the company and the number of folds.
    /// </summary>
    public class PrepareClassifiersExample : IExamplesProvider<JObject>
    {
        public JObject GetExamples()
        {
            return new JObject
            {
                ["company"] = "company-1",
                ["num_of_folds"] = 3
            };
        }
    }
}
