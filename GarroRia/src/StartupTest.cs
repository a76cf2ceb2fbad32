using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Newtonsoft.Json.Linq;
using SelleBex;
using Xunit;

namespace GarroRia
{
    /// <summary>
    /// Starts the API as Program does, on a free loopback port, and reads its Swagger document.
    /// </summary>
    public class StartupTest
    {
        [Fact]
        public async Task SwaggerTest()
        {
            using (var host = WebHost.CreateDefaultBuilder().UseStartup<Startup>().UseUrls("http://127.0.0.1:0").Build())
            {
                host.Start();
                var address = host.ServerFeatures.Get<IServerAddressesFeature>().Addresses.First();
                var paths = (JObject) JObject.Parse(await new HttpClient()
                    .GetStringAsync(address + "/swagger/v1/swagger.json"))["paths"];

                Assert.Equal(11, paths.Count);
                var download = paths["/api/PrepareClassifiers/Download"]["post"];
                // The summary comes from SelleBex.xml, the example from the attribute's provider.
                Assert.StartsWith("Downloads requested zip file", (string) download["summary"]);
                Assert.Equal(3, (int) download["requestBody"]["content"]["application/json"]["example"]["num_of_folds"]);
            }
        }
    }
}
