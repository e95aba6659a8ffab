namespace VPN.Common.Models
{
    /// <summary>
    /// The values OpenVPN takes as udp or tcp, so their names are lower-cased on its command line.
    /// </summary>
    public enum VpnProtocol
    {
        UDP,
        TCP,
        WireGuard
    }

    /// <summary>
    /// Everything a tunnel needs to dial one server; it travels from the client to the service and
    /// back in each event.
    /// </summary>
    public class VpnProperties
    {
        public string ServerName { get; set; }
        public string HostAddress { get; set; }
        public VpnProtocol Protocol { get; set; }
        public int RPort { get; set; }
        public int LPort { get; set; }
        public bool IsIKSEnabled { get; set; }
        public bool AllowSelectedAppsOnly { get; set; }
        public string[] SplitTunnelingApps { get; set; } = new string[0];
        public string ConnectedIP { get; set; }

        #region OpenVPN
        public string OpenVpnExePath { get; set; }
        public string CaFilePath { get; set; }
        public string TlsFilePath { get; set; }
        public string LogFilePath { get; set; }
        public string StatusFilePath { get; set; }
        #endregion

        #region WireGuard
        public string WireGuardExePath { get; set; }
        public string WireGuardConfigFilePath { get; set; }
        public string InterfaceKey { get; set; }
        public string InterfaceIP { get; set; }
        public string AdBlockDNS { get; set; }
        public string WireGuardKey { get; set; }
        #endregion
    }

    public class Credentials
    {
        public Credentials(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public string Username { get; }
        public string Password { get; }
    }
}
