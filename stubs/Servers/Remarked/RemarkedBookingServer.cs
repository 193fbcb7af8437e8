// Stand-in for the Remarked booking service (not the real one): a WebSocket JSON-RPC peer on 127.0.0.1 for plugin 019.
// It keeps the reserves, orders, staff and tables the plugin sends (UpdateReserve, SetOrder, GetStaff, SetTables, Ping),
// answers them, and sends the plugin the JSON-RPC calls typed on its console ("<method> [params json]"; "state" prints
// what it keeps); Call() does the same for a test.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Servers.Remarked
{
    public class RemarkedBookingServer : IStandInServer
    {
        private WebSocketServer _server;
        private readonly ConcurrentDictionary<string, TaskCompletionSource<JObject>> _pending = new ConcurrentDictionary<string, TaskCompletionSource<JObject>>();

        public string Name => "remarked-booking";
        public ConcurrentDictionary<string, JObject> Reserves { get; } = new ConcurrentDictionary<string, JObject>();
        public ConcurrentDictionary<string, JObject> Orders { get; } = new ConcurrentDictionary<string, JObject>();
        public ConcurrentDictionary<string, JObject> Staff { get; } = new ConcurrentDictionary<string, JObject>();
        public ConcurrentDictionary<string, JObject> Tables { get; } = new ConcurrentDictionary<string, JObject>();
        /// <summary>Every call the plugin made, in order ("method params").</summary>
        public ConcurrentQueue<string> Received { get; } = new ConcurrentQueue<string>();
        public int Connections => _server?.WebSocketServices["/"]?.Sessions.Count ?? 0;

        public void Start(int port)
        {
            _server = new WebSocketServer(IPAddress.Loopback, port);
            _server.AddWebSocketService("/", () => new Session(this));
            _server.Start();
            if (Assembly.GetEntryAssembly() == typeof(RemarkedBookingServer).Assembly)
                new Thread(ReadConsole) { IsBackground = true }.Start();
        }

        /// <summary>Sends a JSON-RPC call to the connected plugin; the task ends with the plugin's reply.</summary>
        public Task<JObject> Call(string method, JToken parameters = null)
        {
            var id = Guid.NewGuid().ToString();
            var request = new JObject { ["jsonrpc"] = "2.0", ["method"] = method, ["params"] = parameters ?? new JObject(), ["id"] = id };
            var reply = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (Connections == 0)
            {
                reply.SetException(new InvalidOperationException("no plugin is connected"));
                return reply.Task;
            }
            _pending[id] = reply;
            Print("=> " + request.ToString(Formatting.None));
            _server.WebSocketServices["/"].Sessions.Broadcast(request.ToString(Formatting.None));
            return reply.Task;
        }

        public void Dispose()
        {
            _server?.Stop();
            _server = null;
        }

        private string Handle(string text)
        {
            Print("<= " + text);
            JObject message;
            try { message = JObject.Parse(text); }
            catch (JsonException e) { return Error(null, -32700, "Parse error: " + e.Message); }
            var id = message["id"];
            var method = (string)message["method"];
            if (method == null)
            {
                if (id != null && _pending.TryRemove((string)id, out var call))
                    call.SetResult(message);
                return null;
            }
            var parameters = message["params"];
            Received.Enqueue(method + " " + parameters?.ToString(Formatting.None));
            switch (method)
            {
                case "Ping":
                    return Result(id, new JObject { ["pong"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzzz") });
                case "UpdateReserve":
                case "SetOrder":
                    var guid = (string)parameters?["guid"];
                    if (string.IsNullOrEmpty(guid))
                        return Error(id, -32602, "Invalid params: guid is missing");
                    (method == "SetOrder" ? Orders : Reserves)[guid] = (JObject)parameters;
                    return Result(id, new JObject { ["guid"] = guid, ["status"] = parameters["status"] });
                case "GetStaff":
                case "SetTables":
                    if (!(parameters is JArray list))
                        return Error(id, -32602, "Invalid params: a list is expected");
                    var store = method == "GetStaff" ? Staff : Tables;
                    store.Clear();
                    foreach (var entry in list.OfType<JObject>())
                        store[(string)entry["guid"]] = entry;
                    return Result(id, new JObject { ["count"] = store.Count });
                default:
                    return Error(id, -32601, "Unknown call: " + method);
            }
        }

        private static string Result(JToken id, JToken result) =>
            new JObject { ["jsonrpc"] = "2.0", ["result"] = result, ["id"] = id }.ToString(Formatting.None);

        private static string Error(JToken id, int code, string text) =>
            new JObject { ["jsonrpc"] = "2.0", ["error"] = new JObject { ["code"] = code, ["message"] = text }, ["id"] = id }.ToString(Formatting.None);

        private static void Print(string line)
        {
            lock (Console.Out)
                Console.WriteLine("[remarked-booking] " + line);
        }

        private void ReadConsole()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                if (line == "state")
                {
                    foreach (var reserve in Reserves.Values)
                        Print($"reserve {reserve["guid"]} {reserve["date"]} {reserve["type"]} {reserve["status"]} guests {reserve["guestCount"]} tables {string.Join(",", reserve["tablesGUIDs"] ?? new JArray())}");
                    foreach (var order in Orders.Values)
                        Print($"order {order["guid"]} #{order["number"]} {order["status"]} reserve {order["reserveGUID"]} total {order["total"]}");
                    foreach (var user in Staff.Values)
                        Print($"staff {user["guid"]} {user["name"]} {user["surname"]} shift {user["shift_status"]}");
                    foreach (var table in Tables.Values)
                        Print($"table {table["guid"]} {table["name"]} hall {table["hallGuid"]}");
                    continue;
                }
                var space = line.IndexOf(' ');
                var method = space < 0 ? line : line.Substring(0, space);
                try
                {
                    var reply = Call(method, space < 0 ? null : JToken.Parse(line.Substring(space + 1)));
                    if (!reply.Wait(TimeSpan.FromSeconds(30)))
                        Print("no reply in 30 s");
                }
                catch (Exception e)
                {
                    Print("error: " + (e.InnerException ?? e).Message);
                }
            }
        }

        private class Session : WebSocketBehavior
        {
            private readonly RemarkedBookingServer _owner;
            public Session(RemarkedBookingServer owner) { _owner = owner; }
            protected override void OnOpen() => Print("plugin connected");
            protected override void OnClose(CloseEventArgs e) => Print("plugin disconnected");

            protected override void OnMessage(MessageEventArgs e)
            {
                var reply = _owner.Handle(Encoding.UTF8.GetString(e.RawData));
                if (reply != null)
                {
                    Print("=> " + reply);
                    Send(reply);
                }
            }
        }
    }
}
