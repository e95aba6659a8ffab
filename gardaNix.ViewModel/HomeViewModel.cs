using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using gardaNix.Common.Enums;
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.IDataFetcher;
using gardaNix.Common.Interfaces.ILocalData;
using gardaNix.Common.Interfaces.IRemoteData;
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.Common.Models;
using Newtonsoft.Json;
using VPN.Common.EventArgs;
using VPN.Common.Interfaces;
using VPN.Common.Models;

namespace gardaNix.ViewModel
{
    /// <summary>
    /// The home page: the servers pane, the account and change-password pages, and the VPN
    /// connection, whose events it takes from the registered IVpnManager.
    /// </summary>
    public class HomeViewModel : BaseViewModel, IHomeViewModel, IEventListener
    {
        #region "Variables"

        private VpnStateUI vpnStateUI;
        private string currentPage = "Account";
        private Location location;
        private DisconnectAction? pendingAction;
        private Server connectingServer;
        private bool isShown;

        #endregion

        #region "Constructors"

        public HomeViewModel(IHomeView view, ILocalUserData localUserData, ILocalMiscData localData, IVpnManager vpnManager) : base(view)
        {
            LocalUserData = localUserData;
            LocalData = localData;
            VpnManager = vpnManager;
            VpnManager.Initialize(this);
        }

        #endregion

        #region "Properties"

        private ILocalUserData LocalUserData { get; }
        private ILocalMiscData LocalData { get; }
        private IVpnManager VpnManager { get; }

