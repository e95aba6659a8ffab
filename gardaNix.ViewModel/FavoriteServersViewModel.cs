using gardaNix.Common.Interfaces.ILocalData;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.Common.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using gardaNix.Common.Interfaces.IViewModels;

namespace gardaNix.ViewModel
{
    /// <summary>
    /// Favourites list kept in ILocalMiscData; ServerChildrenList is the working copy and is
    /// written back to storage after every successful add or remove.
    /// </summary>
    public class FavoriteServersViewModel : ServersListViewModel, IFavoriteServersViewModel
    {
        private ILocalMiscData LocalData { get; set; }

        public FavoriteServersViewModel(IFavoriteServersView view, ILocalMiscData localData) : base(view)
        {
            LocalData = localData;
        }

        public override void RefreshList(string s)
        {
            // Favourites have no parent servers, so AllServers is reset to empty and the string
            // argument is not used.
            AllServers = new List<Server>();

            // load the favorites from LocalData (persisted storage); if there are none, start from an
            // empty list so Add and Remove always have a collection to work on. The local data stays
            // the source of truth and is only changed when the favorites are updated in the settings.
            ServerChildrenList = new ObservableCollection<Server>(LocalData.GetFavorites() ?? new List<Server>());

            AreChildrenVisible = true;
        }
        public void AddToFavorites(Server server)
        {
            var childrenList = ServerChildrenList as ObservableCollection<Server>;
            // check if exists first
            if (childrenList != null && !childrenList.Any(x => x.ServerName == server.ServerName && x.Name == server.Name))
            {
                childrenList?.Add(server);

                // update our favorites data with the server added
                UpdateFavoritesInSettings();

                // refresh the notification that shows or hides depending on the server list (either one)
                OnPropertyChanged(nameof(ShowNoServerMessage));
            }
        }
        public void RemoveFromFavorites(Server server)
        {
            var childrenList = ServerChildrenList as ObservableCollection<Server>;
            // Matching is by ServerName and Name rather than by reference, so a Server instance
            // taken from another list still removes the stored entry.
            var foundItem = childrenList?.FirstOrDefault(x => x.ServerName == server.ServerName && x.Name == server.Name);
            if (foundItem != null)
            {
                childrenList?.Remove(foundItem);

                // update our favorites data with the server removed
                UpdateFavoritesInSettings();

                // refresh the notification that shows or hides depending on the server list (either one)
                OnPropertyChanged(nameof(ShowNoServerMessage));
            }
        }

        private void UpdateFavoritesInSettings()
        {
            var childrenList = ServerChildrenList as ObservableCollection<Server>;

            // set the new favorites to our LocalData
            // we will use the LocalData only for bookkeeping our list of servers
            // as it is our source of truth
            LocalData.SetFavorites(childrenList?.ToList());

            if (childrenList.Count > 0)
            {
                IsServerChildrenEmpty = false;
                return;
            }
            IsServerChildrenEmpty = true;
        }

        /// <summary>
        /// Nothing to update here. This list has no parent servers to show.
        /// </summary>
        public override void ShowParentServers() { }


        /// <summary>
        /// In addition to the base reset, also clear the list of favorite servers so they repopulate on the next refresh.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // The list becomes an empty collection rather than null, so Add and Remove keep
            // working after a reset until the next refresh reloads it.
            ServerChildrenList = new ObservableCollection<Server>();
        }
    }
}
