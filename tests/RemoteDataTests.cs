using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.IDataFetcher;
using gardaNix.Common.Interfaces.ILocalData;
using gardaNix.Common.Interfaces.IRemoteData;
using Xunit;

namespace gardaNix.Tests
{
    public class RemoteDataTests
    {
        public const string FreeEmail = "free@example.com", FreePassword = "Free#Pass1";

        private static IServersFetcher Fetcher => IoC.Get<IServersFetcher>();

        [Fact]
        public async Task SignInStoresTheAccountAndAWrongPasswordStoresNothing()
        {
            TestSetup.Start();
            var wrong = await Fetcher.AuthenticateAndGetAllSevers(FreeEmail, "wrong");
            Assert.Equal("Invalid Credentials", wrong.Message);
            Assert.Null(IoC.Get<ILocalUserData>().GetToken());

            var response = await Fetcher.AuthenticateAndGetAllSevers(FreeEmail, FreePassword);

            var user = IoC.Get<ILocalUserData>();
            var misc = IoC.Get<ILocalMiscData>();
            Assert.Equal(FreeEmail, user.GetUserInfo().Email);
            Assert.Equal(response.Data.Token, user.GetToken());
            Assert.Equal(FreePassword, user.GetPassword());
            Assert.Contains(IoC.Get<ILocalServers>().GetServerCollection(), g => g.Name == "Servers" && g.Servers.Any(s => !s.IsEnabled));
            Assert.True(misc.GetProductData().IsFree);
            Assert.Equal(new[] { "UDP", "TCP" }, misc.GetEnabledProtocols());
            Assert.Empty(misc.GetFavorites());
            Assert.Equal("Unlock every server", misc.GetUpgradeData().UpgradeServerData.Title);
        }

        [Fact]
        public async Task FavouritesToggleOnTheApiAndServersFallBackToTheStoredOnesWhenItIsDown()
        {
            TestSetup.Start();
            await Fetcher.AuthenticateAndGetAllSevers(FreeEmail, FreePassword);
            await Fetcher.ToggleFavorite(10);
            await Fetcher.GetAllServers();
            Assert.Equal(10, IoC.Get<ILocalMiscData>().GetFavorites().Single().Id);

            await Fetcher.ToggleFavorite(10);
            Environment.SetEnvironmentVariable("gardaNix_ApiUrl", $"http://127.0.0.1:{TestSetup.FreePort()}/v3");
            try
            {
                var offline = await Fetcher.GetAllServers();
                Assert.Contains(offline.Data, g => g.Name == "Servers");
                Assert.Single(IoC.Get<ILocalMiscData>().GetFavorites());
            }
            finally
            {
                Environment.SetEnvironmentVariable("gardaNix_ApiUrl", TestSetup.ApiUrl);
            }
            await Fetcher.GetAllServers();
            Assert.Empty(IoC.Get<ILocalMiscData>().GetFavorites());
        }

        [Fact]
        public async Task SignUpThenChangeThePassword()
        {
            TestSetup.Start();
            var email = $"new{Guid.NewGuid():N}@example.com";
            Assert.True((await Fetcher.SignUpUser(email, "First#Pass1")).Status);
            Assert.Equal("The email has already been taken.", (await Fetcher.SignUpUser(email, "First#Pass1")).Message);

            await Fetcher.AuthenticateAndGetAllSevers(email, "First#Pass1");
            Assert.Equal("Incorrect current password.", (await Fetcher.ChnagePassword("nope", "Second#Pass2", "Second#Pass2")).Message);
            Assert.StartsWith("The password must contain", (await Fetcher.ChnagePassword("First#Pass1", "secondpass", "secondpass")).Message);
            Assert.Equal("Password changed successfully.", (await Fetcher.ChnagePassword("First#Pass1", "Second#Pass2", "Second#Pass2")).Message);
            Assert.Equal("Invalid Credentials", (await Fetcher.CheckUpdatedPassword(email, "First#Pass1")).Message);
        }

        [Fact]
        public async Task UpdateLocationProbeAndAlert()
        {
            TestSetup.Start();
            await Fetcher.AuthenticateAndGetAllSevers(FreeEmail, FreePassword);

            var update = await IoC.Get<IUpdateFetcher>().FetchUpdates();
            Assert.Equal(new Version(2, 0, 0), update.Version);
            Assert.Equal("127.0.0.1", (await IoC.Get<ILocationFetcher>().FetchLocation()).Ip);

            var remote = IoC.Get<IRemoteUpdates>();
            var probes = await remote.IsServerReachable("us-nyc-udp.node.example, nowhere.node.example", 5);
            Assert.Contains("\"HTTPErrorCode\":200", probes[0]);
            Assert.Contains("\"HTTPErrorCode\":404", probes[1]);

            var token = IoC.Get<ILocalUserData>().GetToken();
            Assert.Empty(await remote.SendAlertToServer(token, "us-nyc-udp.node.example", "Dial error", "UDP", "{\"log\":\"AUTH_FAILED\"}"));
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                Assert.Contains("Dial error", await client.GetStringAsync(TestSetup.ApiUrl + "/servers/alert"));
            }
        }
    }
}
