using System.Windows;
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.IAppManager;
using gardaNix.Common.Interfaces.IDispatcher;
using gardaNix.Common.Interfaces.IFileInfo;
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.ViewModel;
using gardaNix.Views;

namespace gardaNix
{
    /// <summary>
    /// The start: registers the WPF pieces and the rest of the program, starts the VPN manager and
    /// shows the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            IoC.Register<IMainView, MainWindow>();
            IoC.Register<ILoginView, LoginView>(singleton: false);
            IoC.Register<ISignupView, SignupView>(singleton: false);
            IoC.Register<ISplashView, SplashView>(singleton: false);
            IoC.Register<IHomeView, HomeView>(singleton: false);
            IoC.Register<IServersView, ServersView>(singleton: false);
            IoC.Register<ICountriesView, CountriesView>(singleton: false);
            IoC.Register<IServersListView, ServersListView>(singleton: false);
            IoC.Register<IFavoriteServersView, ServersListView>(singleton: false);
            IoC.Register<IRecentServersView, ServersListView>(singleton: false);
            IoC.Register<ISearchableServersListView, ServersListView>(singleton: false);
            IoC.Register<IChangePasswordView, ChangePasswordView>(singleton: false);
            IoC.Register<ISplitTunnellingView, SplitTunnellingWindow>(singleton: false);
            IoC.Register<INotificationView, NotificationView>(singleton: false);
            IoC.Register<IDialogView, DialogWindow>(singleton: false);
            IoC.Register<IFreeDialogView, FreeDialogWindow>(singleton: false);
            IoC.Register<IUpgradeAccountView, UpgradeAccountWindow>(singleton: false);
            IoC.Register<IDispatcher, WpfDispatcher>();
            IoC.Register<IAppManager, WpfAppManager>();
            IoC.Register<IFileDialog, FileDialog>();
            Registration.RegisterServices();

            var main = (Window)IoC.Get<IMainViewModel>().View;
            MainWindow = main;
            // The home page is the VPN manager's listener: it connects to the service from here on.
            IoC.Get<IHomeViewModel>();
            main.Show();
        }
    }
}
