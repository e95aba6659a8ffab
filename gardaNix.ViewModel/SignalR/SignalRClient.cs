/*
 * Links the app to a local background service over a SignalR hub and implements IVpnManager on top
 * of it. Initialize stores the event listener and connects to localhost on the port read from
 * Constants.ServicePortFilePath, after which the hub's VPN events are relayed to that listener.
 * IsInitialized follows the connection state, and a closed connection is disposed and reopened.
 * Connect and split-tunneling requests go through the hub and wait for a connection if the first
 * call fails. Disconnect, cancel and IKS_Disable are sent as service commands.
 */
using gardaNix.Common.Enums;
using gardaNix.Common.Helpers;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using System;
using System.IO;
using System.Threading.Tasks;
using VPN.Common.Interfaces;
using VPN.Common.Models;
namespace gardaNix.ViewModel.SignalR
{
    public class SignalRClient : IVpnManager
    {
        private HubConnection Connection { get; set; }
        private IHubProxy HubProxy { get; set; }
        internal bool IsInitialized { get; set; }
        private IEventListener Listener { get; set; }
        private System.Diagnostics.Process ServiceProcess { get; set; }

        /// <summary>
        /// Listener must be stored before connecting, because the hub handlers registered during
        /// the connect forward to it.
        /// </summary>
        public async Task Initialize(IEventListener listener)
        {
            if (IsInitialized)
            {
                return;
            }
            Listener = listener;

            await ConnectSignalR();
        }
        private async Task ConnectSignalR()
        {
            // An empty port file leaves the client unconnected with IsInitialized false; text that
            // is not a number makes int.Parse throw out of Initialize.
            string portString = File.ReadAllText(Constants.ServicePortFilePath);
            if (!string.IsNullOrEmpty(portString))
            {
                await ConnectSignalR(int.Parse(portString));
            }
        }
        /// <summary>
        /// The hub proxy is created and its handlers registered before Start, which SignalR
        /// requires for hub proxies.
        /// </summary>
        internal async Task ConnectSignalR(int port)
        {
            try
            {
                var url = $"http://localhost:{port}";
                Connection = new HubConnection(url);
                // The header carries the GUID of the Constants type as text.
                Connection.Headers.Add("AuthToken", typeof(Constants).GUID.ToString());
                Connection.Closed += Connection_Closed;
                HubProxy = Connection.CreateHubProxy("ServiceHub");
                Connection.StateChanged += Connection_StateChanged;
                RegisterListenerMethods();
                // On Windows 7 SignalR chooses the transport itself, since WebSocket client
                // support needs a newer Windows; elsewhere WebSockets are forced.
                if (ProcessHelper.GetOSName().ToLower().Contains("windows 7"))
                {
                    await Connection.Start();
                }
                else
                {
                    await Connection.Start(new WebSocketTransport());
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Any state other than Connected, such as Reconnecting or Disconnected, turns
        /// IsInitialized off, which lets Initialize connect again and makes InvokeCommand wait.
        /// </summary>
        private void Connection_StateChanged(StateChange stateChange)
        {
            IsInitialized = stateChange.NewState == ConnectionState.Connected;
        }

        private void RegisterListenerMethods()
        {
            try
            {
#pragma warning disable CS4014
                // Each hub event name maps to the listener method of the same name; OnCancelled
                // reuses DisconnectedEventArgs.
                HubProxy.On<VPN.Common.EventArgs.ConnectedEventArgs>("OnConnected", args =>
                {
                    Listener.OnConnected(args);
                });
                HubProxy.On<VPN.Common.EventArgs.ConnectingEventArgs>("OnConnecting", args =>
                {
                    Listener.OnConnecting(args);
                });
                HubProxy.On<VPN.Common.EventArgs.StateChangedEventArgs>("OnStateChanged", args =>
                {
                    Listener.OnStateChanged(args);
                });
                HubProxy.On<VPN.Common.EventArgs.DisconnectedEventArgs>("OnDisconnected", args =>
                {
                    Listener.OnDisconnected(args);
                });
                HubProxy.On<VPN.Common.EventArgs.DisconnectedEventArgs>("OnCancelled", args =>
                {
                    Listener.OnCancelled(args);
                });
                HubProxy.On<VPN.Common.EventArgs.ErrorEventArgs>("OnDialError", args =>
                {
                    Listener.OnDialError(args);
                });
#pragma warning restore CS4014
            }
            catch
            {
            }
        }

        private void Connection_Closed()
        {
            // Disposed off this handler: a failed start raises Closed, and Dispose waits for that start.
            Task.Run(Connection.Dispose);
            // Reconnection starts at once on a new HubConnection built from the port file.
            ConnectSignalR();
        }

        public void ConnectVpn(VpnProperties vpnProperties, Credentials credentials)
        {
            InvokeCommand(SignalRCommand.ConnectVpn, vpnProperties, credentials);
        }

        /// <summary>
        /// Disconnect, cancel and IKS_Disable go to the service through ProcessHelper instead of
        /// the hub, so they do not depend on IsInitialized.
        /// </summary>
        public void DisconnectVpn()
        {
            ProcessHelper.SendCommandToService(Constants.ServiceName, ServiceCommand.Disconnect);
        }
        public void CancelVpnConnection()
        {
            ProcessHelper.SendCommandToService(Constants.ServiceName, ServiceCommand.Cancel);
        }
        public void AddSplitTunnelingApplications(string[] applicationNames)
        {
            InvokeCommand(SignalRCommand.AddSplitTunnelingApplications, (object)applicationNames);
        }

        public void RemoveSplitTunnelingApplications(string[] applicationNames)
        {
            InvokeCommand(SignalRCommand.RemoveSplitTunnelingApplications, (object)applicationNames);
        }

        public void DisableIKS()
        {
            ProcessHelper.SendCommandToService(Constants.ServiceName, ServiceCommand.IKS_Disable);
        }
        /// <summary>
        /// If Invoke fails while connected, the request is dropped. Otherwise it polls once a
        /// second until IsInitialized turns true, sends IKS_Disable once after more than 3 seconds
        /// of waiting, then retries the same command. For example, a reconnect taking 5 seconds
        /// gives about 5 polls, with IKS_Disable sent on the fourth.
        /// </summary>
        private async void InvokeCommand(SignalRCommand command, params object[] parameters)
        {
            try
            {
                await HubProxy.Invoke(command.ToString(), parameters);
            }
            catch
            {
                if (IsInitialized)
                {
                    return;
                }
                var then = DateTime.Now;
                var iksDisabled = false;
                while (!IsInitialized)
                {
                    await Task.Delay(1000);
                    if (!iksDisabled && (DateTime.Now - then).TotalSeconds > 3)
                    {
                        ProcessHelper.SendCommandToService(Constants.ServiceName, ServiceCommand.IKS_Disable);
                        iksDisabled = true;
                    }
                }
                InvokeCommand(command, parameters);
            }
        }
    }
}
