// Stand-in for the server side of ASP.NET SignalR 2 and its OWIN self-host (Microsoft.AspNet.SignalR.Core,
// Microsoft.Owin.Hosting), which no registry here serves. It holds only what the service calls: WebApp.Start
// with MapSignalR, Hub, and GlobalHost's hub contexts. It speaks the protocol of the SignalR 2 .NET client
// over WebSockets: negotiate, connect, start and abort, hub method calls and their replies, and calls of
// the clients' handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Owin
{
    public interface IAppBuilder
    {
        bool SignalRMapped { get; set; }
    }

    public static class OwinExtensions
    {
        public static IAppBuilder MapSignalR(this IAppBuilder app)
        {
            app.SignalRMapped = true;
            return app;
        }
    }
}

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>
        /// Listens on the url's port of the loopback address and serves /signalr once the startup
        /// has mapped it.
        /// </summary>
        public static IDisposable Start(string url, Action<global::Owin.IAppBuilder> startup)
        {
            var host = new SignalRHost();
            startup(host);
            host.Listen(new Uri(url).Port);
            return host;
        }
    }
}

namespace Microsoft.AspNet.SignalR
{
    /// <summary>
    /// A hub: its public methods are what clients call; a new instance answers each call.
    /// </summary>
    public abstract class Hub
    {
    }

    public interface IClientProxy
    {
        Task Invoke(string method, params object[] args);
    }

    public interface IHubContext
    {
        HubClients Clients { get; }
    }

