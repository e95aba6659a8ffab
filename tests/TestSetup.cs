using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.IAppManager;
using gardaNix.Common.Interfaces.IDispatcher;
using gardaNix.Common.Interfaces.IFileInfo;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.Data.Local;
using gardaNix.ViewModel;
using VPN.Common.Interfaces;
using Xunit.Abstractions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("gardaNix.Tests.ServiceTestsLast", "gardaNix.Tests")]

namespace gardaNix.Tests
{
    /// <summary>
    /// Points the program's per-user files at a folder of the test run's own, starts the account
    /// API stand-in once for the run and points the client and its probes at it.
    /// </summary>
    public static class TestSetup
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "gardaNix-tests-" + Guid.NewGuid().ToString("N"));

        public static readonly string ApiUrl;

        /// <summary>
        /// Held for the whole run: the stand-in stops once its input, held open by this, closes.
        /// </summary>
        private static readonly Process api;

        static TestSetup()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            var port = FreePort();
            api = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(SourceFolder, "stubs", "account-api", "account_api.py")}\" {port} --stop-on-eof")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            api.StandardOutput.ReadLine();
            ApiUrl = $"http://127.0.0.1:{port}/v3";
            Environment.SetEnvironmentVariable("gardaNix_ApiUrl", ApiUrl);
            Environment.SetEnvironmentVariable("http_proxy", $"http://127.0.0.1:{port}");
        }

        public static FakeVpnManager Vpn { get; private set; }
        public static FakeAppManager App { get; private set; }
        public static FakeFileDialog Files { get; private set; }

        /// <summary>
        /// Start() with the fakes for what the WPF start registers and for the service.
        /// </summary>
        public static void StartClient(string email = null, string password = null)
        {
            Start();
            FakeView.Dialogs.Clear();
            FakeView.Notifications.Clear();
            FakeView.Answer = false;
            IoC.Register<IMainView, FakeView>();
            foreach (var view in typeof(FakeView).GetInterfaces().Where(i => i != typeof(IMainView) && typeof(IView).IsAssignableFrom(i)))
            {
                typeof(IoC).GetMethod("Register").MakeGenericMethod(view, typeof(FakeView)).Invoke(null, new object[] { false });
            }
            IoC.Register<IDispatcher, FakeDispatcher>();
            IoC.RegisterInstance<IAppManager>(App = new FakeAppManager());
            IoC.RegisterInstance<IFileDialog>(Files = new FakeFileDialog());
            IoC.RegisterInstance<IVpnManager>(Vpn = new FakeVpnManager());
            if (email != null)
            {
                IoC.Get<gardaNix.Common.Interfaces.IDataFetcher.IServersFetcher>().AuthenticateAndGetAllSevers(email, password).Wait();
            }
        }

        /// <summary>
        /// Signs up a new account on the stand-in; its password is First#Pass1.
        /// </summary>
        public static string NewUser()
        {
            Start();
            var email = $"user{Guid.NewGuid():N}@example.com";
            IoC.Get<gardaNix.Common.Interfaces.IDataFetcher.IServersFetcher>().SignUpUser(email, "First#Pass1").Wait();
            return email;
        }

        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        public static string SourceFolder => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Empty settings and fresh singletons, registered as the program registers them.
        /// </summary>
        public static void Start()
        {
            FreshStorage();
            Registration.RegisterServices();
        }

        public static string StorageFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "gardaNix", "localdata.xml");

        public static void FreshStorage()
        {
            File.Delete(StorageFile);
            NewStart();
        }

        /// <summary>
        /// Forgets the settings held in memory, as a new start of the program would.
        /// </summary>
        public static void NewStart()
            => typeof(StorageBase).GetProperty("Settings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>
    /// The in-process service's sockets now and then upset Mono's HTTP client in the tests that
    /// follow them, so the service's tests run last.
    /// </summary>
    public class ServiceTestsLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
            => testCollections.OrderBy(c => c.DisplayName.Contains(nameof(ServiceTests)));
    }
}
