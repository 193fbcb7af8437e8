using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Reflection;
using System.Threading.Tasks;
using AustinHarris.JsonRpc;
using LormeDor.Plugin.Back.SmartKiosk.Enums;
using LormeDor.Plugin.Front.SmartKiosk.Properties;
using LormeDor.Plugin.Front.SmartKiosk.Services;
using LormeDor.Plugin.Front.SmartKiosk.Transport.Services;
using LormeDor.SST.Data.DTO;
using Newtonsoft.Json;
using Resto.Front.Api;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace LormeDor.Front.Plugin.SmartKiosk.Socket
{
    /// <summary>
    /// The kiosks' WebSocket JSON-RPC server on the Host/Port settings (joined from 015 JsonRPC/Socket/RPCServer.cs).
    /// Each connection gets an id, which is the JSON-RPC context of its calls; Authorize binds a connection to one
    /// kiosk (config id).
    /// </summary>
    public class RPCServer : IDisposable
    {
        /// <summary>Connected kiosks: connection id → (the handshake, the authorized kiosk id or null).</summary>
        public static IDictionary<Guid, Tuple<HttpListenerWebSocketContext, Guid?>> Clients =
            new ConcurrentDictionary<Guid, Tuple<HttpListenerWebSocketContext, Guid?>>();

        /// <summary>Registration codes handed out and when they expire.</summary>
        public static Dictionary<string, DateTime> TempCodes = new Dictionary<string, DateTime>();

        /// <summary>Orders created for a kiosk session: session → order id.</summary>
        public static Dictionary<Guid, Guid> CreatedOrders = new Dictionary<Guid, Guid>();

        private static readonly ConcurrentDictionary<Guid, KioskConnection> Connections = new ConcurrentDictionary<Guid, KioskConnection>();

        private readonly WebSocketServer _server;
        private readonly List<JsonRpcService> _services;

        public RPCServer()
        {
            // The services publish their methods to the JSON-RPC processor when created.
            _services = new List<JsonRpcService>
            {
                new AuthService(),
                new CommonService(),
                new DirectoryService(),
                new GuestService(),
                new OrderService(),
                new SettingsService()
            };
            _server = new WebSocketServer(IPAddress.Parse(Settings.Default.Host), Settings.Default.Port);
            _server.Log.Output = (data, file) => PluginContext.Log.Warn("WebSocket: " + data.Message);
            _server.AddWebSocketService<KioskConnection>("/", () => new KioskConnection());
            _server.Start();
            PluginContext.Log.Info($"RPC server listens on ws://{Settings.Default.Host}:{Settings.Default.Port}/");
        }

        /// <summary>The kiosk the connection is authorized for, or null.</summary>
        public static Guid? CheckAuthorization(Guid connectionId) =>
            Clients.TryGetValue(connectionId, out var client) ? client.Item2 : null;

        public static bool TryGetAuthorizationById(Guid connectionId, out Guid? sstId)
        {
            sstId = CheckAuthorization(connectionId);
            return sstId.HasValue;
        }

        /// <summary>
        /// Authorizes the connection for the registered kiosk with this id and MAC; null when there is none.
        /// </summary>
        public static SSTConfig TryAuthorizeConnection(Guid connectionId, Guid sstId, string mac, WorkingState[] states)
        {
            var config = ConfigStorage.GetConfigById(sstId);
            if (config == null || config.MAC != mac || !Clients.TryGetValue(connectionId, out var client))
                return null;
            Clients[connectionId] = Tuple.Create(client.Item1, (Guid?)sstId);
            PluginContext.Log.Info($"Connection {connectionId} authorized as {config.Name} ({string.Join(",", states ?? new WorkingState[0])})");
            return config;
        }

        /// <summary>Sends a notification to every authorized kiosk.</summary>
        public static Task Notify(string method, object @params = null)
        {
            var ids = Clients.Where(c => c.Value.Item2 != null).Select(c => c.Key).ToList();
            return Task.WhenAll(ids.Select(id => NotifyClient(id, method, @params)));
        }

        /// <summary>Sends a notification to one connection.</summary>
        public static Task NotifyClient(Guid connectionId, string method, object @params)
        {
            if (!Connections.TryGetValue(connectionId, out var connection))
                return Task.CompletedTask;
            var text = JsonConvert.SerializeObject(new { jsonrpc = "2.0", method, @params });
            return Task.Run(() => connection.SendText(text));
        }

        public void Dispose()
        {
            _server.Stop();
            Clients.Clear();
            Connections.Clear();
            PluginContext.Log.Info("RPC server stopped");
        }

        /// <summary>One kiosk's connection: every text message is a JSON-RPC request run with the connection id.</summary>
        private class KioskConnection : WebSocketBehavior
        {
            private readonly Guid _id = Guid.NewGuid();

            internal void SendText(string text) => Send(text);

            protected override void OnOpen()
            {
                var headers = new NameValueCollection(Context.Headers);
                Clients[_id] = Tuple.Create(HandshakeOf(Context.RequestUri, headers), (Guid?)null);
                Connections[_id] = this;
                PluginContext.Log.Info($"Kiosk {headers.Get("Hostname")} connected as {_id}");
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                var reply = JsonRpcProcessor.Process(e.Data, _id).Result;
                if (!string.IsNullOrEmpty(reply))
                    Send(reply);
            }

            protected override void OnClose(CloseEventArgs e)
            {
                Clients.Remove(_id);
                Connections.TryRemove(_id, out _);
                PluginContext.Log.Info($"Connection {_id} closed");
            }

            /// <summary>
            /// The handshake as the callers read it (HttpListenerWebSocketContext: URI and headers). Mono's
            /// HttpListener does not accept WebSockets, so the server is websocket-sharp and the framework's
            /// context is made from its handshake.
            /// </summary>
            private static HttpListenerWebSocketContext HandshakeOf(Uri uri, NameValueCollection headers) =>
                (HttpListenerWebSocketContext)Activator.CreateInstance(typeof(HttpListenerWebSocketContext),
                    BindingFlags.Instance | BindingFlags.NonPublic, null,
                    new object[] { uri, headers, new CookieCollection(), null, false, true, false, headers.Get("Origin"),
                        new string[0], headers.Get("Sec-WebSocket-Version"), headers.Get("Sec-WebSocket-Key"), null }, null);
        }
    }
}
