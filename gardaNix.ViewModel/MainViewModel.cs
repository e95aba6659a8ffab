/*
 * Runs the main window. At construction it picks the first child view by whether a saved token
 * exists, initializes the App Center manager on a background task, and hooks the window-closing
 * event. On close it reads the home view's VPN state and may cancel the close and ask first; the
 * chosen dialog button then exits, or disconnects with the exit action. It also forwards window
 * commands to AppManager and swaps the tray icon when UpdateVpnSate reports a state.
 */
using gardaNix.Common.Enums;
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.IDiagnostics;
using gardaNix.Common.Interfaces.ILocalData;
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.Common.Models;
using gardaNix.Common.Static;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace gardaNix.ViewModel
{
    public class MainViewModel : BaseViewModel, IMainViewModel
    {
        #region "Variables"

        private bool isLoading;

        #endregion

        #region "Constructors"

        public MainViewModel(IMainView view,
                             ILocalUserData userData,
                             ISplashViewModel splashViewModel,
                             ILoginViewModel loginViewModel,
                             IAppCenterManager appCenter) : base(view)
        {
            // A null or empty token sends the user to login; any other token goes to the splash
            // view.
            if (string.IsNullOrEmpty(userData.GetToken()))
            {
                ActiveChild = loginViewModel;
            }
            else
            {
                ActiveChild = splashViewModel;
            }   

            // Started on a background task whose result is discarded, so the constructor does not
            // wait for initialization to finish.
            InitAppCenter(appCenter);

            view.OnWindowClosing += View_OnWindowClosing;
        }

        /// <summary>
        /// Three states cancel the close: None asks for confirmation, Connecting only shows a wait
        /// message, and Connected warns that closing disconnects. Any other state lets the window
        /// close with no dialog.
        /// </summary>
        private void View_OnWindowClosing(object sender, CancelEventArgs e)
        {
            switch (IoC.Get<IHomeViewModel>().VpnStateUI)
            {
                case VpnStateUI.None:
                    e.Cancel = true;
                    ShowDialog("Warning", "Are you sure you want to exit gardaNix?",
                        new System.Collections.Generic.KeyValuePair<string, ICommand>("Yes", Exit),
                        new System.Collections.Generic.KeyValuePair<string, ICommand>("Cancel", null),
                        false);
                    break;
                case VpnStateUI.Connecting:
                    e.Cancel = true;
                    ShowDialog("Please wait", "An existing VPN connection is in process.", null, null, true);
                    break;
                case VpnStateUI.Connected:
                    e.Cancel = true;
                    ShowDialog("Warning", "This will disconnect your VPN connection.",
                        new System.Collections.Generic.KeyValuePair<string, ICommand>("Proceed", DisconnectAndExit),
                        new System.Collections.Generic.KeyValuePair<string, ICommand>("Cancel", null),
                        false);
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region "Public Methods"

        public ICommand WindowLeftClickCommand => new RelayCommand(() =>
        {

        });

        #endregion

        #region "Private Methods"
        private static void InitAppCenter(IAppCenterManager appCenter)
        {
            _ = Task.Factory.StartNew(() =>
            {
                appCenter.Initialize(Constants.AppCenterKey, ProcessHelper.GetUniqueId());
            });
        }
        #endregion

        #region "Commands" 

        private ICommand Exit => new RelayCommand(() =>
        {
            ExitApp();
        });

        /// <summary>
        /// Exiting here is handed to the home view's Disconnect with DisconnectAction.Exit instead
        /// of calling ExitApp.
        /// </summary>
        private ICommand DisconnectAndExit => new RelayCommand(() =>
        {
            IoC.Get<IHomeViewModel>().Disconnect(DisconnectAction.Exit);
        });

        /// <summary>
        /// Each of these command properties builds a new RelayCommand on every read.
        /// </summary>
        public ICommand ShowApp => new RelayCommand(() =>
        {
            AppManager.Show();
        });

        public ICommand HideApp => new RelayCommand(() =>
        {
            AppManager.Hide();
        });

        public ICommand CloseApp => new RelayCommand(() =>
        {
            AppManager.Close();
        });

        public ICommand MinimizeApp => new RelayCommand(() =>
        {
            AppManager.Minimize();
        });

        public ICommand MoveWindow => new RelayCommand(() =>
        {
            AppManager.DragMove();
        });

        #endregion

        #region "Properties"
        public string Title => "gardaNix";

        public bool IsLoading
        {
            get { return isLoading; }
            set { isLoading = value; OnPropertyChanged(); }
        }

        #endregion

        #region "TrayIcon"

        private const string AppConnectedIcon = "/gardaNix;component/Assets/Images1/fav.ico";
        private const string AppDisconnectedIcon = "/gardaNix;component/Assets/Images1/fav-gray.ico";

        /// <summary>
        /// Only Connected counts as connected, so Connecting or None gives the gray icon. The
        /// TrayIcon notice makes the binding read the new path.
        /// </summary>
        public void UpdateVpnSate(VpnStateUI vpnState)
        {
            IsConnected = vpnState == VpnStateUI.Connected;
            OnPropertyChanged(nameof(TrayIcon));
        }

        public string TrayIcon => IsConnected ? AppConnectedIcon : AppDisconnectedIcon;

        private bool IsConnected { get; set; }

        #endregion
    }
}
