// Stand-in for the DradeNo booking service (not the real one): a WebSocket JSON-RPC peer on 127.0.0.1 for plugin 004.
// It keeps the reserves, table statuses, orders and tables the plugin sends, answers the plugin's calls, and sends the
// plugin the JSON-RPC calls typed on its console ("<method> [params json]"; "state" prints what it keeps).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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

namespace Servers.DradeNo
{
    public class DradeNoServer : IStandInServer
    {
        private WebSocketServer _server;
        private readonly ConcurrentDictionary<string, TaskCompletionSource<JObject>> _pending =
            new ConcurrentDictionary<string, TaskCompletionSource<JObject>>();

        public string Name => "dradeno";

        /// <summary>Reserves the plugin sent with UpdateReserve, by reserve guid.</summary>
        public ConcurrentDictionary<string, JObject> Reserves { get; } = new ConcurrentDictionary<string, JObject>();
        /// <summary>The last status the plugin sent with TableStatusChange, by table guid.</summary>
        public ConcurrentDictionary<string, JObject> TableStatuses { get; } = new ConcurrentDictionary<string, JObject>();
        /// <summary>Orders the plugin sent with SetOrder, by order guid.</summary>
        public ConcurrentDictionary<string, JObject> Orders { get; } = new ConcurrentDictionary<string, JObject>();
        /// <summary>Tables the plugin sent with SetTables, by table guid.</summary>
        public ConcurrentDictionary<string, JObject> Tables { get; } = new ConcurrentDictionary<string, JObject>();

        public int Connections => _server?.WebSocketServices["/"]?.Sessions.Count ?? 0;

        public void Start(int port)
        {
            _server = new WebSocketServer(IPAddress.Loopback, port);
            _server.AddWebSocketService("/", () => new Session(this));
            _server.Start();
            if (Assembly.GetEntryAssembly() == typeof(DradeNoServer).Assembly)
                new Thread(ReadConsole) { IsBackground = true }.Start();
        }

        /// <summary>Sends a JSON-RPC call to the connected plugin; the task ends with the plugin's reply.</summary>
        public Task<JObject> Call(string method, JToken parameters = null)
        {
            var id = Guid.NewGuid().ToString();
            var request = new JObject { ["jsonrpc"] = "2.0", ["method"] = method, ["id"] = id };
            if (parameters != null)
                request["params"] = parameters;
            var reply = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pending[id] = reply;
            if (Connections == 0)
            {
                _pending.TryRemove(id, out _);
                reply.SetException(new InvalidOperationException("no plugin is connected"));
                return reply.Task;
            }
            Print("=> " + request.ToString(Formatting.None));
            _server.WebSocketServices["/"].Sessions.Broadcast(request.ToString(Formatting.None));
            return reply.Task;
        }

        public void Dispose()
        {
            _server?.Stop();
            _server = null;
        }

        /// <summary>A call from the plugin is kept and answered; a reply ends the call it answers.</summary>
        private string Handle(string text)
        {
            Print("<= " + text);
            JObject message;
            try
            {
                message = JsonConvert.DeserializeObject<JObject>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            }
            catch (JsonException e)
            {
                return Error(null, -32700, "Parse error: " + e.Message);
            }
            var id = message["id"];
            var method = (string)message["method"];
            if (method == null)
            {
                if (id != null && _pending.TryRemove((string)id, out var call))
                    call.SetResult(message);
                return null;
            }
            var parameters = message["params"];
            switch (method)
            {
                case "UpdateReserve":
                    var guid = (string)parameters?["guid"];
                    if (string.IsNullOrEmpty(guid))
                        return Error(id, -32602, "Invalid params: guid is missing");
                    Reserves[guid] = (JObject)parameters;
                    return Result(id, new JObject { ["guid"] = guid, ["status"] = parameters["status"] });
                case "TableStatusChange":
                    if (!(parameters is JArray statuses))
                        return Error(id, -32602, "Invalid params: a list of table statuses is expected");
                    foreach (var status in statuses.OfType<JObject>())
                        TableStatuses[(string)status["guid"]] = status;
                    return Result(id, new JObject { ["tables"] = statuses.Count });
                case "SetOrder":
                    var orderGuid = (string)parameters?["guid"];
                    if (string.IsNullOrEmpty(orderGuid))
                        return Error(id, -32602, "Invalid params: guid is missing");
                    Orders[orderGuid] = (JObject)parameters;
                    return Result(id, new JObject { ["guid"] = orderGuid, ["items"] = (parameters["items"] as JArray)?.Count ?? 0 });
                case "SetTables":
                    if (!(parameters is JArray tables))
                        return Error(id, -32602, "Invalid params: a list of tables is expected");
                    Tables.Clear();
                    foreach (var table in tables.OfType<JObject>())
                        Tables[(string)table["guid"]] = table;
                    return Result(id, new JObject { ["tables"] = Tables.Count });
                default:
                    return Error(id, -32601, "Method not found: " + method);
            }
        }

        private static string Result(JToken id, JToken result) =>
            new JObject { ["jsonrpc"] = "2.0", ["result"] = result, ["id"] = id }.ToString(Formatting.None);

        private static string Error(JToken id, int code, string text) =>
            new JObject { ["jsonrpc"] = "2.0", ["error"] = new JObject { ["code"] = code, ["message"] = text }, ["id"] = id }.ToString(Formatting.None);

        private static void Print(string line)
        {
            lock (Console.Out)
                Console.WriteLine("[dradeno] " + line);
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
                        Print($"reserve {reserve["guid"]} {reserve["date"]} {reserve["status"]} guests {reserve["guestCount"]} tables {string.Join(",", reserve["tablesGUIDs"] ?? new JArray())}");
                    foreach (var status in TableStatuses.Values)
                        Print($"table {status["guid"]} {status["status"]} order {status["orderNumber"]}");
                    foreach (var order in Orders.Values)
                        Print($"order {order["guid"]} #{order["number"]} reserve {order["reserveGUID"]} total {order["total"]} items {(order["items"] as JArray)?.Count}");
                    foreach (var table in Tables.Values)
                        Print($"hall table {table["guid"]} {table["name"]} hall {table["hallGuid"]}");
                    continue;
                }
                var space = line.IndexOf(' ');
                var method = space < 0 ? line : line.Substring(0, space);
                try
                {
                    var parameters = space < 0 ? null : JToken.Parse(line.Substring(space + 1));
                    // The reply is printed when it comes; the plugin does not answer a call it keeps for a retry.
                    Call(method, parameters).ContinueWith(t => Print("error: " + t.Exception.InnerException.Message), TaskContinuationOptions.OnlyOnFaulted);
                }
                catch (Exception e)
                {
                    Print("error: " + (e.InnerException ?? e).Message);
                }
            }
        }

        private class Session : WebSocketBehavior
        {
            private readonly DradeNoServer _owner;

            public Session(DradeNoServer owner) { _owner = owner; }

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
