using System.Collections.Generic;
using System.Threading.Tasks;
using gardaNix.Common.Enums;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.Common.Models;

namespace gardaNix.Common.Interfaces.IViewModels
{
    public interface IViewModel
    {
        IView View { get; }
        void Reset();
        void Refresh();
    }

    public interface IMainViewModel : IViewModel
    {
        IViewModel ActiveChild { get; set; }
        bool IsLoading { get; set; }
        void UpdateVpnSate(VpnStateUI vpnState);
    }

    public interface ILoginViewModel : IViewModel { }

    public interface ISplashViewModel : IViewModel { }

    public interface ISignupViewModel : IViewModel
    {
        string Email { get; set; }
        string Password { get; set; }
        string ConfirmPassword { get; set; }
    }

    public interface IHomeViewModel : IViewModel
    {
        VpnStateUI VpnStateUI { get; set; }
        void ConnectVpn(Server server);
        Task Disconnect(DisconnectAction action);
        void UpdateVpnStateWithoutAffectingUI(VpnStateUI vpnState);
        void AddSplitTunnelingApplications(string[] applicationPaths);
        void RemoveSplitTunnelingApplications(string[] applicationPaths);
        void getChangeChild(string child);
    }

    public interface IServersViewModel : IViewModel { }

    public interface IServersListViewModel : IViewModel
    {
        bool AreChildrenVisible { get; set; }
        ICollection<Server> ServerChildrenList { get; set; }
        void Initialize(string serverGroup);
        void RefreshList(string sorttype);
        void ShowParentServers();
    }

    public interface ICountriesViewModel : IViewModel
    {
        List<Server> GetAllCities();
    }

    public interface IFavoriteServersViewModel : IViewModel
    {
        void AddToFavorites(Server server);
        void RemoveFromFavorites(Server server);
    }

    public interface IRecentServersViewModel : IViewModel
    {
        void AddToRecents(Server server);
    }

    public interface ISearchableServersListViewModel : IViewModel
    {
        void Initialize(ICollection<ServerGroup> serverGroups);
    }

    public interface IChangePasswordViewModel : IViewModel { }

    public interface ISplitTunnellingViewModel : IViewModel { }

    public interface INotificationViewModel : IViewModel
    {
        string Header { get; set; }
        string Body { get; set; }
        void Show(int? timeout = null);
    }

    public interface IDialogViewModel : IViewModel
    {
        string Header { get; set; }
        string Body { get; set; }
        KeyValuePair<string, System.Windows.Input.ICommand>? Button1 { get; set; }
        KeyValuePair<string, System.Windows.Input.ICommand>? Button2 { get; set; }
        bool Show(bool selfClose = false);
    }

    public interface IUpgradeAccountViewModel : IDialogViewModel
    {
        string UpgradeUrl { get; set; }
        AvailableFeatures AvailableFeatures { get; set; }
    }

    public interface IFreeDialogViewModel : IViewModel
    {
        string Header { get; set; }
        string Body { get; set; }
        bool Show(bool selfClose = false);
    }
}
