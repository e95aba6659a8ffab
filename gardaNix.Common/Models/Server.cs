using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using gardaNix.Common.Interfaces.IViewModels;

namespace gardaNix.Common.Models
{
    public class ServerGroup
    {
        public string Name { get; set; }
        public List<Server> Servers { get; set; }
        [XmlIgnore]
        public IServersListViewModel ServersListViewModel { get; set; }
        public bool IsSelected { get; set; }
        public double FixedWidth { get; set; }
    }

    public class Server
    {
        public int Id { get; set; }
        /// <summary>
        /// The city or location.
        /// </summary>
        public string Name { get; set; }
        public string ServerName { get; set; }
        public string Country { get; set; }
        public string Iso { get; set; }
        public string Protocol { get; set; }
        /// <summary>
        /// The host name the tunnel dials.
        /// </summary>
        public string Dns { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// The server's WireGuard public key.
        /// </summary>
        public string WireGuardKey { get; set; }
        public bool IsFavourited { get; set; }
        public bool IsEnabled { get; set; }
    }

    /// <summary>
    /// A country in the countries list, with the cities its popup shows.
    /// </summary>
    public class CountriesServer : INotifyPropertyChanged
    {
        private bool popupOpen;

        public event PropertyChangedEventHandler PropertyChanged;

        public Server countryServer { get; set; }
        public List<Server> childServers { get; set; }

        public bool PopupOpen
        {
            get => popupOpen;
            set { popupOpen = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopupOpen))); }
        }
    }

    public class TunnelingApp
    {
        public string Name { get; set; }
        [XmlIgnore]
        public object ImageSource { get; set; }
        public string CompleteExePath { get; set; }
        public bool IsSelected { get; set; }
    }
}
