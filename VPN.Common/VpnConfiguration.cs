using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using VPN.Common.EventArgs;
using VPN.Common.Helpers;
using VPN.Common.Interfaces;
using VPN.Common.Models;

namespace VPN.Common
{
    /// <summary>
    /// One tunnel to one server. The manager sets the members, calls PerformPreliminaries and Dial,
    /// and later RequestDisconnect or RequestCancel; every outcome reaches Listner.
    /// </summary>
    public abstract class VpnConfiguration
    {
        private const string KillSwitchRuleName = "gardaNix IKS";

        public VpnProperties Properties { get; set; }
        public Credentials Credentials { get; set; }
        public IEventListener Listner { get; set; }
        public bool AllowSelectedAppsOnly { get; set; }
        public string AdapterName { get; set; } = "gardaNix";
        public bool IsIKSEnabled { get; set; }
        public bool IsConnectionDropped { get; set; }
        public bool IsCancelled { get; set; }

        /// <summary>
        /// Tells the listener that dialing starts and watches the network from here on, since a
        /// tunnel such as WireGuard's shows that it is up only through an address change.
        /// </summary>
        public virtual void PerformPreliminaries()
        {
            IsConnectionDropped = false;
            RegisterNetworkChange();
            Listner.OnConnecting(new ConnectingEventArgs(Properties));
        }

        public abstract void Dial();

        protected virtual void PerformConnectedActions()
        {
            IsConnectionDropped = false;
            if (IsIKSEnabled)
            {
                EnableKillSwitch();
            }
        }

        /// <summary>
        /// A dropped connection keeps the kill switch blocking traffic; any other end lifts it.
        /// </summary>
        protected virtual void PerformDisconnectedActions()
        {
            if (IsIKSEnabled && !IsConnectionDropped)
            {
                DisableKillSwitch();
            }
        }

        /// <summary>
        /// Adds the apps to those that use the tunnel, each once.
        /// </summary>
        public virtual void AddSplitTunnelingApplications(string[] applications)
        {
            Properties.SplitTunnelingApps = (Properties.SplitTunnelingApps ?? new string[0]).Union(applications ?? new string[0]).ToArray();
        }

        public virtual void RemoveSplitTunnelingApplications(string[] applications)
        {
            Properties.SplitTunnelingApps = (Properties.SplitTunnelingApps ?? new string[0]).Except(applications ?? new string[0]).ToArray();
        }

        /// <summary>
        /// Takes the first IPv4 address of the tunnel's adapter as the connected address.
        /// </summary>
        protected void UpdateConnectedIP(NetworkInterface networkInterface)
        {
            Properties.ConnectedIP = networkInterface?.GetIPProperties().UnicastAddresses
                .FirstOrDefault(x => x.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString();
        }

        public abstract void RequestDisconnect();

        public abstract void RequestCancel();

        public abstract void RegisterNetworkChange();

        public abstract void UnRegisterNetworkChange();

        #region Kill switch

        /// <summary>
        /// Blocks all outbound traffic but the tunnel's own: to the server's addresses (netsh takes
        /// no host names), and from the tunnel's address.
        /// </summary>
        private void EnableKillSwitch()
        {
            var serverAddresses = string.Join(",", Dns.GetHostAddresses(Properties.HostAddress).Select(x => x.ToString()));
            HelperMethods.StartProcess("netsh", $"advfirewall firewall add rule name=\"{KillSwitchRuleName}\" dir=out action=allow remoteip={serverAddresses}");
            HelperMethods.StartProcess("netsh", $"advfirewall firewall add rule name=\"{KillSwitchRuleName}\" dir=out action=allow localip={Properties.ConnectedIP}");
            HelperMethods.StartProcess("netsh", "advfirewall set allprofiles firewallpolicy blockinbound,blockoutbound");
        }

        public static void DisableKillSwitch()
        {
            HelperMethods.StartProcess("netsh", "advfirewall set allprofiles firewallpolicy blockinbound,allowoutbound");
            HelperMethods.StartProcess("netsh", $"advfirewall firewall delete rule name=\"{KillSwitchRuleName}\"");
        }

        #endregion
    }
}
