using System;
using System.Collections.Generic;
using System.Diagnostics;
using File = System.IO.File;
using Path = System.IO.Path;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using gardaNix.Common.Enums;
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.IDataFetcher;
using gardaNix.Common.Interfaces.IDispatcher;
using gardaNix.Common.Interfaces.ILocalData;
using gardaNix.Common.Interfaces.IRemoteData;
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.ViewModel;
using VPN.Common.EventArgs;
using VPN.Common.Models;
using Xunit;
using static gardaNix.Tests.RemoteDataTests;

namespace gardaNix.Tests
{
    /// <summary>
    /// The client's work, each from its view model through the classes as the program joins them.
    /// </summary>
    public class ClientTests
    {
        private const string PremiumEmail = "premium@example.com", PremiumPassword = "Premium#Pass1";

        private static MainViewModel Main => (MainViewModel)IoC.Get<IMainViewModel>();
        private static HomeViewModel Home => (HomeViewModel)IoC.Get<IHomeViewModel>();
        private static CountriesViewModel Countries => (CountriesViewModel)IoC.Get<ICountriesViewModel>();
        private static ILocalMiscData Misc => IoC.Get<ILocalMiscData>();
        private static IDialogViewModel LastDialog => FakeView.Dialogs.Last() as IDialogViewModel;

        private static CountriesViewModel OpenServers()
        {
            IoC.Get<IServersViewModel>();
            return Countries;
        }

        [Fact]
        public void StartOpensLoginWithoutATokenAndSplashWithOne()
        {
            TestSetup.StartClient();
            Assert.IsAssignableFrom<ILoginViewModel>(Main.ActiveChild);
            TestSetup.StartClient(FreeEmail, FreePassword);
            Assert.IsAssignableFrom<ISplashViewModel>(Main.ActiveChild);
        }

        [Fact]
        public async Task SignInOpensHomeAndAWrongPasswordShowsTheMessage()
        {
            TestSetup.StartClient();
            var login = (LoginViewModel)Main.ActiveChild;
            login.Email = FreeEmail;
            login.Password = "wrong";
            await login.AuthenticateAndPopulateData();
            Assert.Equal("Invalid Credentials", LastDialog.Body);

            login.Password = FreePassword;
            await login.AuthenticateAndPopulateData();
            Assert.IsAssignableFrom<IHomeViewModel>(Main.ActiveChild);
            Assert.Equal(FreePassword, IoC.Get<ILocalUserData>().GetPassword());
        }

        [Fact]
        public async Task SignUpRefusesATakenEmailAndReturnsToSignIn()
        {
            TestSetup.StartClient();
            ((LoginViewModel)Main.ActiveChild).OpenUrl.Execute("Signup");
            var signup = (SignupViewModel)Main.ActiveChild;
            signup.Email = FreeEmail;
            signup.Password = signup.ConfirmPassword = "Some#Pass1";
            await signup.SignUpUser();
            Assert.Equal("The email has already been taken.", LastDialog.Body);

            signup.Email = $"{System.Guid.NewGuid():N}@example.com";
            await signup.SignUpUser();
            Assert.IsAssignableFrom<ILoginViewModel>(Main.ActiveChild);
        }

        [Fact]
        public void SplashOffersTheUpdateThenFetchesAndOpensHome()
        {
            TestSetup.StartClient(FreeEmail, FreePassword);
            ((FakeView)Main.ActiveChild.View).Load();
            TestSetup.WaitFor(() => Main.ActiveChild is IHomeViewModel);
            Assert.Contains(FakeView.Dialogs, d => (d as IDialogViewModel)?.Header == "Update Available!");

            var update = IoC.Get<IUpdateFetcher>().FetchUpdates().Result;
            var updater = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updater.exe"), update.Url) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            var file = updater.StandardOutput.ReadLine().Split(' ').Last();
            Assert.Equal("gardaNix 2.0.0 installer (stand-in)\n", File.ReadAllText(file));
        }

