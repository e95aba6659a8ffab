using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using gardaNix.Common.Enums;
using gardaNix.Service;
using gardaNix.ViewModel.SignalR;
using VPN.Common.EventArgs;
using VPN.Common.Interfaces;
using VPN.Common.Log;
using VPN.Common.Models;
using ErrorEventArgs = VPN.Common.EventArgs.ErrorEventArgs;
using Xunit;

namespace gardaNix.Tests
{
    /// <summary>
    /// The service started in-process as its start does it, reached by SignalRClient over SignalR,
    /// driving the openvpn stand-in and a WireGuard program that records what it is asked.
    /// </summary>
    public class ServiceTests
    {
        private static readonly string Folder = Path.Combine(TestSetup.DataFolder, "service");
        private static readonly string WireGuardRecord = Path.Combine(Folder, "wireguard.txt");
        private static readonly Lazy<VpnService> Service = new Lazy<VpnService>(() =>
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "users"), "vpnuser Vpn#Pass1\n");
            var wireGuard = Path.Combine(Folder, "wireguard");
            File.WriteAllText(wireGuard, $"#!/bin/sh\necho \"$@\" >> \"{WireGuardRecord}\"\n");
            Process.Start("chmod", $"+x \"{wireGuard}\"").WaitForExit();
            Environment.SetEnvironmentVariable("OPENVPN_STANDIN_USERS", Path.Combine(Folder, "users"));
            Environment.SetEnvironmentVariable("gardaNix_FilesFolder", Folder);
            Environment.SetEnvironmentVariable("gardaNix_OpenVpnExePath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "openvpn"));
            Environment.SetEnvironmentVariable("gardaNix_WireGuardExePath", wireGuard);
            var service = new VpnService();
            Call(service, "OnStart", new string[0]);
            return service;
        });

        private static void Call(VpnService service, string method, object argument)
            => typeof(VpnService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new[] { argument });

        private static void Command(ServiceCommand command) => Call(Service.Value, "OnCustomCommand", (int)command);

        private static (SignalRClient, Listener) Connect()
        {
            var service = Service.Value;
            var listener = new Listener();
            var client = new SignalRClient();
            // Not waited for, as the home page starts it: a command waits for the connection.
            client.Initialize(listener);
            return (client, listener);
        }

        private static VpnProperties OpenVpn() => new VpnProperties { HostAddress = "localhost", Protocol = VpnProtocol.UDP, RPort = 1194, IsIKSEnabled = true };

        [Fact]
        public void OpenVpnConnectsWithTheKillSwitchTakesSplitTunnelAppsAndDisconnects()
        {
            var (client, listener) = Connect();
            var logStart = File.Exists(Logger.LogFilePath) ? File.ReadAllText(Logger.LogFilePath).Length : 0;
            client.ConnectVpn(OpenVpn(), new Credentials("vpnuser", "Vpn#Pass1"));
            listener.WaitFor(nameof(IEventListener.OnConnecting));
            var connected = (ConnectedEventArgs)listener.WaitFor(nameof(IEventListener.OnConnected));
            Assert.True(Process.GetProcessesByName("openvpn").Any());
            Assert.Equal("10.8.0.2", connected.Properties.ConnectedIP);
            var log = File.ReadAllText(Logger.LogFilePath).Substring(logStart);
            Assert.Matches(@"action=allow remoteip=[:\d.,]*127\.0\.0\.1", log);
            Assert.Contains("action=allow localip=10.8.0.2", log);

            client.AddSplitTunnelingApplications(new[] { "/apps/browser.exe" });
            Thread.Sleep(1000);
            Command(ServiceCommand.Disconnect);
            var disconnected = (DisconnectedEventArgs)listener.WaitFor(nameof(IEventListener.OnDisconnected));
            Assert.True(disconnected.IsRequested);
            Assert.Equal(new[] { "/apps/browser.exe" }, disconnected.Properties.SplitTunnelingApps);
            Assert.False(Process.GetProcessesByName("openvpn").Any());
        }

        [Fact]
        public void AWrongPasswordIsADialErrorAndACancelledDialEndsInItsCancelAlone()
        {
            var (client, listener) = Connect();
            client.ConnectVpn(OpenVpn(), new Credentials("vpnuser", "wrong"));
            Assert.Contains("AUTH_FAILED", ((ErrorEventArgs)listener.WaitFor(nameof(IEventListener.OnDialError))).Message);
            TestSetup.WaitFor(() => !Process.GetProcessesByName("openvpn").Any());

            (client, listener) = Connect();
            client.ConnectVpn(OpenVpn(), new Credentials("vpnuser", "Vpn#Pass1"));
            listener.WaitFor(nameof(IEventListener.OnConnecting));
            Command(ServiceCommand.Cancel);
            listener.WaitFor(nameof(IEventListener.OnCancelled));
            Thread.Sleep(3000);
            Assert.Equal(new[] { nameof(IEventListener.OnConnecting), nameof(IEventListener.OnCancelled) }, listener.Names);
            Assert.False(Process.GetProcessesByName("openvpn").Any());
        }

        [Fact]
        public void WireGuardWritesItsConfigAndInstallsThenRemovesTheTunnelService()
        {
            var (client, listener) = Connect();
            client.ConnectVpn(new VpnProperties
            {
                HostAddress = "de-fra-wireguard.node.example",
                Protocol = VpnProtocol.WireGuard,
                AllowSelectedAppsOnly = true,
                InterfaceKey = "private-key",
                InterfaceIP = "10.8.0.5",
                WireGuardKey = "server-key"
            }, new Credentials("vpnuser", "Vpn#Pass1"));
            listener.WaitFor(nameof(IEventListener.OnConnecting));
            var config = Path.Combine(Folder, "gardaNixWireGuard.conf");
            TestSetup.WaitFor(() => File.Exists(WireGuardRecord) && File.ReadAllText(WireGuardRecord).Contains("/installtunnelservice " + config));
            var text = File.ReadAllText(config);
            Assert.Contains("Table = off", text);
            Assert.Contains("Endpoint = de-fra-wireguard.node.example:51820", text);

            Command(ServiceCommand.Cancel);
            listener.WaitFor(nameof(IEventListener.OnCancelled));
            TestSetup.WaitFor(() => File.ReadAllText(WireGuardRecord).Contains("/uninstalltunnelservice gardaNixWireGuard"));
        }

        private class Listener : IEventListener
        {
            private readonly List<(string Name, VpnEventArgs Args)> events = new List<(string, VpnEventArgs)>();

            private void Add(string name, VpnEventArgs args)
            {
                lock (events)
                {
                    events.Add((name, args));
                }
            }

            public List<string> Names
            {
                get
                {
                    lock (events)
                    {
                        return events.Select(e => e.Name).ToList();
                    }
                }
            }

            public VpnEventArgs WaitFor(string name)
            {
                Func<VpnEventArgs> find = () =>
                {
                    lock (events)
                    {
                        return events.FirstOrDefault(e => e.Name == name).Args;
                    }
                };
                TestSetup.WaitFor(() => find() != null);
                return find();
            }

            public void OnConnecting(ConnectingEventArgs args) => Add(nameof(OnConnecting), args);
            public void OnConnected(ConnectedEventArgs args) => Add(nameof(OnConnected), args);
            public void OnStateChanged(StateChangedEventArgs args) => Add(nameof(OnStateChanged), args);
            public void OnDisconnected(DisconnectedEventArgs args) => Add(nameof(OnDisconnected), args);
            public void OnCancelled(DisconnectedEventArgs args) => Add(nameof(OnCancelled), args);
            public void OnDialError(ErrorEventArgs args) => Add(nameof(OnDialError), args);
        }
    }
}
