// Stand-in for the realtime-database order store (not the real service) the biometric plugins share: the front (007)
// PUTs orders/<id>.json, the back office (006) GETs orders.json (an object of all orders by id, or null when empty).
// Kept in memory; started from Servers.exe it loads orders-seed.json (the same object).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Servers.Biometric;

namespace Servers.BiometricBack
{
    public class OrdersStoreServer : HttpStandIn
    {
        public override string Name => "orders";
        public Dictionary<string, JToken> Orders { get; } = new Dictionary<string, JToken>();

        public override void Start(int port)
        {
            if (Assembly.GetEntryAssembly()?.GetName().Name == "Servers")
                foreach (var order in JObject.Parse(File.ReadAllText(AcsServer.SeedFile("../BiometricBack/orders-seed.json"))).Properties())
                    Orders[order.Name] = order.Value;
            base.Start(port);
        }

        protected override (int, string, string) Answer(HttpListenerRequest request, string body)
        {
            var path = request.Url.AbsolutePath.Trim('/');
            lock (Orders)
            {
                if (path == "orders.json" && request.HttpMethod == "GET")
                    return (200, "application/json", Orders.Count == 0 ? "null" : new JObject(Orders.Select(o => new JProperty(o.Key, o.Value))).ToString(Formatting.None));
                if (path.StartsWith("orders/") && path.EndsWith(".json"))
                {
                    var id = path.Substring(7, path.Length - 12);
                    switch (request.HttpMethod)
                    {
                        case "GET":
                            return (200, "application/json", Orders.TryGetValue(id, out var order) ? order.ToString(Formatting.None) : "null");
                        case "PUT":
                            Orders[id] = JToken.Parse(body);
                            return (200, "application/json", body);
                        case "DELETE":
                            Orders.Remove(id);
                            return (200, "application/json", "null");
                    }
                }
            }
            return (404, "application/json", "{\"error\":\"not found\"}");
        }
    }
}
