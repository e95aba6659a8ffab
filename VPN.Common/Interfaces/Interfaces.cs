using System.Threading.Tasks;
using VPN.Common.EventArgs;
using VPN.Common.Models;

namespace VPN.Common.Interfaces
{
    public interface IEventListener
    {
        void OnConnecting(ConnectingEventArgs args);
        void OnConnected(ConnectedEventArgs args);
        void OnStateChanged(StateChangedEventArgs args);
        void OnDisconnected(DisconnectedEventArgs args);
        void OnCancelled(DisconnectedEventArgs args);
        void OnDialError(ErrorEventArgs args);
    }

    public interface IVpnManager
    {
        Task Initialize(IEventListener listener);
        void ConnectVpn(VpnProperties vpnProperties, Credentials credentials);
        void DisconnectVpn();
        void CancelVpnConnection();
        void AddSplitTunnelingApplications(string[] applicationNames);
        void RemoveSplitTunnelingApplications(string[] applicationNames);
        void DisableIKS();
    }
}
