using gardaNix.BLL;
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.IDataFetcher;
using gardaNix.Common.Interfaces.IDiagnostics;
using gardaNix.Common.Interfaces.ILocalData;
using gardaNix.Common.Interfaces.IRemoteData;
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Data.Local;
using gardaNix.Data.Remote;
using gardaNix.Diagnostics;
using gardaNix.ViewModel.SignalR;
using VPN.Common.Interfaces;

namespace gardaNix.ViewModel
{
    /// <summary>
    /// Registers every class of the client that isn't WPF; the client's start adds the views, the
    /// dispatcher, the app manager and the file dialog.
    /// </summary>
    public static class Registration
    {
        public static void RegisterServices()
        {
            IoC.Register<IAppCenterManager, AppCenterManager>();

            IoC.Register<ILocalUserData, UserStorage>();
            IoC.Register<ILocalServers, ServersStorage>();
            IoC.Register<ILocalMiscData, MiscStorage>();

            IoC.Register<IRemoteServers, RemoteServers>();
            IoC.Register<IRemoteUpdates, RemoteUpdates>();
            IoC.Register<IRemoteLocation, RemoteLocation>();

            IoC.Register<IServersFetcher, ServersFetcher>();
            IoC.Register<IUpdateFetcher, UpdateFetcher>();
            IoC.Register<ILocationFetcher, LocationFetcher>();

            IoC.Register<IVpnManager, SignalRClient>();

            IoC.Register<IMainViewModel, MainViewModel>();
            IoC.Register<ILoginViewModel, LoginViewModel>();
            IoC.Register<ISplashViewModel, SplashViewModel>();
            IoC.Register<ISignupViewModel, SignupViewModel>();
            IoC.Register<IHomeViewModel, HomeViewModel>();
            IoC.Register<IServersViewModel, ServersViewModel>();
            IoC.Register<ICountriesViewModel, CountriesViewModel>();
            IoC.Register<IFavoriteServersViewModel, FavoriteServersViewModel>();
            IoC.Register<IRecentServersViewModel, RecentServersViewModel>();
            IoC.Register<ISearchableServersListViewModel, SearchableServersListViewModel>();
            IoC.Register<IChangePasswordViewModel, ChangePasswordViewModel>();

            // A new one for each use: each has a view of its own.
            IoC.Register<IServersListViewModel, ServersListViewModel>(singleton: false);
            IoC.Register<ISplitTunnellingViewModel, SplitTunnellingViewModel>(singleton: false);
            IoC.Register<INotificationViewModel, NotificationViewModel>(singleton: false);
            IoC.Register<IDialogViewModel, DialogViewModel>(singleton: false);
            IoC.Register<IUpgradeAccountViewModel, UpgradeAccountViewModel>(singleton: false);
            IoC.Register<IFreeDialogViewModel, FreeDialogViewModel>(singleton: false);
        }
    }
}