        /// <summary>
        /// The server of the latest connection.
        /// </summary>
        public Server ConnectingServer
        {
            get => connectingServer;
            private set { connectingServer = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The servers pane, built once the page is first shown, when sign-in has stored the servers.
        /// </summary>
        public IServersViewModel Servers => isShown ? IoC.Get<IServersViewModel>() : null;

        public VpnStateUI VpnStateUI
        {
            get => vpnStateUI;
            set
            {
                vpnStateUI = value;
                OnPropertyChanged();
                IoC.Get<IMainViewModel>().UpdateVpnSate(value);
            }
        }

        /// <summary>
        /// The page beside the servers: "Account" or "ChangePassword".
        /// </summary>
        public string CurrentPage
        {
            get => currentPage;
            set { currentPage = value; OnPropertyChanged(); }
        }

        public IChangePasswordViewModel ChangePassword => IoC.Get<IChangePasswordViewModel>();

        public string Email => LocalUserData.GetUserInfo()?.Email;

        public string Plan => LocalData.GetProductData()?.Name;

        public Location Location
        {
            get => location;
            set { location = value; OnPropertyChanged(); }
        }

        public List<string> Protocols => new[] { ProtocolUI.Default.ToString() }.Concat(LocalData.GetAvailableProtocols() ?? new List<string>()).ToList();

        /// <summary>
        /// The protocol the server lists show; it is stored and the lists are refreshed.
        /// </summary>
        public string SelectedProtocol
        {
            get => base.GetSelectedProtocolOnUI();
            set { LocalData.SetSelectedProtocol(value); IoC.Get<IServersViewModel>().Refresh(); OnPropertyChanged(); }
        }

        public bool IsIKSEnabled
        {
            get => LocalData.GetIKSStatus();
            set
            {
                LocalData.SetIKSStatus(value);
                if (!value)
                {
                    VpnManager.DisableIKS();
                }
                OnPropertyChanged();
            }
        }

        public bool IsAdBlockEnabled
        {
            get => LocalData.GetEnableAdBlock();
            set { LocalData.SetEnableAdBlock(value); OnPropertyChanged(); }
        }

        #endregion

        #region "Commands"

        public ICommand DisconnectCommand => new RelayCommand(() => Stop(null));

        public ICommand OpenSplitTunnelling => new RelayCommand(() =>
        {
            (IoC.Get<ISplitTunnellingViewModel>().View as ISplitTunnellingView).Show();
        });

        public ICommand ChangePage => new RelayCommand<string>(getChangeChild);

        #endregion

        #region "Public Methods"

        public void getChangeChild(string child) => CurrentPage = child;

        /// <summary>
        /// A free account first waits out the free dialog's countdown; closing it connects nothing.
        /// </summary>
        public void ConnectVpn(Server server)
        {
            if (VpnStateUI == VpnStateUI.Connecting)
            {
                return;
            }
            if (LocalData.GetProductData()?.IsFree == true && !ShowFreeDialog(server))
            {
                return;
            }
            if (VpnStateUI == VpnStateUI.Connected)
            {
                VpnManager.DisconnectVpn();
            }

            var wireguardData = LocalData.GetWireguardData();
            var properties = new VpnProperties
            {
                ServerName = server.ServerName,
                HostAddress = server.Dns,
                Protocol = (VpnProtocol)Enum.Parse(typeof(VpnProtocol), server.Protocol, true),
                RPort = server.Port,
                IsIKSEnabled = LocalData.GetIKSStatus(),
                AllowSelectedAppsOnly = LocalData.GetSplitTunnellingStatus(),
                SplitTunnelingApps = LocalData.GetSplitTunnelingApps().Where(x => x.IsSelected).Select(x => x.CompleteExePath).ToArray(),
                InterfaceKey = wireguardData?.PrivateKey,
                InterfaceIP = wireguardData?.Address,
                AdBlockDNS = LocalData.GetEnableAdBlock() ? wireguardData?.AdBlockDns : wireguardData?.Dns,
                WireGuardKey = server.WireGuardKey
            };

            ConnectingServer = server;
            VpnStateUI = VpnStateUI.Connecting;
            VpnManager.ConnectVpn(properties, new Credentials(LocalUserData.GetUserInfo()?.Email, LocalUserData.GetPassword()));
        }

        /// <summary>
        /// Ends the connection, or the dial under way, then does the action; with no connection the
        /// action is done at once.
        /// </summary>
        public Task Disconnect(DisconnectAction action)
        {
            Stop(action);
            return Task.CompletedTask;
        }

        public void UpdateVpnStateWithoutAffectingUI(VpnStateUI vpnState) => vpnStateUI = vpnState;

        public void AddSplitTunnelingApplications(string[] applicationPaths) => VpnManager.AddSplitTunnelingApplications(applicationPaths);

        public void RemoveSplitTunnelingApplications(string[] applicationPaths) => VpnManager.RemoveSplitTunnelingApplications(applicationPaths);

        public override void Refresh()
        {
            isShown = true;
            OnPropertyChanged(nameof(Servers));
            OnPropertyChanged(nameof(Email));
            OnPropertyChanged(nameof(Plan));
            OnPropertyChanged(nameof(Protocols));
            RefreshLocation();
        }

        #endregion

        #region "VPN events"

        public void OnConnecting(ConnectingEventArgs args) => ExecuteOnUIThread(() => VpnStateUI = VpnStateUI.Connecting);

        public void OnConnected(ConnectedEventArgs args)
        {
            ExecuteOnUIThread(() =>
            {
                VpnStateUI = VpnStateUI.Connected;
                if (ConnectingServer != null)
                {
                    IoC.Get<IRecentServersViewModel>().AddToRecents(ConnectingServer);
                }
                ShowNotification("Connected", $"You are connected to {ConnectingServer?.Name ?? args.Properties?.ServerName}.");
            });
            RefreshLocation();
        }

        /// <summary>
        /// The tunnels tell only of connecting, connected and their ends, so no state between
        /// them is shown.
        /// </summary>
        public void OnStateChanged(StateChangedEventArgs args) { }

        public void OnDisconnected(DisconnectedEventArgs args)
        {
            ExecuteOnUIThread(() =>
            {
                VpnStateUI = VpnStateUI.Disconnected;
                ShowNotification("Disconnected", args.IsRequested ? "You are disconnected." : "The connection dropped.");
            });
            RefreshLocation();
            DoPendingAction();
        }

        public void OnCancelled(DisconnectedEventArgs args)
        {
            ExecuteOnUIThread(() => VpnStateUI = VpnStateUI.Disconnected);
            DoPendingAction();
        }

        /// <summary>
        /// Probes the server and reports the failure with the probes' results before it is shown.
        /// </summary>
        public async void OnDialError(ErrorEventArgs args)
        {
            ExecuteOnUIThread(() => VpnStateUI = VpnStateUI.Disconnected);
            var host = args.Properties?.HostAddress;
            try
            {
                var remote = IoC.Get<IRemoteUpdates>();
                var probes = await remote.IsServerReachable(host, 10);
                await remote.SendAlertToServer(LocalUserData.GetToken(), host, args.Message, args.Properties?.Protocol.ToString(),
                    JsonConvert.SerializeObject(new { error = args.Message, probes }));
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            ShowDialog("Connection Failed!", $"Could not connect to {host}: {args.Message}", new KeyValuePair<string, ICommand>("OK", null));
        }

        #endregion

        #region "Private Methods"

        private void Stop(DisconnectAction? action)
        {
            pendingAction = action;
            if (VpnStateUI == VpnStateUI.Connected)
            {
                VpnManager.DisconnectVpn();
            }
            else if (VpnStateUI == VpnStateUI.Connecting)
            {
                VpnManager.CancelVpnConnection();
            }
            else
            {
                DoPendingAction();
            }
        }

        private void DoPendingAction()
        {
            var action = pendingAction;
            pendingAction = null;
            if (action == DisconnectAction.Exit)
            {
                ExitApp();
            }
            else if (action == DisconnectAction.BackToInitial)
            {
                ExecuteOnUIThread(() =>
                {
                    VpnStateUI = VpnStateUI.Initial;
                    ChangeMainChild<ILoginViewModel>();
                });
            }
        }

        private bool ShowFreeDialog(Server server)
        {
            var connect = false;
            ExecuteOnUIThread(() =>
            {
                var dialog = IoC.Get<IFreeDialogViewModel>();
                dialog.Header = "Free plan";
                dialog.Body = $"Free accounts connect to {server.Name} once the countdown ends.";
                connect = dialog.Show();
            });
            return connect;
        }

        private void ShowNotification(string header, string body)
        {
            var notification = IoC.Get<INotificationViewModel>();
            notification.Header = header;
            notification.Body = body;
            notification.Show(5000);
        }

        private async void RefreshLocation()
        {
            var fetched = await IoC.Get<ILocationFetcher>().FetchLocation();
            ExecuteOnUIThread(() => Location = fetched);
        }

        #endregion
    }
}
