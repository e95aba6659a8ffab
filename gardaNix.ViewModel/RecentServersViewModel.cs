/*
 * Keeps the list of recently used servers. It is loaded from local storage on refresh, edited in
 * place as an observable collection, and written back whole after every change.
 */
using gardaNix.Common.Interfaces.ILocalData;
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.Common.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace gardaNix.ViewModel
{
    public class RecentServersViewModel : ServersListViewModel, IRecentServersViewModel
    {
        #region "Constructors"

        private ILocalMiscData LocalData { get; set; }

        public RecentServersViewModel(IRecentServersView view, ILocalMiscData localData) : base(view)
        {
            LocalData = localData;
        }

        #endregion

        #region "Public Methods"

        /// <summary>
        /// The parameter is not used. AllServers is emptied, and a null stored list becomes an
        /// empty collection.
        /// </summary>
        public override void RefreshList(string s)
        {
            AllServers = new List<Server>();
            ServerChildrenList = new ObservableCollection<Server>(LocalData.GetRecents() ?? new List<Server>());
            AreChildrenVisible = true;
        }

        public void AddToRecents(Server server)
        {
            var recents = ServerChildrenList as ObservableCollection<Server>;

            // Two servers are the same entry when both ServerName and Name match, so a repeat is
            // ignored rather than moved to the front. If the list is not an observable collection,
            // nothing is added or saved.
            if (recents != null && !recents.Any(x => x.ServerName == server.ServerName && x.Name == server.Name))
            {
                // The newest entry goes first; with five items, a sixth insert drops the last one,
                // keeping at most five.
                recents?.Insert(0, server);

                if (recents?.Count > 5)
                {
                    recents?.RemoveAt(recents.Count - 1);
                }

                UpdateRecentsInSettings();
            }
        }

        public void RemoveFromRecents(Server server)
        {
            var items = ServerChildrenList as ObservableCollection<Server>;

            var foundItem = items != null ? items.FirstOrDefault(x => x.ServerName == server.ServerName && x.Name == server.Name) : null;

            if (foundItem != null)
            {
                items?.Remove(foundItem);
                UpdateRecentsInSettings();
            }
        }

        private void UpdateRecentsInSettings()
        {
            var items = ServerChildrenList as ObservableCollection<Server>;
            // The whole list is saved each time, and a list that is not observable saves null.
            LocalData.SetRecents(items != null ? items.ToList() : null);
        }

        public override void ShowParentServers()
        {

        }

        public override void Reset()
        {
            base.Reset();
            // A fresh empty observable collection keeps later adds and removes working after a
            // reset.
            ServerChildrenList = new ObservableCollection<Server>();
        }

        #endregion
    }
}
