/*
 * Writes a registry to a temporary file, reads it through the file-backed ServiceConsumer, and
 * checks which token services AuthenticationServiceDiscovery reports and the URLs it derives for
 * them. The registry has two SecurityTokenService entries and one OtherService entry, and only the
 * first two may show up.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evvovik.Net.Http;
using Evvovik.Registration;
using Xunit;

namespace Evvovik.Security.Tests
{
    public class DiscoveryTests
    {
        private const string _REGISTRY = @"{
            ""SecurityTokenService"": [
                { ""DisplayName"": ""Main"", ""Running"": true, ""Registered"": true, ""Addresses"": [ { ""ServerUrl"": ""http://a:1/"" }, { ""ServerUrl"": ""http://b:2/"" } ] },
                { ""DisplayName"": ""Spare"", ""Running"": false, ""Registered"": true, ""Addresses"": [ { ""ServerUrl"": ""http://c:3/"" } ] }
            ],
            ""OtherService"": [ { ""DisplayName"": ""Other"", ""Running"": true, ""Registered"": true, ""Addresses"": [] } ]
        }";

        [Fact]
        public async Task FindsTheRegisteredTokenServices()
        {
            string registryFile = Path.GetTempFileName();
            File.WriteAllText(registryFile, _REGISTRY);
            var discovery = new AuthenticationServiceDiscovery(new ServiceConsumer(registryFile), new HttpClientFactory());

            // runningOnly drops Spare, whose Running is false, so exactly one client remains.
            var running = Assert.Single(await discovery.GetClients(runningOnly: true));
            Assert.Equal(("Main", true, true), (running.DisplayName, running.Running, running.Registered));
            Assert.Equal(new[] { "http://a:1/ids/", "http://b:2/ids/" }, running.Urls.Select(u => u.ServerUrl.ToString()));
            Assert.Equal("http://b:2/ids/.well-known/openid-configuration", running.Urls[1].OpenIdConfigurationUrl.ToString());

            // Without the flag, both entries come back in file order, including the stopped one.
            var all = await discovery.GetClients();
            Assert.Equal(new[] { "Main", "Spare" }, all.Select(c => c.DisplayName));
            Assert.False(all[1].Running);
            Assert.Equal("http://c:3/ids/.well-known/openid-configuration", all[1].Urls.Single().OpenIdConfigurationUrl.ToString());

            // GetServices returns the registered entries themselves for the same service name, not
            // clients built from them.
            var services = await discovery.GetServices();
            Assert.Equal(new[] { "Main", "Spare" }, services.Services.Select(s => s.DisplayName));
        }
    }
}
