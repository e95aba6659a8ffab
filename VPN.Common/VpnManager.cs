using System;
using System.IO;
using System.Threading.Tasks;
using VPN.Common.Interfaces;
using VPN.Common.Log;
using VPN.Common.Models;
using VPN.OpenVpn;
using VPN.WireGuard;

namespace VPN.Common
{
    /// <summary>
    /// The service side's manager: creates the configuration for the protocol of each connection
    /// and drives it. Paths of programs and files are the service's own, never the caller's.
    /// </summary>
    public class VpnManager : IVpnManager
    {
        private IEventListener Listener { get; set; }
        private VpnConfiguration Configuration { get; set; }
        private Task Dialing { get; set; }

        /// <summary>
        /// Where the tunnels keep their files: the service's folder unless the gardaNix_FilesFolder
        /// environment variable names another.
        /// </summary>
        public static string FilesFolder => Setting("FilesFolder", AppDomain.CurrentDomain.BaseDirectory);

        public static string OpenVpnExePath => Setting("OpenVpnExePath", Path.Combine(FilesFolder, "OpenVpn", "openvpn.exe"));

        public static string WireGuardExePath => Setting("WireGuardExePath", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "WireGuard", "wireguard.exe"));

        private static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable("gardaNix_" + name) ?? fallback;

        public Task Initialize(IEventListener listener)
        {
            Listener = listener;
            return Task.FromResult(0);
        }

        /// <summary>
        /// Dials on a worker thread; an exception while dialing reaches the listener as a dial error.
        /// </summary>
        public void ConnectVpn(VpnProperties vpnProperties, Credentials credentials)
        {
            VpnConfiguration configuration = vpnProperties.Protocol == VpnProtocol.WireGuard
                ? (VpnConfiguration)new WireGuardConfiguration()
                : new OpenVpnConfiguration();
            configuration.Properties = SetPaths(vpnProperties, configuration.AdapterName);
            configuration.Credentials = credentials;
            configuration.Listner = Listener;
            configuration.AllowSelectedAppsOnly = vpnProperties.AllowSelectedAppsOnly;
            configuration.IsIKSEnabled = vpnProperties.IsIKSEnabled;
            Dialing = Task.Run(() =>
            {
                try
                {
                    configuration.PerformPreliminaries();
                    configuration.Dial();
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.ToString());
                    configuration.UnRegisterNetworkChange();
                    if (!configuration.IsCancelled)
                    {
                        Listener.OnDialError(new EventArgs.ErrorEventArgs(vpnProperties, ex.Message));
                    }
                }
            });
            Configuration = configuration;
        }

        private static VpnProperties SetPaths(VpnProperties properties, string adapterName)
        {
            properties.OpenVpnExePath = OpenVpnExePath;
            properties.CaFilePath = Path.Combine(FilesFolder, "OpenVpn", "ca.crt");
            properties.TlsFilePath = Path.Combine(FilesFolder, "OpenVpn", "ta.key");
            properties.LogFilePath = Path.Combine(FilesFolder, "openvpn.log");
            properties.StatusFilePath = Path.Combine(FilesFolder, "openvpn.status");
            properties.WireGuardExePath = WireGuardExePath;
            // The tunnel service takes its name from the file, and the configuration uninstalls
            // it by the adapter name.
            properties.WireGuardConfigFilePath = Path.Combine(FilesFolder, adapterName + "WireGuard.conf");
            return properties;
        }

        public void DisconnectVpn() => Configuration?.RequestDisconnect();

        /// <summary>
        /// A cancelled dial ends in its cancel alone; the cancel waits for Dial to have started the
        /// process or tunnel that it stops.
        /// </summary>
        public void CancelVpnConnection()
        {
            var configuration = Configuration;
            if (configuration == null)
            {
                return;
            }
            configuration.IsCancelled = true;
            Dialing.ContinueWith(_ => configuration.RequestCancel());
        }

        public void AddSplitTunnelingApplications(string[] applicationNames) => Configuration?.AddSplitTunnelingApplications(applicationNames);

        public void RemoveSplitTunnelingApplications(string[] applicationNames) => Configuration?.RemoveSplitTunnelingApplications(applicationNames);

        public void DisableIKS() => VpnConfiguration.DisableKillSwitch();
    }
}