        [Fact]
        public void ServersTabsProtocolFilterSortPopupsAndQuickConnect()
        {
            TestSetup.StartClient(FreeEmail, FreePassword);
            var servers = (ServersViewModel)IoC.Get<IServersViewModel>();
            Assert.Equal(new[] { "Countries", "Streaming", "Favorites", "Recents" }, servers.ServerGroups.Select(g => g.Name));
            Assert.Equal(new[] { "Germany", "Japan", "United States" }, Countries.CountriesServerList.Select(c => c.countryServer.Country));
            Assert.Equal(3, Countries.CountriesServerList.Last().childServers.Count);

            Home.SelectedProtocol = "TCP";
            Assert.All(Countries.CountriesServerList.SelectMany(c => c.childServers), s => Assert.Equal("TCP", s.Protocol));
            servers.FilterSearchBox.Execute("Popularity");
            var first = Countries.CountriesServerList.First();
            Assert.Equal("United States", first.countryServer.Country);

            Countries.ShowChild.Execute(first);
            Assert.True(first.PopupOpen);
            FakeView.Answer = true;
            Countries.CityQuickConnect.Execute(first);
            Assert.False(first.PopupOpen);
            Assert.Equal(first.childServers[0].Dns, TestSetup.Vpn.Properties.HostAddress);
            Assert.Equal(VpnProtocol.TCP, TestSetup.Vpn.Properties.Protocol);
        }

        [Fact]
        public void SearchFindsByIso()
        {
            TestSetup.StartClient(FreeEmail, FreePassword);
            // A group that came without servers.
            var groups = IoC.Get<ILocalServers>().GetServerCollection();
            groups.Add(new gardaNix.Common.Models.ServerGroup { Name = "Gaming" });
            IoC.Get<ILocalServers>().SetServerCollection(groups);
            OpenServers();
            var search = (SearchableServersListViewModel)IoC.Get<ISearchableServersListViewModel>();
            search.SearchText = "j";
            search.SearchText = "jp";
            var found = search.ServerChildrenList.Where(s => search.FilterServers(s)).ToList();
            Assert.NotEmpty(found);
            Assert.All(found, s => Assert.Equal("JP", s.Iso));
            Assert.Equal(found.Select(s => s.Id).Distinct(), found.Select(s => s.Id));
            Assert.True(search.IsSearchableListVisible);

            Home.SelectedProtocol = "TCP";
            Assert.True(search.IsSearchableListVisible);
        }

        [Fact]
        public void FavouritesAreSavedAndToggledOnTheApi()
        {
            TestSetup.StartClient(TestSetup.NewUser(), "First#Pass1");
            var streaming = (ServersListViewModel)((ServersViewModel)IoC.Get<IServersViewModel>()).ServerGroups.Single(g => g.Name == "Streaming").ServersListViewModel;
            var server = streaming.ServerChildrenList.First();
            server.IsFavourited = true;
            streaming.MarkFavorite.Execute(server);
            Assert.Equal(server.Id, Misc.GetFavorites().Single().Id);
            TestSetup.WaitFor(() =>
            {
                IoC.Get<IServersFetcher>().GetAllServers().Wait();
                return Misc.GetFavorites().Any(s => s.Id == server.Id);
            });
            Assert.Single(Misc.GetFavorites());

            server.IsFavourited = false;
            streaming.MarkFavorite.Execute(server);
            Assert.Empty(Misc.GetFavorites());
        }

        [Fact]
        public void RecentsKeepTheNewestFiveWithoutRepeats()
        {
            TestSetup.StartClient(FreeEmail, FreePassword);
            var all = OpenServers().GetAllCities();
            var recents = IoC.Get<IRecentServersViewModel>();
            all.Take(6).ToList().ForEach(recents.AddToRecents);
            recents.AddToRecents(all[5]);
            Assert.Equal(all.Take(6).Reverse().Take(5).Select(s => s.Id), Misc.GetRecents().Select(s => s.Id));
        }

        [Fact]
        public void ConnectWaitsOutTheFreeDialogAndTheEventsDriveTheState()
        {
            TestSetup.StartClient(FreeEmail, FreePassword);
            var server = OpenServers().GetAllCities().First(s => s.IsEnabled);
            Countries.ConnectToServer.Execute(server);
            Assert.IsAssignableFrom<IFreeDialogViewModel>(FakeView.Dialogs.Last());
            Assert.Empty(TestSetup.Vpn.Calls);

            FakeView.Answer = true;
            var changed = new List<string>();
            Home.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            Countries.ConnectToServer.Execute(server);
            Assert.Contains(nameof(Home.ConnectingServer), changed);
            Assert.Equal(server.Dns, TestSetup.Vpn.Properties.HostAddress);
            Assert.Equal(VpnProtocol.UDP, TestSetup.Vpn.Properties.Protocol);
            Assert.Equal(FreeEmail, TestSetup.Vpn.Credentials.Username);
            Assert.Equal(VpnStateUI.Connecting, Home.VpnStateUI);

            Home.OnConnected(new ConnectedEventArgs(TestSetup.Vpn.Properties));
            Assert.Equal(VpnStateUI.Connected, Home.VpnStateUI);
            Assert.Equal(server.Id, Misc.GetRecents().First().Id);
            Assert.Equal("Connected", ((INotificationViewModel)FakeView.Notifications.Last()).Header);
        }

