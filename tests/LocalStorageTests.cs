using System.Collections.Generic;
using System.IO;
using System.Linq;
using gardaNix.Common.Models;
using gardaNix.Data.Local;
using Xunit;

namespace gardaNix.Tests
{
    public class LocalStorageTests
    {
        private static Server NewServer(int id) => new Server { Id = id, Name = "City" + id, ServerName = "srv" + id, Protocol = "UDP" };

        [Fact]
        public void SettingsAreSavedAndReadBackOnTheNextStart()
        {
            TestSetup.FreshStorage();
            var users = new UserStorage();
            var servers = new ServersStorage();
            var misc = new MiscStorage();
            users.SetUserInfo(new UserInfo { Email = "ann@example.com" });
            users.SetToken("token-1");
            users.SetPassword("S3cret!pass");
            servers.SetServerCollection(new List<ServerGroup>
            {
                new ServerGroup { Name = "Countries", Servers = new List<Server> { NewServer(1) } }
            });
            misc.SetFavorites(new List<Server> { NewServer(1) });
            misc.SetSplitTunnelingApps(new TunnelingApp { Name = "App", CompleteExePath = "/apps/app.exe" });

            var file = File.ReadAllText(TestSetup.StorageFile);
            Assert.DoesNotContain("S3cret!pass", file);

            TestSetup.NewStart();
            var usersAgain = new UserStorage();
            Assert.Equal("ann@example.com", usersAgain.GetUserInfo().Email);
            Assert.Equal("token-1", usersAgain.GetToken());
            Assert.Equal("S3cret!pass", usersAgain.GetPassword());
            Assert.Equal("srv1", new ServersStorage().GetServerCollection().Single().Servers.Single().ServerName);
            var miscAgain = new MiscStorage();
            Assert.Equal(1, miscAgain.GetFavorites().Single().Id);
            Assert.Equal("/apps/app.exe", miscAgain.GetSplitTunnelingApps().Single().CompleteExePath);
        }

        [Fact]
        public void RecentsKeepTheNewestFirstAtMostFiveWithoutRepeats()
        {
            TestSetup.FreshStorage();
            var misc = new MiscStorage();
            for (var id = 1; id <= 6; id++)
            {
                misc.SetRecents(new List<Server> { NewServer(id) });
            }
            misc.SetRecents(new List<Server> { NewServer(4) });

            Assert.Equal(new[] { 4, 6, 5, 3, 2 }, misc.GetRecents().Select(s => s.Id));
        }
    }
}
