using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using gardaNix.Common.Interfaces.IAppManager;
using gardaNix.Common.Interfaces.IDispatcher;
using gardaNix.Common.Interfaces.IFileInfo;
using gardaNix.Common.Interfaces.IViews;
using VPN.Common.Interfaces;
using VPN.Common.Models;

namespace gardaNix.Tests
{
    /// <summary>
    /// Stands for every WPF view: it records the dialogs and notifications shown through it and
    /// answers each dialog with Answer.
    /// </summary>
    public class FakeView : IMainView, ILoginView, ISplashView, ISignupView, IHomeView, IServersView, ICountriesView,
        IFavoriteServersView, IRecentServersView, ISearchableServersListView, IChangePasswordView, ISplitTunnellingView,
        INotificationView, IFreeDialogView, IUpgradeAccountView
    {
        public static List<object> Dialogs = new List<object>();
        public static List<object> Notifications = new List<object>();
        public static bool Answer;

        public event EventHandler OnLoaded;
        public event CancelEventHandler OnWindowClosing;
        public object DataContext { get; set; }
        public bool Cleared { get; private set; }

        public void Load() => OnLoaded?.Invoke(this, EventArgs.Empty);

        public bool Closing()
        {
            var args = new CancelEventArgs();
            OnWindowClosing?.Invoke(this, args);
            return args.Cancel;
        }

        public void ShowNotification(IView notification, int? timeout) => Notifications.Add(notification.DataContext);
        public void CloseNotification() => Notifications.Clear();
        public void SetPassword(string password) { }
        public void ClearPassword() => Cleared = true;
        public void ClearAllPasswordFields() => Cleared = true;
        public void Show() { }
        public void Close() { }
        public void DragMove() { }
        public void SetOwner(IView owner) { }
        public void Close(bool isOk) { }
        public void Hide() { }

        public bool? ShowDialog(bool selfClose)
        {
            lock (Dialogs)
            {
                Dialogs.Add(DataContext);
            }
            return Answer;
        }
    }

    public class FakeDispatcher : IDispatcher
    {
        public void Invoke(Action action)
        {
            lock (this)
            {
                action();
            }
        }
    }

    public class FakeAppManager : IAppManager
    {
        public List<string> Calls = new List<string>();
        public void Show() => Calls.Add("Show");
        public void Hide() => Calls.Add("Hide");
        public void Close() => Calls.Add("Close");
        public void Minimize() => Calls.Add("Minimize");
        public void DragMove() => Calls.Add("DragMove");
    }

    public class FakeFileDialog : IFileDialog, IFileInfo
    {
        public string FilePath { get; set; }
        public string FileDescription => System.IO.Path.GetFileNameWithoutExtension(FilePath);
        public object FileIcon => null;
        public IFileInfo Launch(string title, bool checkFileExists, string filter, string initialFolder) => this;
    }

    /// <summary>
    /// Stands for the service: records what the client asks of it.
    /// </summary>
    public class FakeVpnManager : IVpnManager
    {
        public List<string> Calls = new List<string>();
        public VpnProperties Properties;
        public Credentials Credentials;
        public IEventListener Listener;

        public Task Initialize(IEventListener listener)
        {
            Listener = listener;
            return Task.CompletedTask;
        }

        public void ConnectVpn(VpnProperties vpnProperties, Credentials credentials)
        {
            Calls.Add("ConnectVpn");
            Properties = vpnProperties;
            Credentials = credentials;
        }

        public void DisconnectVpn() => Calls.Add("DisconnectVpn");
        public void CancelVpnConnection() => Calls.Add("CancelVpnConnection");
        public void AddSplitTunnelingApplications(string[] applicationNames) => Calls.Add("Add " + string.Join(",", applicationNames));
        public void RemoveSplitTunnelingApplications(string[] applicationNames) => Calls.Add("Remove " + string.Join(",", applicationNames));
        public void DisableIKS() => Calls.Add("DisableIKS");
    }
}
