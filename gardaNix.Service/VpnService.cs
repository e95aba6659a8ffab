using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using gardaNix.Common.Enums;
using gardaNix.Common.Helpers;
using Microsoft.Owin.Hosting;
using Owin;
using VPN.Common;
using VPN.Common.Interfaces;

namespace gardaNix.Service
{
    /// <summary>
    /// The Windows service the client talks to: it hosts hub ServiceHub on a free localhost port,
    /// writes the port where the client reads it, and drives the tunnels through the VPN manager.
    /// </summary>
    public class VpnService : ServiceBase
    {
        private IDisposable webApp;

        public VpnService()
        {
            ServiceName = Constants.ServiceName;
        }

        internal static IVpnManager Manager { get; } = new VpnManager();

        public static void Main()
        {
            Run(new VpnService());
        }

        protected override void OnStart(string[] args)
        {
            var port = GetFreePort();
            webApp = WebApp.Start($"http://localhost:{port}/", app => app.MapSignalR());
            Manager.Initialize(new EventRelay());
            Directory.CreateDirectory(Path.GetDirectoryName(Constants.ServicePortFilePath));
            File.WriteAllText(Constants.ServicePortFilePath, port.ToString());
        }

        protected override void OnStop()
        {
            webApp?.Dispose();
        }

        protected override void OnCustomCommand(int command)
        {
            switch ((ServiceCommand)command)
            {
                case ServiceCommand.Disconnect:
                    Manager.DisconnectVpn();
                    break;
                case ServiceCommand.Cancel:
                    Manager.CancelVpnConnection();
                    break;
                case ServiceCommand.IKS_Disable:
                    Manager.DisableIKS();
                    break;
            }
        }

        private static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