    public class HubClients
    {
        public IClientProxy All { get; internal set; }
    }

    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : Hub;
    }

    public static class GlobalHost
    {
        public static IConnectionManager ConnectionManager { get; } = new HubConnections();
    }

    internal class HubConnections : IConnectionManager
    {
        internal readonly List<Client> Clients = new List<Client>();

        public IHubContext GetHubContext<T>() where T : Hub => new HubContext(this, typeof(T).Name);

        private class HubContext : IHubContext, IClientProxy
        {
            private readonly HubConnections connections;
            private readonly string hubName;

            public HubContext(HubConnections connections, string hubName)
            {
                this.connections = connections;
                this.hubName = hubName;
                Clients = new HubClients { All = this };
            }

            public HubClients Clients { get; }

            public Task Invoke(string method, params object[] args)
            {
                Client[] clients;
                lock (connections.Clients)
                {
                    clients = connections.Clients.ToArray();
                }
                var call = new JObject { ["H"] = hubName, ["M"] = method, ["A"] = new JArray(args.Select(a => a == null ? JValue.CreateNull() : JToken.FromObject(a))) };
                return Task.WhenAll(clients.Select(c => c.Send(new JObject { ["C"] = c.NextMessageId(), ["M"] = new JArray(call) })));
            }
        }
    }

    internal class Client
    {
        private readonly SemaphoreSlim sending = new SemaphoreSlim(1);
        private int messageId;

        public Client(WebSocket socket) => Socket = socket;

        public WebSocket Socket { get; }

        public string NextMessageId() => "d-" + Interlocked.Increment(ref messageId);

        /// <summary>
        /// One message at a time: a WebSocket takes no overlapping sends.
        /// </summary>
        public async Task Send(JObject message)
        {
            var bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            await sending.WaitAsync();
            try
            {
                await Socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                sending.Release();
            }
        }
    }

    internal class SignalRHost : global::Owin.IAppBuilder, IDisposable
    {
        private const string WebSocketGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        private TcpListener listener;

        public bool SignalRMapped { get; set; }

        private static HubConnections Connections => (HubConnections)GlobalHost.ConnectionManager;

        public void Listen(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient tcp;
                    try
                    {
                        tcp = await listener.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    _ = Task.Run(() => Serve(tcp));
                }
            });
        }

        public void Dispose() => listener?.Stop();

        /// <summary>
        /// Answers HTTP requests on one connection until it closes or becomes a WebSocket.
        /// </summary>
        private async Task Serve(TcpClient tcp)
        {
            using (tcp)
            {
                var stream = tcp.GetStream();
                while (true)
                {
                    var request = ReadRequest(stream);
                    if (request == null)
                    {
                        return;
                    }
                    var path = request.Path.Split('?')[0].TrimEnd('/');
                    if (!SignalRMapped || !path.StartsWith("/signalr"))
                    {
                        Respond(stream, "404 Not Found", "");
                    }
                    else if (path.EndsWith("/negotiate"))
                    {
                        Respond(stream, "200 OK", JsonConvert.SerializeObject(new
                        {
                            Url = "/signalr",
                            ConnectionToken = Guid.NewGuid().ToString("N"),
                            ConnectionId = Guid.NewGuid().ToString(),
                            KeepAliveTimeout = (double?)null,
                            DisconnectTimeout = 30.0,
                            ConnectionTimeout = 110.0,
                            TryWebSockets = true,
                            ProtocolVersion = "2.1",
                            TransportConnectTimeout = 5.0,
                            LongPollDelay = 0.0
                        }));
                    }
                    else if (path.EndsWith("/connect") && request.Headers.TryGetValue("sec-websocket-key", out var key))
                    {
                        await RunWebSocket(stream, key);
                        return;
                    }
                    else if (path.EndsWith("/start"))
                    {
                        Respond(stream, "200 OK", "{\"Response\":\"started\"}");
                    }
                    else
                    {
                        Respond(stream, path.EndsWith("/abort") ? "200 OK" : "404 Not Found", "");
                    }
                }
            }
        }

        private async Task RunWebSocket(Stream stream, string key)
        {
            string accept;
            using (var sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + WebSocketGuid)));
            }
            var head = Encoding.ASCII.GetBytes($"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n");
            stream.Write(head, 0, head.Length);

            var client = new Client(WebSocketProtocol.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30)));
            await client.Send(new JObject { ["C"] = client.NextMessageId(), ["S"] = 1, ["M"] = new JArray() });
            lock (Connections.Clients)
            {
                Connections.Clients.Add(client);
            }
            try
            {
                string message;
                while ((message = await Receive(client.Socket)) != null)
                {
                    _ = Task.Run(() => Answer(client, JObject.Parse(message)));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                lock (Connections.Clients)
                {
                    Connections.Clients.Remove(client);
                }
            }
        }

        /// <summary>
        /// Calls the hub method the message names, with its arguments converted to the method's
        /// parameters, and replies with its result or its error under the call's id.
        /// </summary>
        private static async Task Answer(Client client, JObject call)
        {
            var reply = new JObject { ["I"] = call["I"] };
            try
            {
                var hubType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                    .First(t => t.IsSubclassOf(typeof(Hub)) && string.Equals(t.Name, (string)call["H"], StringComparison.OrdinalIgnoreCase));
                var args = (JArray)call["A"] ?? new JArray();
                var method = hubType.GetMethods().First(m => string.Equals(m.Name, (string)call["M"], StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Count);
                var result = method.Invoke(Activator.CreateInstance(hubType), method.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray());
                if (result is Task task)
                {
                    await task;
                }
                else if (result != null)
                {
                    reply["R"] = JToken.FromObject(result);
                }
            }
            catch (Exception ex)
            {
                reply["E"] = (ex.InnerException ?? ex).Message;
            }
            await client.Send(reply);
        }

        private static async Task<string> Receive(WebSocket socket)
        {
            var buffer = new byte[8192];
            using (var message = new MemoryStream())
            {
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        return null;
                    }
                    message.Write(buffer, 0, result.Count);
                }
                while (!result.EndOfMessage);
                return Encoding.UTF8.GetString(message.ToArray());
            }
        }

        private class Request
        {
            public string Path;
            public Dictionary<string, string> Headers = new Dictionary<string, string>();
        }

        /// <summary>
        /// Reads a request's line and headers; the requests here carry no body. Null once the
        /// connection closes.
        /// </summary>
        private static Request ReadRequest(Stream stream)
        {
            var lines = new List<string>();
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != -1)
            {
                if (b == '\n')
                {
                    if (line.Length == 0)
                    {
                        var parts = lines[0].Split(' ');
                        var request = new Request { Path = parts[1] };
                        foreach (var header in lines.Skip(1).Select(l => l.Split(new[] { ':' }, 2)))
                        {
                            request.Headers[header[0].Trim().ToLowerInvariant()] = header[1].Trim();
                        }
                        return request;
                    }
                    lines.Add(line.ToString());
                    line.Clear();
                }
                else if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return null;
        }

        private static void Respond(Stream stream, string status, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            var head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: {bytes.Length}\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
