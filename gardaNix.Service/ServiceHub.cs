using Microsoft.AspNet.SignalR;
using VPN.Common.EventArgs;
using VPN.Common.Interfaces;
using VPN.Common.Models;

namespace gardaNix.Service
{
    /// <summary>
    /// The hub methods SignalRClient invokes, one per SignalRCommand.
    /// </summary>
    public class ServiceHub : Hub
    {
        public void ConnectVpn(VpnProperties vpnProperties, Credentials credentials) => VpnService.Manager.ConnectVpn(vpnProperties, credentials);

        public void AddSplitTunnelingApplications(string[] applicationNames) => VpnService.Manager.AddSplitTunnelingApplications(applicationNames);

        public void RemoveSplitTunnelingApplications(string[] applicationNames) => VpnService.Manager.RemoveSplitTunnelingApplications(applicationNames);
    }

    /// <summary>
    /// Hands every tunnel event on to the connected clients, under the name each subscribes.
    /// </summary>
    internal class EventRelay : IEventListener
    {
        private static IClientProxy Clients => GlobalHost.ConnectionManager.GetHubContext<ServiceHub>().Clients.All;

        public void OnConnecting(ConnectingEventArgs args) => Clients.Invoke(nameof(OnConnecting), args);

        public void OnConnected(ConnectedEventArgs args) => Clients.Invoke(nameof(OnConnected), args);

        public void OnStateChanged(StateChangedEventArgs args) => Clients.Invoke(nameof(OnStateChanged), args);

        public void OnDisconnected(DisconnectedEventArgs args) => Clients.Invoke(nameof(OnDisconnected), args);

        public void OnCancelled(DisconnectedEventArgs args) => Clients.Invoke(nameof(OnCancelled), args);

        public void OnDialError(ErrorEventArgs args) => Clients.Invoke(nameof(OnDialError), args);
    }
}
