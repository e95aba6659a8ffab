/*
 * Gives a flat, searchable list of every server outside the Favorites and Recents groups.
 * Initialize collects the servers, using cities for country groups, and re-applies the current
 * search text. FilterServers exposes a predicate that tests items against that text. Each
 * SearchText set raises a change notice and also decides whether the list is visible.
 */
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace gardaNix.ViewModel
{
    public class SearchableServersListViewModel : ServersListViewModel, ISearchableServersListViewModel
    {
        #region "Variables"

        private bool isSearchableListVisible;
        private string searchText;

        #endregion

        #region "Constructors" 

        public SearchableServersListViewModel(ISearchableServersListView view) : base(view)
        {

        }

        #endregion

        #region "Public Methods"

        public Predicate<object> FilterServers
        {
            get
            {
                // A new delegate is returned on every read.
                return new Predicate<object>(FilterServersItems);
            }
        }

        private bool FilterServersItems(object obj)
        {
            try
            {
                // Empty or null text lets every item through.
                if (string.IsNullOrEmpty(SearchText))
                {
                    return true;
                }

                if (obj is Server server)
                {
                    if (server != null)
                    {
                        // An item matches on a case-insensitive substring of ServerName, Country
                        // or Iso, and a null field just fails its own part; for example "de"
                        // matches an Iso of "DE".
                        return server.ServerName?.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                               server.Country?.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                               server.Iso?.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
                    }
                }
            }
            catch { }

            // Items that are not servers, and any exception, fall through to true, so they stay in
            // the list.
            return true;
        }

        public void Initialize(ICollection<ServerGroup> serverGroups)
        {
            var allServers = new List<Server>();

            // A null group list leaves the result empty. Country groups add their cities, and
            // other groups add their children, or nothing when those are null.
            serverGroups?.Where(x => x.Name != "Favorites" && x.Name != "Recents")?.ToList()
                ?.ForEach(serverGroup =>
            {
                if (serverGroup.ServersListViewModel is ICountriesViewModel countriesViewModel)
                {
                    allServers.AddRange(countriesViewModel?.GetAllCities());
                }
                else
                {
                    allServers.AddRange(serverGroup.ServersListViewModel?.ServerChildrenList ?? new List<Server>());
                }
            });

            ServerChildrenList = allServers;

            // Resetting to "" and back forces a change notice so the filter re-runs over the new
            // list, even with the same text; the list stays shown or hidden as it was.
            string text = searchText;
            bool visible = isSearchableListVisible;
            SearchText = "";
            SearchText = text;
            // Needed because setting one-character text shows the list: with "f" stored and the
            // list hidden, the reassignment above would show it.
            IsSearchableListVisible = visible;
        }

        public bool IsSearchableListVisible
        {
            get => isSearchableListVisible;
            set
            {
                isSearchableListVisible = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsSearchableListInVisible));
            }
        }

        public bool IsSearchableListInVisible => !IsSearchableListVisible;

        public string SearchText
        {
            get => searchText;
            set
            {
                // A single character shows the list and empty text hides it, while longer text
                // leaves visibility unchanged. Typing "f" then "fr" keeps the list shown, but
                // pasting "fra" into an empty box leaves it hidden.
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Length == 1)
                    {
                        IsSearchableListVisible = true;
                    }
                    else if (value.Length < 1)
                    {
                        IsSearchableListVisible = false;
                    }
                }
                else
                {
                    IsSearchableListVisible = false;
                }

                searchText = value;

                RefreshSearch();
            }
        }

        private void RefreshSearch()
        {
            OnPropertyChanged(nameof(SearchText));
        }

        #endregion
    }
}
