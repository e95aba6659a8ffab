/*
 * Builds an OpenVPN command line from the connection properties, starts the openvpn process and
 * drives it through its management interface on localhost. Dial picks a free management port and
 * starts the process with it. It then connects a Telnet client and reads management output in a
 * loop, answering the credential prompt once, until it sees a connected or error state. The flags
 * IsAuthProvided, IsConnected, IsErrorOccured and ErrorMessage are shared between that loop and
 * the completion callback that reports the result to Listner. Disconnect, used by user requests,
 * cancels and failed dials, unsubscribes from address changes before it stops the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VPN.Common;
using VPN.Common.EventArgs;
using VPN.Common.Helpers;

namespace VPN.OpenVpn
{
    internal class OpenVpnConfiguration : VpnConfiguration
    {
        #region Fields

        /// <summary>
        /// Matched as a prefix of the adapter description in the address-change handler, so any
        /// description beginning with this text counts as the tunnel adapter.
        /// </summary>
        private const string AdapterDescription = "TAP-Windows Adapter V9";

        /// <summary>
        /// Used both to check whether a tunnel is running and to kill the process on disconnect.
        /// </summary>
        private const string OpenVpnProcessName = "openvpn";
        /// <summary>
        /// Set in Dial, so it is null until the management connection exists, which is why
        /// Disconnect writes to it with null-conditional calls.
        /// </summary>
        private Telnet TelnetClient;

        #endregion

        #region Parameters

        private const string PARAM_pass = "--management-query-passwords";
        private const string PARAM_auth_retry = "--auth-retry";
        private const string PARAM_management = "--management";
        private const string PARAM_client = "--client";
        private const string PARAM_dev = "--dev";
        private const string PARAM_remote = "--remote";
        private const string PARAM_proto = "--proto";
        private const string PARAM_port = "--port";
        private const string PARAM_lport = "--lport";
        private const string PARAM_comp_lzo = "--comp-lzo";
        private const string PARAM_auth = "--auth";
        private const string PARAM_auth_user_pass = "--auth-user-pass";
        private const string PARAM_tls_client = "--tls-client";
        private const string PARAM_key_direction = "--key-direction";
        private const string PARAM_tls_cipher = "--tls-cipher";
        private const string PARAM_ca = "--ca";
        private const string PARAM_tls_auth = "--tls-auth";
        private const string PARAM_cipher = "--cipher";
        private const string PARAM_data_ciphers = "--data-ciphers";
        private const string PARAM_keepalive = "--keepalive";
        private const string PARAM_block_outside_dns = "--block-outside-dns";
        private const string PARAM_persist_tun = "--persist-tun";
        private const string PARAM_resolv_retry = "--resolv-retry";
        private const string PARAM_persist_key = "--persist-key";
        private const string PARAM_log = "--log";
        private const string PARAM_status = "--status";
        private const string PARAM_dev_node = "--dev-node";
        private const string PARAM_ping_exit = "--ping-exit";
        private const string PARAM_pull_filter = "--pull-filter";
        private const string PARAM_redirect_gateway = "--redirect-gateway";
        private const string PARAM_route = "--route";

        /// <summary>
        /// Passed to --tls-cipher as a single colon-separated value.
        /// </summary>
        private const string TLS_CIPHER = "TLS-DHE-RSA-WITH-AES-256-GCM-SHA384:TLS-DHE-RSA-WITH-AES-256-CBC-SHA256:TLS-DHE-RSA-WITH-CAMELLIA-256-CBC-SHA:TLS-DHE-RSA-WITH-AES-256-CBC-SHA:TLS-RSA-WITH-CAMELLIA-256-CBC-SHA:TLS-RSA-WITH-AES-256-CBC-SHA";
        private const string AUTH_SHA256 = "SHA256";        
        private const string TUN = "tun";
        private const string CIPHER = "AES-256-CBC";
        private const string INFINITE = "infinite";
        private const string NO_INTERACT = "nointeract";
        private const string LOCALHOST = "127.0.0.1";
        private const string ADAPTER_NAME = "gardaNixTap";
        private const string Ping_Exit_Value = "10";
        private const string IGNORE = "ignore";
        private const string REDIRECT_GATEWAY = "redirect-gateway";
        /// <summary>
        /// A network and netmask pair that together cover every IPv4 address, that is, a default
        /// route.
        /// </summary>
        private const string ROUTE_ZERO = "0.0.0.0 0.0.0.0";
        private const string VPN_GATEWAY = "vpn_gateway";
        /// <summary>
        /// Placed as the fourth --route argument, which OpenVPN reads as the route metric.
        /// </summary>
        private const int GATEWAY_PORT = 9999;
        private const string NET_GATEWAY = "net_gateway";
        private const string ROUTE_MASK = "255.255.255.255";

        private const int _1 = 1;
        private const int _10 = 10;
        private const int _240 = 240;

        #endregion

        #region Openvpn telnet information

        /// <summary>
        /// Set once the credentials are written, so a repeated password prompt in later output is
        /// not answered again.
        /// </summary>
        private bool IsAuthProvided { get; set; }
        private bool IsConnected { get; set; }
        /// <summary>
        /// Recomputed from each chunk that is neither an unanswered prompt nor a connected state;
        /// the read loop stops once it becomes true.
        /// </summary>
        private bool IsErrorOccured { get; set; }
        private string ErrorMessage { get; set; }

        #endregion

        #region Parameters and execution

        public override void PerformPreliminaries()
        {
            base.PerformPreliminaries();
        }
        /// <summary>
        /// Each key is followed by a space and its value when the value is not null, then another
        /// space. For example, {--client: null, --dev: tun} gives "--client --dev tun" once the
        /// trailing space is trimmed. Values are appended as they are, so callers must quote paths
        /// themselves.
        /// </summary>
        private string GetParameters(Dictionary<string, object> paramsMap)
        {
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, object> item in paramsMap)
            {
                builder.Append(item.Key);
                if (item.Value != null)
                {
                    builder.Append(" ");
                    builder.Append(item.Value.ToString());
                }
                builder.Append(" ");
            }

            return builder.ToString().Trim();
        }
        /// <summary>
        /// File paths are wrapped in quotes here because GetParameters adds no quoting.
        /// --auth-user-pass with no file, together with --management-query-passwords, makes OpenVPN
        /// ask for credentials over the management port, which ListenTelnetClient answers.
        /// </summary>
        private Dictionary<string, object> PrepareParamsMap(int telnetPort)
        {
            Dictionary<string, object> paramsMap = new Dictionary<string, object>()
            {
                {PARAM_client, null},
                {PARAM_dev, TUN},
                {PARAM_dev_node, ADAPTER_NAME},
                {PARAM_remote, Properties.HostAddress},
                {PARAM_proto, Properties.Protocol.ToString().ToLower()},
                {PARAM_port, Properties.RPort},
                {PARAM_lport, Properties.LPort},
                {PARAM_comp_lzo, null},
                {PARAM_auth, AUTH_SHA256},
                {PARAM_auth_user_pass, null},
                {PARAM_tls_client, null},
                {PARAM_key_direction, _1},
                {PARAM_tls_cipher, TLS_CIPHER},
                {PARAM_ca, "\"" + Properties.CaFilePath + "\""},
                {PARAM_tls_auth, "\"" + Properties.TlsFilePath + "\""},
                {PARAM_cipher, CIPHER},
                {PARAM_data_ciphers, CIPHER}, //DataChiphers
                {PARAM_resolv_retry, INFINITE},
                {PARAM_log, "\"" + Properties.LogFilePath + "\""},
                {PARAM_status, "\"" + Properties.StatusFilePath + "\" " + _1},
                {PARAM_pass, null},
                {PARAM_auth_retry, NO_INTERACT},
                {PARAM_ping_exit, Ping_Exit_Value},
                {PARAM_management, LOCALHOST + " " + telnetPort},
            };

            // Dictionary keys must be unique, so each extra --route carries its first argument
            // inside the key. The --pull-filter makes OpenVPN ignore any redirect-gateway the
            // server pushes.
            if (AllowSelectedAppsOnly)
            {
                paramsMap.Add(PARAM_pull_filter, $"{IGNORE} {REDIRECT_GATEWAY}");
                paramsMap.Add($"{PARAM_route} {ROUTE_ZERO}", $"{VPN_GATEWAY} {GATEWAY_PORT}");
                paramsMap.Add($"{PARAM_route} {VPN_GATEWAY}", $"{ROUTE_MASK} {NET_GATEWAY}");
            }
            else
            {
                // Without split tunneling, the whole IPv4 space is routed through the tunnel.
                paramsMap.Add(PARAM_route, ROUTE_ZERO);
            }

            return paramsMap;
        }

        /// <summary>
        /// Blocks while the process starts and the management connection is made, since
        /// ConnectTelnet sleeps between attempts, and returns while the read loop is still running.
        /// The result reaches Listner only from the completion callback.
        /// </summary>
        public override void Dial()
        {
            // Get the first available port
            int telnetPort = TelnetHelper.GetAvailablePort();

            string paramsString = GetParameters(PrepareParamsMap(telnetPort));
            HelperMethods.StartProcess("\"" + Properties.OpenVpnExePath + "\"", paramsString);
            TelnetClient = Telnet.ConnectTelnet(telnetPort);
            if (TelnetClient == null)
            {
                return;
            }

            // Runs once ListenTelnetClient finishes, which happens only after a connected or error
            // state has been seen. Every outcome other than connected tears the tunnel down before
            // reporting. A cancelled dial has been stopped and reported by its cancel.
            ListenTelnetClient().GetAwaiter().OnCompleted(() =>
            {
                if (IsCancelled)
                {
                    return;
                }
                if (IsErrorOccured)
                {
                    Disconnect();
                    Listner.OnDialError(new ErrorEventArgs(Properties, ErrorMessage));
                }
                else if (IsConnected)
                {
                    PerformConnectedActions();
                    Listner.OnConnected(new ConnectedEventArgs(Properties));
                }
                else
                {
                    Disconnect();
                    Listner.OnDialError(new ErrorEventArgs(Properties, "Unknown eror occurred"));
                }

            });
        }

        /// <summary>
        /// Each call reads one chunk and decides from its whole text, then calls itself again until
        /// IsErrorOccured or IsConnected is set. A chunk can hold several management lines or only
        /// part of one, so the checks use Contains.
        /// </summary>
        private async Task ListenTelnetClient()
        {
            string status = await GetStatusAsync();

            if (status.Contains("PASSWORD:Need 'Auth' username/password") && !IsAuthProvided)
            {
                // Sends both management commands in one write, separated by a newline, using the
                // realm "Auth" named in the prompt.
                TelnetClient.WriteLine($"username \"Auth\" {QuoteManagementArgument(Credentials.Username)}\npassword \"Auth\" {QuoteManagementArgument(Credentials.Password)}");
                IsAuthProvided = true;
            }
            else if ((status.Contains("CONNECTED") || status.Contains("Initialization Sequence Completed")))
            {
                IsConnected = true;
                // The state line names the tunnel's address, which the adapter's address change
                // may not have shown yet: >STATE:time,CONNECTED,SUCCESS,local address,remote,port
                var state = Regex.Match(status, @"CONNECTED,SUCCESS,([^,\r\n]+)");
                if (state.Success)
                {
                    Properties.ConnectedIP = state.Groups[1].Value;
                }
            }
            else
            {
                // Chunks with none of these markers leave this false and the loop keeps reading.
                // ErrorMessage still takes every such chunk, so it ends up holding the text that
                // stopped the loop. "fatal" is matched ignoring case.
                this.IsErrorOccured = status.Contains("AUTH_FAILED") || status.Contains("Inactivity timeout") || status.Contains("TLS handshake failed") || status.Contains("Cannot resolve host address") || status.Contains("Connection reset") || status.Contains("connections have been connect-retry-max") || status.Contains("Connection timed out") || status.Contains("TUN/TAP I/O operation aborted") || status.ToLower().Contains("fatal");
                this.ErrorMessage = status;
            }

            if (this.IsErrorOccured || this.IsConnected)
            {
                return;
            }

            await ListenTelnetClient();
        }

        /// <summary>
        /// Backslashes are escaped before quotes so the backslashes added for quotes are not
        /// doubled, and CR and LF are dropped so a value cannot end the command line. For example,
        /// a"b\c becomes "a\"b\\c", and null becomes "".
        /// </summary>
        private static string QuoteManagementArgument(string value)
        {
            string escaped = (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", string.Empty).Replace("\n", string.Empty);
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Polls every 500 ms until text arrives, because Telnet.GetStatusAsync returns null
        /// whenever nothing is waiting.
        /// </summary>
        private async Task<string> GetStatusAsync()
        {
            string status = await TelnetClient.GetStatusAsync();
            if (status == null)
            {
                await Task.Delay(500);
                return await GetStatusAsync();
            }
            else
            {
                return status;
            }
        }

        protected override void PerformConnectedActions()
        {
            base.PerformConnectedActions();

            // Per-application routing is applied only in split mode, after the base connected
            // actions.
            if (AllowSelectedAppsOnly)
            {
                AddSplitTunnelingApplications(Properties.SplitTunnelingApps);
            }
        }

        #endregion

        #region Disposal

        /// <summary>
        /// When no openvpn process is running, nothing is stopped or reported.
        /// </summary>
        public override void RequestDisconnect()
        {
            if (!HelperMethods.IsProcessRunning(OpenVpnProcessName))
            {
                return;
            }
            Disconnect();
            Listner.OnDisconnected(new DisconnectedEventArgs(Properties, true, IsIKSEnabled));
        }

        private void Disconnect()
        {
            // Unsubscribing first keeps the address-change handler from reporting a dropped
            // connection while the adapter is taken down on purpose.
            UnRegisterNetworkChange();
            // These are management commands. The process is then killed by name whether or not it
            // obeyed them.
            TelnetClient?.WriteLine("signal SIGHUP");
            TelnetClient?.WriteLine("signal SIGTERM");

            HelperMethods.KillProcess(OpenVpnProcessName);
            // The disconnected actions run about a second later on a continuation, so this method
            // returns before they finish.
            Task.Delay(1000).GetAwaiter().OnCompleted(() =>
            {
                PerformDisconnectedActions();
            });
        }

        public override void RequestCancel()
        {
            Disconnect();
            // Reports a cancel rather than a disconnect, with false as the third argument where
            // RequestDisconnect passes IsIKSEnabled.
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

        /// <summary>
        /// Runs on any address change on the machine and does nothing when no network is available.
        /// An Up, non-loopback adapter matching AdapterDescription means the tunnel is still
        /// present, and its address is refreshed. No such adapter means the connection dropped;
        /// this is reported with false as the second argument, where user-requested disconnects
        /// pass true.
        /// </summary>
        private void NetworkChange_NetworkAddressChanged(object sender, System.EventArgs e)
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                var networkCard = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback
                            && x.OperationalStatus == OperationalStatus.Up
                             && x.Description.StartsWith(AdapterDescription));
                if (networkCard != null && networkCard.Any())
                {
                    IsConnected = true;
                    UpdateConnectedIP(networkCard.FirstOrDefault());
                }
                else
                {
                    IsConnectionDropped = true;
                    Listner.OnDisconnected(new DisconnectedEventArgs(Properties, false, IsIKSEnabled));
                    PerformDisconnectedActions();
                }
            }
        }
        #endregion
    }

}
