/*
 * Builds the servers pane. The constructor starts a stored-credentials check and takes the local
 * server groups apart from Favorites. It then appends Favorites and Recents groups, gives each
 * group a list view model and initializes it. Finally it selects the Countries tab and hands the
 * groups to the searchable list. Choosing a tab swaps ServerListItem and the heading; choosing a
 * sort stores it in Constants.sortItem and refreshes the lists. When the server reports the stored
 * password as invalid, the user is told and signed out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using VPN.Common.Models;
using gardaNix.Common.Enums;
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.IDataFetcher;
using gardaNix.Common.Interfaces.ILocalData;
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.Common.Models;
using System;

namespace gardaNix.ViewModel
{
    public class ServersViewModel : BaseViewModel, IServersViewModel
    {
        #region fields

        private List<ServerGroup> serverGroups;
        private List<ServerGroup> serverGroupsNoFav;
        private string pageHeading;
        /// <summary>
        /// The list view model of the tab currently shown.
        /// </summary>
        private IServersListViewModel serverListItem;
        private bool isGroupServersVisible;

        #endregion
        #region Constructors

        public ServersViewModel(IServersView view, ILocalServers localServers, ISearchableServersListViewModel searchableList) : base(view)
        {
            PageHeading = "All Servers";
            var credentials = GatherCredentials();
            // The returned task is not awaited; the constructor builds the tabs while the check
            // runs.
            AuthenticateAndPopulateData(credentials.Username, credentials.Password);
            // Assigning first window to group servers
            var serverGroupCollection = localServers.GetServerCollection()?.Where(x => x.Name != "Favorites").ToList();
            // With no stored groups, no Favorites or Recents tabs are added, and ServerGroups ends
            // up null or empty.
            if (serverGroupCollection != null && serverGroupCollection.Any())
            {
                // setting servers favorites list to the favorites ServerListVM
                serverGroupCollection.Add(new ServerGroup
                {
                    Name = "Favorites",
                    ServersListViewModel = (IServersListViewModel)IoC.Get<IFavoriteServersViewModel>()
                });
                // setting recents
                serverGroupCollection.Add(new ServerGroup
                {
                    Name = "Recents",
                    ServersListViewModel = (IServersListViewModel)IoC.Get<IRecentServersViewModel>()
                });
                foreach (var serverGroup in serverGroupCollection)
                {
                    // A group named "Servers" or "Countries" becomes the selected "Countries" tab,
                    // backed by the countries view model.
                    if (serverGroup.Name == "Servers" || serverGroup.Name == "Countries")
                    {
                        serverGroup.Name = "Countries";
                        serverGroup.IsSelected = true;
                        serverGroup.ServersListViewModel = (IServersListViewModel)IoC.Get<ICountriesViewModel>();
                    }
                    else if (serverGroup.Name != "Favorites" && serverGroup.Name != "Recents")
                        serverGroup.ServersListViewModel = IoC.Get<IServersListViewModel>();

                    // Runs after the rename, so the countries view model is initialized with
                    // "Countries".
                    serverGroup.ServersListViewModel?.Initialize(serverGroup.Name);
                    // 270 / 4 gives each tab a width of 67.5.
                    serverGroup.FixedWidth = BackBorderWidth / 4;
                }
            }
            ServerGroups = serverGroupCollection;
            ServerGroupsNoFav = ServerGroups?.Where(x => x.Name != "Favorites").ToList();
            // With no Countries group, null is passed: ServerListItem becomes null and the heading
            // becomes null.
            ServerTabChanged.Execute(ServerGroups?.FirstOrDefault(x => x.Name == "Countries"));

            // passing the list of server groups to the searchable list for access when searched
            searchableList.Initialize(serverGroupCollection);
            SearchableList = searchableList;
        }
       
        #endregion
        private void View_OnLoaded(object sender, EventArgs e)
        {
            var credentials = GatherCredentials();
            AuthenticateAndPopulateData(credentials.Username, credentials.Password);
        }

        private void RefreshServerGroups()
        {
            try
            {
                // Lists are refreshed only while a tab is selected and a sort option is stored.
                if (ServerListItem != null)
                {
                    string sortType = Constants.sortItem;
                    if (!string.IsNullOrEmpty(sortType))
                    {
                        // Any exception ends the loop and is discarded, so groups after the
                        // failing one keep their old lists.
                        ServerGroups?.ForEach(x =>
                        {
                            x?.ServersListViewModel?.RefreshList(sortType);
                        });
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public async Task AuthenticateAndPopulateData(string Email, string Password)
        {
            // Goes on once the caller has returned, so that a sign-out comes after the constructor
            // has built the tabs, even when the request completes at once.
            await Task.Yield();
            var response = await IoC.Get<IServersFetcher>().CheckUpdatedPassword(Email, Password);
            // Sign-out happens only on that exact message; any other response or null leaves the
            // user signed in.
            if (response != null && response.Message == "Invalid Credentials")
            {
                ShowDialog("Credentials Failed!", "Your password has been updated. Please log in again to continue using the app.",
                    new KeyValuePair<string, ICommand>("OK", null));
                IoC.Get<ILocalUserData>().ClearAll();
                // Resets whatever view model IoC resolves for IServersViewModel, not necessarily
                // this instance.
                IoC.Get<IServersViewModel>().Reset();
                // The disconnect is started without being awaited.
                _ = IoC.Get<IHomeViewModel>().Disconnect(DisconnectAction.BackToInitial);
            }
        }

        private Credentials GatherCredentials()
        {
            var localUserData = IoC.Get<ILocalUserData>();
            // Missing user info or user data yields null email or password; they are passed on
            // unchecked.
            return new Credentials(localUserData?.GetUserInfo()?.Email, localUserData?.GetPassword());
        }
       
        #region properties
        /// <summary>
        /// Fixed pane width that each tab's FixedWidth is derived from.
        /// </summary>
        public double BackBorderWidth => 270;

        public List<ServerGroup> ServerGroups
        {
            get
            {
                return serverGroups;
            }
            set
            {
                serverGroups = value;
                OnPropertyChanged(nameof(ServerGroups));
            }
        }

        public List<ServerGroup> ServerGroupsNoFav
        {
            get
            {
                return serverGroupsNoFav;
            }
            set
            {
                serverGroupsNoFav = value;
                OnPropertyChanged(nameof(ServerGroupsNoFav));
            }
        }

        public string PageHeading
        {
            get
            {
                return pageHeading;
            }
            set
            {
                pageHeading = value;
                OnPropertyChanged(nameof(PageHeading));
            }
        }

        public IServersListViewModel ServerListItem
        {
            get
            {
                return serverListItem;
            }
            set
            {
                serverListItem = value;
                OnPropertyChanged(nameof(ServerListItem));
            }
        }

        public bool IsGroupServersVisible
        {
            get
            {
                return isGroupServersVisible;
            }
            set
            {
                isGroupServersVisible = value;
                OnPropertyChanged(nameof(IsGroupServersVisible));
            }
        }

        public ISearchableServersListViewModel SearchableList { get; set; }

        private bool isSearchableListVisible;
        public bool IsSearchableListVisible
        {
            get
            {
                return isSearchableListVisible;
            }
            set
            {
                isSearchableListVisible = value;
                OnPropertyChanged(nameof(IsSearchableListVisible));
                OnPropertyChanged(nameof(IsSearchableListInVisible));
            }
        }
        public bool IsSearchableListInVisible => !IsSearchableListVisible;

        public ICommand ServerTabChanged => new RelayCommand<ServerGroup>((serverGroup) =>
        {
            // The tab being left is switched back to its country list before the new one is shown.
            ServerListItem?.ShowParentServers();
            ServerListItem = serverGroup?.ServersListViewModel;
            if (ServerListItem != null)
            {
                // Countries starts on its country list; every other tab starts on its flat list.
                ServerListItem.AreChildrenVisible = serverGroup.Name != "Countries";
                // Recents is re-initialized and refreshed on every selection, so servers added
                // since the last visit appear.
                if(serverGroup.Name == "Recents")
                {
                    ServerListItem.Initialize(serverGroup.Name);
                    ServerListItem.RefreshList(Constants.sortItem);
                }
            }
            // Countries shows "All Servers"; any other tab shows its group name.
            if (serverGroup?.Name != "Countries")
            {
                PageHeading = serverGroup?.Name;
            }
            else
            {
                PageHeading = "All Servers";
            }
        });

        public ICommand FilterSearchBox => new RelayCommand<string>((sortOption) =>
        {
            // The choice is stored globally first, so every RefreshList that follows reads it from
            // Constants.sortItem.
            Constants.sortItem = sortOption.ToString();
            // "Alphabetically" and "Popularity" run the same refresh; any other value is only
            // stored.
            if (sortOption == "Alphabetically")
            {
                var countriesViewModel = (IServersListViewModel)IoC.Get<ICountriesViewModel>();
                countriesViewModel?.RefreshList(sortOption);
                RefreshServerGroups();
            }
            else if (sortOption == "Popularity")
            {
                var countriesViewModel = (IServersListViewModel)IoC.Get<ICountriesViewModel>();
                countriesViewModel?.RefreshList(sortOption);
                RefreshServerGroups();
            }
        });

        #endregion

        private async Task StartFetchingData()
        {
            await IoC.Get<IServersFetcher>().GetAllServers();
        }

        #region Helpers

        public override void Refresh()
        {
            // Each group's list is reloaded with the stored sort, then the searchable list is
            // given the groups again.
            this.ServerGroups?.ForEach(x => {
                x?.ServersListViewModel?.RefreshList(Constants.sortItem);
            });
            this.SearchableList?.Initialize(this.ServerGroups);
        }

        /// <summary>
        /// Sign-out: the pane is built again, from the next sign-in's groups, favourites and recents.
        /// </summary>
        public override void Reset()
        {
            // Only a registration is made here; no field of this instance is cleared.
            IoC.Register<IServersViewModel, ServersViewModel>();
        }
        #endregion
    }
}
