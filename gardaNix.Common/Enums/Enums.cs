namespace gardaNix.Common.Enums
{
    public enum VpnStateUI
    {
        None,
        Initial,
        Connecting,
        Connected,
        Disconnected
    }

    /// <summary>
    /// The protocols shown on the UI; Default stands for the protocol that ToMappedProtocolName gives.
    /// </summary>
    public enum ProtocolUI
    {
        Default,
        UDP,
        TCP,
        WireGuard
    }

    public enum DisconnectAction
    {
        Exit,
        BackToInitial
    }

    public enum UpgradeClick
    {
        Servers
    }

    /// <summary>
    /// Custom commands sent to the Windows service; Windows takes custom commands from 128 to 255.
    /// </summary>
    public enum ServiceCommand
    {
        Disconnect = 128,
        Cancel = 129,
        IKS_Disable = 130
    }

    /// <summary>
    /// Each name is the hub method of the service that SignalRClient invokes.
    /// </summary>
    public enum SignalRCommand
    {
        ConnectVpn,
        AddSplitTunnelingApplications,
        RemoveSplitTunnelingApplications
    }
}
