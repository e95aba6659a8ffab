using System.Collections.Generic;
using System.Linq;
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.Common.Models;

namespace gardaNix.ViewModel
{
    /// <summary>
    /// The Countries tab: one entry per country, whose popup lists its cities for the protocol
    /// chosen on the UI.
    /// </summary>
    public class CountriesViewModel : ServersListViewModel, ICountriesViewModel
    {
        public CountriesViewModel(ICountriesView view) : base(view)
        {
        }

        /// <summary>
        /// "Alphabetically" orders the countries by name; any other sort keeps the API's order.
        /// </summary>
        public override void RefreshList(string sorttype)
        {
            base.RefreshList(sorttype);
            var countries = GetAllCities().GroupBy(x => x.Country).Select(x => x.First());
            ServerList = (sorttype == "Alphabetically" ? countries.OrderBy(x => x.Country) : countries).ToList();
            AreChildrenVisible = false;
        }

        public List<Server> GetAllCities()
            => AllServers?.Where(x => x.Protocol == GetSelectedProtocolOnUI()).ToList() ?? new List<Server>();
    }
}