        [Fact]
        public async Task CloseAsksFirstAndDisconnectAndCancelReachTheService()
        {
            TestSetup.StartClient(PremiumEmail, PremiumPassword);
            var main = Main;
            var server = OpenServers().GetAllCities().First();
            Home.ConnectVpn(server);
            Assert.True(((FakeView)main.View).Closing());
            Assert.Equal("Please wait", LastDialog.Header);
            Home.DisconnectCommand.Execute(null);
            Home.OnCancelled(new DisconnectedEventArgs(TestSetup.Vpn.Properties, true, false));
            Assert.Equal(VpnStateUI.Disconnected, Home.VpnStateUI);

            Home.ConnectVpn(server);
            Home.OnConnected(new ConnectedEventArgs(TestSetup.Vpn.Properties));
            Assert.True(((FakeView)main.View).Closing());
            Assert.Equal("This will disconnect your VPN connection.", LastDialog.Body);
            await Home.Disconnect(DisconnectAction.BackToInitial);
            Home.OnDisconnected(new DisconnectedEventArgs(TestSetup.Vpn.Properties, true, false));
            Assert.Equal(new[] { "ConnectVpn", "CancelVpnConnection", "ConnectVpn", "DisconnectVpn" }, TestSetup.Vpn.Calls);
            Assert.Equal(VpnStateUI.Initial, Home.VpnStateUI);
            Assert.IsAssignableFrom<ILoginViewModel>(main.ActiveChild);
        }

