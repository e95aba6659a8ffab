/*
 * Drives a WireGuard tunnel on Windows by starting external processes. Dial writes a tunnel config
 * file and installs a tunnel service from it. Success is detected later, in the
 * network-address-changed handler: it looks for an up adapter whose name starts with the base
 * adapter name plus "WireGuard", stores that adapter's IPv4 index, and runs the connected actions.
 * In split tunnelling, the route and metric commands use that stored index, so they only make
 * sense after the handler has set it. Disconnect unhooks the handler and uninstalls the service,
 * and the disconnected actions follow about a second later.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using VPN.Common;
using VPN.Common.EventArgs;
using VPN.Common.Helpers;
using VPN.Common.Log;

namespace VPN.WireGuard
{
    internal class WireGuardConfiguration : VpnConfiguration
    {
        const string WireGuardProcessName = "WireGuard";
        const string PARAM_installtunnelservice = "/installtunnelservice";
        const string PARAM_uninstalltunnelservice = "/uninstalltunnelservice";

        /// <summary>
        /// Used as a prefix when matching the tunnel adapter by name, and as the tunnel name passed
        /// to the uninstall command.
        /// </summary>
        string WireGuardAdapterName
        {
            get { return base.AdapterName + WireGuardProcessName; }
        }

        /// <summary>
        /// Null until the address-change handler finds the adapter; while null, the route and
        /// PowerShell commands are built with an empty index.
        /// </summary>
        int? AdapterIndex { get; set; }

        #region Private Methods

        void PrepareWireguardConfig()
        {
            StringBuilder sbContent = new StringBuilder();

            sbContent.AppendLine("[Interface]");
            sbContent.AppendLine("PrivateKey = " + Properties.InterfaceKey);
            sbContent.AppendLine("Address = " + Properties.InterfaceIP + "/32");
            sbContent.AppendLine("DNS = " + Properties.AdBlockDNS);
            // With Table = off, WireGuard adds no routes of its own, so tunnel traffic depends on
            // the route added in AddSplitTunnelingRoute.
            if (base.AllowSelectedAppsOnly)
                sbContent.AppendLine("Table = off");
            sbContent.AppendLine("");
            sbContent.AppendLine("[Peer]");
            sbContent.AppendLine("PublicKey = " + Properties.WireGuardKey);
            sbContent.AppendLine("AllowedIPs = 0.0.0.0/0");
            sbContent.AppendLine("Endpoint = " + Properties.HostAddress + ":51820");

            File.WriteAllText(Properties.WireGuardConfigFilePath, sbContent.ToString());
        }

        void InstallTunnelService()
        {
            HelperMethods.StartProcess("\"" + Properties.WireGuardExePath + "\"", $"{PARAM_installtunnelservice} \"{Properties.WireGuardConfigFilePath}\"");
        }

        void AddSplitTunnelingRoute()
        {
            // The default route through the tunnel gets a high metric, so routes with lower
            // metrics stay preferred.
            HelperMethods.StartProcess("route", $"add 0.0.0.0 mask 0.0.0.0 0.0.0.0 IF {AdapterIndex} metric 9999");
        }

        void DeleteSplitTunnelingRoute()
        {
            HelperMethods.StartProcess("route", $"delete 0.0.0.0 mask 0.0.0.0 0.0.0.0 if {AdapterIndex} metric 9999");
        }

        void SetInterfaceMetric()
        {
            HelperMethods.StartProcess("powershell", $"Set-NetIPInterface -InterfaceIndex {AdapterIndex} -InterfaceMetric 9999");
        }

        void UninstallTunnelService()
        {
            HelperMethods.StartProcess("\"" + Properties.WireGuardExePath + "\"", $"{ PARAM_uninstalltunnelservice} { WireGuardAdapterName}");
        }
        #endregion

        #region CommandExecute
        public override void Dial()
        {
            this.PrepareWireguardConfig();
            this.InstallTunnelService();
        }

        protected override void PerformConnectedActions()
        {
            base.PerformConnectedActions();

            if (AllowSelectedAppsOnly)
            {
                this.AddSplitTunnelingRoute();
                this.SetInterfaceMetric();
                base.AddSplitTunnelingApplications(Properties.SplitTunnelingApps);
            }

            // The config file is removed only here, after the tunnel has come up.
            File.Delete(Properties.WireGuardConfigFilePath);
        }

        public override void RequestDisconnect()
        {
            // If no WireGuard process is running, nothing is torn down and no event is raised.
            if (!HelperMethods.IsProcessRunning(WireGuardProcessName))
                return;

            this.Disconnect();
            // Raised at once, before the delayed disconnected actions from Disconnect have run.
            Listner.OnDisconnected(new DisconnectedEventArgs(Properties, true, IsIKSEnabled));
        }

        protected override void PerformDisconnectedActions()
        {
            base.PerformDisconnectedActions();

            if (AllowSelectedAppsOnly)
            {
                this.DeleteSplitTunnelingRoute();
                // Reapplies the metric using the same stored index, which is not cleared on
                // disconnect.
                this.SetInterfaceMetric();
            }
        }

        void Disconnect()
        {
            this.UnRegisterNetworkChange();

            this.UninstallTunnelService();
            // Disconnect returns at once; PerformDisconnectedActions runs as a continuation about
            // one second later.
            Task.Delay(1000).GetAwaiter().OnCompleted(() => {
                this.PerformDisconnectedActions();
            });
        }

        public override void RequestCancel()
        {
            Disconnect();
            Listner.OnCancelled(new DisconnectedEventArgs(Properties, true, false));
        }

        public override void RegisterNetworkChange()
        {
            NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
        }

        public override void UnRegisterNetworkChange()
        {
            NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;
        }

        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            // A cancelled dial ends in its cancel alone, even if the tunnel comes up before the
            // cancel has uninstalled it.
            if (IsCancelled)
                return;
            // When no network is available, the change is ignored: neither connect nor drop is
            // reported.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                var vpnadapter = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && x.OperationalStatus == OperationalStatus.Up
                    && x.Name.StartsWith(WireGuardAdapterName));

                // Any address change while the adapter is up runs the connected actions again and
                // raises OnConnected again.
                if (vpnadapter != null && vpnadapter.Any())
                {
                    AdapterIndex = vpnadapter.FirstOrDefault().GetIPProperties()?.GetIPv4Properties()?.Index;

                    base.UpdateConnectedIP(vpnadapter.FirstOrDefault());
                    this.PerformConnectedActions();
                    Listner.OnConnected(new ConnectedEventArgs(Properties));
                }
                else
                {
                    // Any address change with no matching up adapter counts as a dropped
                    // connection.
                    IsConnectionDropped = true;
                    Listner.OnDisconnected(new DisconnectedEventArgs(Properties, false, IsIKSEnabled));
                    this.PerformDisconnectedActions();
                }
            }
        }

        #endregion
    }
}
