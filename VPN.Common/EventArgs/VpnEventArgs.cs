using VPN.Common.Models;

namespace VPN.Common.EventArgs
{
    /// <summary>
    /// Base of the tunnel events; each carries the properties of the connection it tells of and
    /// crosses SignalR as JSON, so every member can be set.
    /// </summary>
    public abstract class VpnEventArgs : System.EventArgs
    {
        protected VpnEventArgs(VpnProperties properties) => Properties = properties;

        public VpnProperties Properties { get; set; }
    }

    public class ConnectingEventArgs : VpnEventArgs
    {
        public ConnectingEventArgs(VpnProperties properties) : base(properties) { }
    }

    public class ConnectedEventArgs : VpnEventArgs
    {
        public ConnectedEventArgs(VpnProperties properties) : base(properties) { }
    }

    public class StateChangedEventArgs : VpnEventArgs
    {
        public StateChangedEventArgs(VpnProperties properties) : base(properties) { }
    }

    public class DisconnectedEventArgs : VpnEventArgs
    {
        public DisconnectedEventArgs(VpnProperties properties, bool isRequested, bool isIKSEnabled) : base(properties)
        {
            IsRequested = isRequested;
            IsIKSEnabled = isIKSEnabled;
        }

        /// <summary>
        /// True when the user asked for it; false when the connection dropped.
        /// </summary>
        public bool IsRequested { get; set; }
        public bool IsIKSEnabled { get; set; }
    }

    public class ErrorEventArgs : VpnEventArgs
    {
        public ErrorEventArgs(VpnProperties properties, string message) : base(properties) => Message = message;

        public string Message { get; set; }
    }
}
