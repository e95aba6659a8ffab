/*
 * Presents the servers of one named group. Initialize stores the group name, and RefreshList loads
 * that group's servers from local storage. It keeps only those using the protocol selected on the
 * UI, sorts them by server name and flags favourites. Setting ServerList builds one
 * CountriesServer entry per server, each holding every server in AllServers with the same country
 * and protocol. The popup commands open and close those entries. The connect commands hand a
 * chosen server to the home view model, which also owns the VPN state that VpnStateUI reads and
 * writes. ShowNoServerMessage is computed from both lists and AreChildrenVisible, so their setters
 * raise its change notice too.
 */
using gardaNix.Common.Enums;
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.IDataFetcher;
using gardaNix.Common.Interfaces.ILocalData;
using gardaNix.Common.Interfaces.IViewModels; 
using gardaNix.Common.Interfaces.IViews;
using gardaNix.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace gardaNix.ViewModel
{
    /// <summary>
    /// RefreshList, ShowParentServers and most commands are virtual, so a derived list view model
    /// can change how its list is filled or what a click does.
    /// </summary>
    public class ServersListViewModel : BaseViewModel, IServersListViewModel
    {
        #region fields

        private ICollection<Server> serverList;
        private ICollection<Server> serverChildrenList;
        private bool isServerChildrenEmpty;
        private ICollection<CountriesServer> countriesServerList;
        #endregion
        /// <summary>
        /// Holds the whole group across all protocols; the flat list and each country's children
        /// are filtered from it. It is null when local storage has no collection or no group with
        /// the name in ServerGroup.
        /// </summary>
        protected List<Server> AllServers { get; set; }
        /// <summary>
        /// The group name that RefreshList matches against each stored group's Name.
        /// </summary>
        protected string ServerGroup { get; set; }
        private IServersFetcher ServersFetcher { get; set; }

        public ServersListViewModel(IServersListView view) : base(view)
        {
            // Resolved once here and used only by MarkFavorite.
            ServersFetcher = IoC.Get<IServersFetcher>();
        }

        public void Initialize(string serverGroup)
        {
            // ServerGroup has to be set before RefreshList runs, because the group lookup matches
            // on it.
            ServerGroup = serverGroup;
            RefreshList(Constants.sortItem);
        }

        public virtual void RefreshList(string sorttype)
        {
            var serverGroupCollection = IoC.Get<ILocalServers>().GetServerCollection();
            // The first group whose Name equals ServerGroup supplies AllServers; either
            // null-conditional stops the chain and leaves AllServers null.
            AllServers = serverGroupCollection?.FirstOrDefault(x => x.Name == ServerGroup)?.Servers;
            // Set before the list so the flat list, not the country list, is what
            // ShowNoServerMessage checks.
            AreChildrenVisible = true;
            // Example: AllServers holds "B" and "A" on protocol P and "C" on protocol Q; with P
            // selected the list becomes A, B.
            ServerChildrenList = AllServers?.Where(x => x.Protocol == GetSelectedProtocolOnUI()).OrderBy(u => u.ServerName).ToList();
            // Favourite flags are set on the objects now in ServerChildrenList, so this has to run
            // after that list is assigned.
            ListFavorites();
            ListRecents();
        }

        public Server GetServer(Server server, string protocol)
        {
            // The UI's Default entry is stored under a mapped protocol name, so it is translated
            // before matching, as in GetSelectedProtocolOnUI.
            if (protocol == ProtocolUI.Default.ToString())
                protocol = ProtocolUI.Default.ToMappedProtocolName();
            // Returns the entry with the same server name on the requested protocol. Example: "X"
            // exists on P and Q, and asking with Q returns the Q entry. It returns null if there
            // is none.
            return AllServers?.FirstOrDefault(x => x.Protocol == protocol && x.ServerName == server.ServerName);
        }

        private void ListFavorites()
        {
            var favoritedServers = IoC.Get<ILocalMiscData>().GetFavorites() ?? new List<Server>();
            if (favoritedServers == null) return;
            
            // Matches by server name, flagging only the first such entry in the flat list. Flags
            // are only ever set to true here; Reset is what clears them.
            favoritedServers.ForEach((server) => {
                var favoritedServer = ServerChildrenList?.FirstOrDefault(x => x.ServerName == server.ServerName);
                if (favoritedServer != null)
                    favoritedServer.IsFavourited = true;
            });
        }

        private void ListRecents()
        {
            var recentServers = IoC.Get<ILocalMiscData>().GetRecents() ?? new List<Server>();
            if (recentServers == null) return;
            recentServers.ForEach((server) => {
                ServerChildrenList?.FirstOrDefault(x => x.ServerName == server.ServerName);
            });
        }

        public ICollection<Server> ServerList
        {
            get
            {
                return serverList;
            }
            set
            {
                serverList = value;
                // Every assignment rebuilds CountriesServerList from the new list, so popup states
                // of the old entries are lost.
                SetCountryServers();
                OnPropertyChanged(nameof(ServerList));
            }
        }

        public ICollection<Server> ServerChildrenList
        {
            get
            {
                return serverChildrenList;
            }
            set
            {
                serverChildrenList = value;
                OnPropertyChanged(nameof(ServerChildrenList));
                // ShowNoServerMessage depends on this list's contents.
                OnPropertyChanged(nameof(ShowNoServerMessage));
            }
        }

        public bool IsServerChildrenEmpty
        {
            get
            {
                return isServerChildrenEmpty;
            }
            set
            {
                // Equal values return early, so bindings get no repeated notice.
                if(isServerChildrenEmpty == value) return;
                isServerChildrenEmpty = value;
                OnPropertyChanged(nameof(IsServerChildrenEmpty));
            }
        }
       
        /// <summary>
        /// Each server in ServerList becomes one entry with its popup closed. Its children come
        /// from GetServerChildren, so a server in country C gets every AllServers entry in C on the
        /// selected protocol, sorted by name.
        /// </summary>
        public void SetCountryServers()
        {
            var countriesServers = new List<CountriesServer>();
            foreach (var item in ServerList)
            {
                countriesServers.Add(new CountriesServer
                {
                    countryServer = item,
                    childServers = GetServerChildren(item),
                    PopupOpen = false
                });
            }
            CountriesServerList = countriesServers;
        }
        public ICollection<CountriesServer> CountriesServerList
        {
            get
            {
                return countriesServerList;
            }
            set
            {
                countriesServerList = value;
                OnPropertyChanged(nameof(CountriesServerList));
            }
        }

        #region command

        /// <summary>
        /// Toggles the entry's popup. Opening one first closes every other entry in
        /// CountriesServerList, so opening never leaves two open at once.
        /// </summary>
        public virtual ICommand ShowChild => new RelayCommand<CountriesServer>((CountryServers) =>
        {
            if (CountryServers.PopupOpen == true)
            {
                CountryServers.PopupOpen = false;
            }
            else
            {
                closeAllPopup();
                CountryServers.PopupOpen = true;
            }
        });

        public ICommand OutClick => new RelayCommand(() =>
        {
        });

        public virtual ICommand ShowChildren => new RelayCommand<Server>((server) =>
        {
            // Replaces the flat list with the servers in the same country as the clicked one, on
            // the selected protocol.
            ServerChildrenList = GetServerChildren(server);
        });

        public virtual ICommand ConnectToServer => new RelayCommand<Server>((server) => 
        {
            // Popups close before the enabled check, so they also close when the upgrade popup is
            // shown instead.
            closeAllPopup();
            // A disabled server shows the upgrade popup and is neither connected nor added to
            // recents.
            if (!server.IsEnabled)
            {
                ShowUpgradePopup(UpgradeClick.Servers, "");
                return;
            }
            IoC.Get<IHomeViewModel>().ConnectVpn(server);
            (this as IRecentServersViewModel ?? IoC.Get<IRecentServersViewModel>()).AddToRecents(server);
        });
        public void closeAllPopup()
        {
            // Nothing to close before SetCountryServers has run.
            if (CountriesServerList == null) return;
            foreach (var countriesServer in CountriesServerList)
            {
                countriesServer.PopupOpen = false;
            }
        }

        public virtual ICommand CityQuickConnect => new RelayCommand<CountriesServer>((countryServer) => {
            // QuickConnectCity is async void and not awaited, so the popup closes without waiting
            // for any delay inside it.
            QuickConnectCity(countryServer);
            countryServer.PopupOpen = false;
        });

        #endregion

        /// <summary>
        /// Has no field of its own; reads and writes go to the home view model, and only the change
        /// notice is raised here.
        /// </summary>
        public VpnStateUI VpnStateUI
        {
            get
            {
                return this.Home.VpnStateUI;
            }
            set
            {
                this.Home.VpnStateUI = value;
                this.OnPropertyChanged(nameof(this.VpnStateUI));
            }
        }

        /// <summary>
        /// Resolved from IoC on every access rather than stored.
        /// </summary>
        private IHomeViewModel Home
        {
            get
            {
                return IoC.Get<IHomeViewModel>();
            }
        }

        public async void QuickConnectCity(CountriesServer countryServer, bool isReconnecting = false)
        {
            // Takes the first child. Children come sorted by server name, so this is the
            // alphabetically first server of that country on the selected protocol.
            var server = countryServer.childServers.Any() ? countryServer.childServers.First() : null;
            if (server == null)
            {
                // With no server for the country, the VPN state goes back to Initial and nothing
                // connects.
                this.VpnStateUI = VpnStateUI.Initial;
                return;
            }
            if (isReconnecting)
            {
                // When reconnecting, the connect waits 10000 milliseconds.
                await Task.Delay(10000);
            }
            ExecuteOnUIThread(() =>
            {
                // A connection still in progress has its state set to Initial without touching the
                // UI before the new ConnectVpn call.
                if (this.Home.VpnStateUI == VpnStateUI.Connecting)
                {
                    this.Home.UpdateVpnStateWithoutAffectingUI(VpnStateUI.Initial);
                }
                this.Home.ConnectVpn(server);
            });   
        }

        public virtual ICommand MarkFavorite => new RelayCommand<Server>((server) =>
        {
            // Uses this instance when it is itself the favourites view model, otherwise the one
            // resolved from IoC.
            var favoritesViewModel = this as IFavoriteServersViewModel ?? IoC.Get<IFavoriteServersViewModel>();
            // IsFavourited is read as it stands when the command runs: true adds the server to
            // favourites and false removes it. ToggleFavorite is then called with the server's Id
            // in both cases.
            if (server.IsFavourited == true)
                favoritesViewModel.AddToFavorites(server);
            else
                favoritesViewModel.RemoveFromFavorites(server);
            this.ServersFetcher.ToggleFavorite(server.Id);
        });

        #region VisibilityProperties

        private bool areChildrenVisible;

        public bool AreChildrenVisible
        {
            get
            {
                return this.areChildrenVisible;
            }
            set
            {
                // AreChildrenHidden and ShowNoServerMessage are derived from this flag, so all
                // three notices are raised.
                this.areChildrenVisible = value;
                this.OnPropertyChanged(nameof(this.AreChildrenVisible));
                this.OnPropertyChanged(nameof(this.AreChildrenHidden));
                this.OnPropertyChanged(nameof(this.ShowNoServerMessage));
            }
        }

        public bool AreChildrenHidden
        {
            get
            {
                return !this.AreChildrenVisible;
            }
        }

        #endregion

        #region showNoServerMessageProperty
        /// <summary>
        /// This property is to hide the message "No Servers Exist" when 
        /// there are servers and/or sub-servers to show
        /// </summary>
        /// <returns>
        /// Boolean:
        ///     - Returns true if no server and/or sub-server is loaded
        ///     - Returns false if servers are loaded
        /// </returns>
        public bool ShowNoServerMessage
        {
            get
            {
                // Example: children visible with an empty or null flat list gives true; children
                // hidden with three country entries gives false.
                if (this.AreChildrenVisible)
                {
                    return this.ServerChildrenList == null || this.ServerChildrenList.Count() == 0;
                }
                return (this.AreChildrenHidden) && (this.CountriesServerList == null || this.CountriesServerList.Count() == 0);
            }
        }
        #endregion

        #region Helpers

        public virtual void ShowParentServers()
        {
            // Switches the view back to the country list; ServerTabChanged calls this on the tab
            // being left.
            this.AreChildrenVisible = false;
        }

        protected List<Server> GetServerChildren(Server server)
        {
            // Filters by the given server's country and the selected protocol, then sorts by name.
            return this.AllServers
                .Where(x => x.Country == server.Country && x.Protocol == this.GetSelectedProtocolOnUI())
                    .OrderBy(x => x.ServerName).ToList(); ;
        }

        protected override string GetSelectedProtocolOnUI()
        {
            // The base value is translated when it is the Default entry, so comparisons with
            // Server.Protocol use the stored name.
            string protocol = base.GetSelectedProtocolOnUI();
            if (protocol == ProtocolUI.Default.ToString())
                protocol = ProtocolUI.Default.ToMappedProtocolName();
            return protocol;
        }

        public override void Reset()
        {
            base.Reset();
            // After the base reset, favourite flags on the current flat list are cleared; with no
            // list there is nothing to clear.
            if (this.ServerChildrenList == null) return;
            foreach (var server in this.ServerChildrenList)
            {
                if (server != null)
                {
                    server.IsFavourited = false;
                }
            }
        }

        #endregion
    }
}
