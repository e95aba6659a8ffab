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
        public void SettingsAreSavedWithThePasswordEncryptedAndReadBackOnTheNextStart()
        {
            TestSetup.FreshStorage();
            var users = new UserStorage();
            users.SetUserInfo(new UserInfo { Email = "ann@example.com" });
            users.SetPassword("S3cret!pass");
            Assert.DoesNotContain("S3cret!pass", File.ReadAllText(TestSetup.StorageFile));

            TestSetup.NewStart();
            var usersAgain = new UserStorage();
            Assert.Equal("ann@example.com", usersAgain.GetUserInfo().Email);
            Assert.Equal("S3cret!pass", usersAgain.GetPassword());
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