        [Fact]
        public async Task ADialErrorIsShownProbedAndReported()
        {
            TestSetup.StartClient(FreeEmail, FreePassword);
            Home.OnDialError(new ErrorEventArgs(new VpnProperties { HostAddress = "us-nyc-udp.node.example" }, "TLS handshake failed"));
            TestSetup.WaitFor(() => FakeView.Dialogs.Any());
            Assert.Contains("TLS handshake failed", LastDialog.Body);
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + IoC.Get<ILocalUserData>().GetToken());
                var alerts = await client.GetStringAsync(TestSetup.ApiUrl + "/servers/alert");
                Assert.Contains("TLS handshake failed", alerts);
                Assert.Contains("HTTPErrorCode\\\":200", alerts);
            }
        }

        [Fact]
        public async Task ChangePasswordRefusesAMismatchAndStoresTheNewPassword()
        {
            var email = TestSetup.NewUser();
            TestSetup.StartClient(email, "First#Pass1");
            Home.ChangePage.Execute("ChangePassword");
            var change = (ChangePasswordViewModel)Home.ChangePassword;
            change.CurrentPassword = "First#Pass1";
            change.NewPassword = "Second#Pass2";
            change.ConfirmPassword = "Other#Pass3";
            change.ChangePasswordCommand.Execute(null);
            Assert.Equal("New password and confirm password do not match.", LastDialog.Body);
            Assert.True((await IoC.Get<IServersFetcher>().CheckUpdatedPassword(email, "First#Pass1")).Status);

            change.ConfirmPassword = "Second#Pass2";
            change.ChangePasswordCommand.Execute(null);
            TestSetup.WaitFor(() => ((FakeView)change.View).Cleared);
            Assert.Equal("Success", LastDialog.Header);
            Assert.Equal("Second#Pass2", IoC.Get<ILocalUserData>().GetPassword());
            change.CloseCommand.Execute(null);
            Assert.Equal("Account", Home.CurrentPage);
        }

        [Fact]
        public async Task APasswordChangedElsewhereSignsOutOnceAndTheNextSignInGetsItsOwnServers()
        {
            TestSetup.StartClient(TestSetup.NewUser(), "First#Pass1");
            var main = Main;
            Misc.SetRecents(IoC.Get<ILocalServers>().GetServerCollection()[0].Servers.Take(1).ToList());
            await IoC.Get<IRemoteServers>().ChnagePassword("First#Pass1", "Second#Pass2", "Second#Pass2");
            IServersViewModel servers = null;
            // Built on the UI thread, as the home view's binding builds it, so the check's end waits for it.
            IoC.Get<IDispatcher>().Invoke(() => servers = IoC.Get<IServersViewModel>());
            ((FakeView)servers.View).Load();
            TestSetup.WaitFor(() => main.ActiveChild is ILoginViewModel);
            Assert.Null(IoC.Get<ILocalUserData>().GetToken());

            var login = (LoginViewModel)main.ActiveChild;
            login.Email = PremiumEmail;
            login.Password = PremiumPassword;
            await login.AuthenticateAndPopulateData();
            var next = (ServersViewModel)Home.Servers;
            Assert.NotSame(servers, next);
            Assert.Equal(new[] { "Countries", "Streaming", "Favorites", "Recents" }, next.ServerGroups.Select(g => g.Name));
            Assert.Empty(((RecentServersViewModel)IoC.Get<IRecentServersViewModel>()).ServerChildrenList);
            Home.SelectedProtocol = "TCP";
            Assert.NotEmpty(Countries.CountriesServerList);
            Assert.Single(FakeView.Dialogs, d => (d as IDialogViewModel)?.Header == "Credentials Failed!");
        }

        [Fact]
        public void SplitTunnellingAppsAreCheckedAppliedAndSaved()
        {
            TestSetup.StartClient(FreeEmail, FreePassword);
            Home.VpnStateUI = VpnStateUI.Connected;
            var split = (SplitTunnellingViewModel)IoC.Get<ISplitTunnellingViewModel>();
            split.IsSplitTunnelingEnabled = true;
            Assert.False(split.IsSplitTunnelingEnabled);
            Assert.Equal("VPN Already Connected", LastDialog.Header);

            TestSetup.Files.FilePath = "/apps/browser.exe";
            split.AddApp.Execute(null);
            split.AddApp.Execute(null);
            Assert.Equal("Split Tunneling app already added", LastDialog.Header);
            TestSetup.Files.FilePath = Constants.AppPath;
            split.AddApp.Execute(null);
            Assert.Equal("Split Tunneling app cannot be added", LastDialog.Header);
            split.DeleteApp.Execute(split.AddedApps.Single());
            Assert.Equal(new[] { "Add /apps/browser.exe", "Remove /apps/browser.exe" }, TestSetup.Vpn.Calls.ToArray());

            Home.VpnStateUI = VpnStateUI.Disconnected;
            split.IsSplitTunnelingEnabled = true;
            TestSetup.Files.FilePath = "/apps/game.exe";
            split.AddApp.Execute(null);
            split.CloseWindow.Execute(null);
            Assert.True(Misc.GetSplitTunnellingStatus());
            Assert.Equal("/apps/game.exe", Misc.GetSplitTunnelingApps().Single().CompleteExePath);
        }

        [Fact]
        public void UpgradeOfferNotificationsAndLocation()
        {
            TestSetup.StartClient(FreeEmail, FreePassword);
            Home.Refresh();
            TestSetup.WaitFor(() => Home.Location?.Ip == "127.0.0.1");

            Countries.ConnectToServer.Execute(OpenServers().GetAllCities().First(s => !s.IsEnabled));
            var upgrade = (IUpgradeAccountViewModel)FakeView.Dialogs.Last();
            Assert.Equal("https://www.vpnservice.example/upgrade?from=servers", upgrade.UpgradeUrl);
            Assert.Contains("All locations", upgrade.AvailableFeatures.List);

            var notification = (NotificationViewModel)IoC.Get<INotificationViewModel>();
            notification.Show();
            Assert.Contains(notification, FakeView.Notifications);
            notification.Close.Execute(null);
            Assert.Empty(FakeView.Notifications);
        }

        [Fact]
        public void WindowCommandsAndTheTrayIcon()
        {
            TestSetup.StartClient();
            var main = Main;
            foreach (var command in new[] { main.ShowApp, main.HideApp, main.MinimizeApp, main.MoveWindow, main.CloseApp })
            {
                command.Execute(null);
            }
            Assert.Equal(new[] { "Show", "Hide", "Minimize", "DragMove", "Close" }, TestSetup.App.Calls);
            main.UpdateVpnSate(VpnStateUI.Connected);
            Assert.EndsWith("/fav.ico", main.TrayIcon);
            main.UpdateVpnSate(VpnStateUI.Connecting);
            Assert.EndsWith("/fav-gray.ico", main.TrayIcon);
        }
    }
}
