using System;
using System.Threading.Tasks;
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.IDataFetcher;
using gardaNix.Common.Interfaces.IRemoteData;
using Xunit;

namespace gardaNix.Tests
{
    public class RemoteDataTests
    {
        public const string FreeEmail = "free@example.com", FreePassword = "Free#Pass1";

        [Fact]
        public async Task AnUnlistedServerProbesDownAndServersFallBackToTheStoredOnesWhenTheApiIsDown()
        {
            TestSetup.Start();
            var fetcher = IoC.Get<IServersFetcher>();
            await fetcher.AuthenticateAndGetAllSevers(FreeEmail, FreePassword);
            var probes = await IoC.Get<IRemoteUpdates>().IsServerReachable("nowhere.node.example", 5);
            Assert.Contains("\"HTTPErrorCode\":404", probes[0]);

            Environment.SetEnvironmentVariable("gardaNix_ApiUrl", $"http://127.0.0.1:{TestSetup.FreePort()}/v3");
            try
            {
                var offline = await fetcher.GetAllServers();
                Assert.Contains(offline.Data, g => g.Name == "Servers");
                Assert.True(offline.Product.IsFree);
            }
            finally
            {
                Environment.SetEnvironmentVariable("gardaNix_ApiUrl", TestSetup.ApiUrl);
            }
        }
    }
}
