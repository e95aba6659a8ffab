/*
 * Wraps the TCP stream to OpenVPN's management interface on localhost. ConnectTelnet opens the
 * stream and turns on log and state messages, GetStatusAsync polls for whatever text has arrived,
 * and WriteLine sends commands. Read and write exceptions are swallowed, so callers get null or
 * nothing instead.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using VPN.Common.Exceptions;

namespace VPN.OpenVpn
{
    internal class Telnet
    {
        private NetworkStream NetworkStream;
        const int BufferSize = 4096;

        private Telnet(NetworkStream netStream)
        {
            this.NetworkStream = netStream;
            this.NetworkStream.ReadTimeout = 1000;
        }

        /// <summary>
        /// Returns null when no data is waiting, when the read yields nothing or on any exception,
        /// so callers must poll. One call returns at most 4096 bytes, which may hold several
        /// management lines or part of one.
        /// </summary>
        internal async Task<string> GetStatusAsync()
        {
            try
            {
                if (NetworkStream.DataAvailable)
                {
                    byte[] Bytes = new byte[BufferSize];
                    int readCount = await NetworkStream.ReadAsync(Bytes, 0, BufferSize);
                    if (readCount > 0)
                    {
                        return Encoding.UTF8.GetString(Bytes, 0, readCount);
                    }
                }
            }
            catch { }

            return null;
        }

        internal void WriteLine(string line)
        {
            try
            {
                // The management interface reads commands line by line, so every command needs a
                // line end.
                line += Environment.NewLine;
                byte[] buffer = Encoding.Default.GetBytes(line);
                NetworkStream.Write(buffer, 0, buffer.Length);
            }
            catch { }
        }

        /// <summary>
        /// Allows six connection attempts in total, half a second apart, before throwing, because
        /// the process may not be listening yet. It never returns null.
        /// </summary>
        internal static Telnet ConnectTelnet(int telnetPort)
        {
            Telnet telnet = null;
            int tryCount = 1;
            while (telnet == null)
            {
                TcpClient _TcpClient = null;
                try
                {
                    // Connect to local host IP address and given port
                    IPEndPoint _IPEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), telnetPort);

                    // Create TcpClient
                    _TcpClient = new TcpClient();
                    _TcpClient.Connect(_IPEndPoint);
                    _TcpClient.ReceiveBufferSize = BufferSize;
                    telnet = new Telnet(_TcpClient.GetStream());
                }
                catch
                {
                    _TcpClient?.Close();
                    // Give a few chances before quit
                    if (tryCount > 5)
                    {
                        // Reached on the sixth failed attempt, when tryCount has grown from 1 to
                        // 6.
                        throw new OpenVpnException("Unable to open desired port");
                    }
                    tryCount++;
                    // Blocks the calling thread, which in this program is the one running Dial.
                    System.Threading.Thread.Sleep(500);
                }
            }

            if (telnet != null)
            {
                // Turns on real-time >LOG and >STATE notifications, which are the text
                // ListenTelnetClient scans for connected and error markers.
                telnet.WriteLine("log on");
                telnet.WriteLine("state on");
            }

            return telnet;
        }
    }
}
