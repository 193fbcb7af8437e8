// Stand-in for the AZS loyalty (CRM) server the plugin 013 calls at its ApiEndpoint: GET customer/?origin=IKO&id=<card,
// QR or guest code> answers the guest with the bonus wallets; POST order/?origin=IKO records the order, and each BONUS
// payment draws its sum from the guest's wallet (AccountRef). Guests and wallets live in memory, seeded from guests.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers.AzsLoyalty
{
    public class AzsLoyaltyServer : IStandInServer
    {
        private HttpListener _listener;
        private readonly object _lock = new object();
        private List<JObject> _guests;
        /// <summary>Orders by their Oid, with the bonus each drew per wallet (so a repeated post is not charged twice).</summary>
        private readonly Dictionary<string, (JObject Order, Dictionary<string, decimal> Drawn)> _orders = new Dictionary<string, (JObject, Dictionary<string, decimal>)>();

        public string Name => "azsloyalty";

        public IReadOnlyList<JObject> Orders { get { lock (_lock) return _orders.Values.Select(o => o.Order).ToList(); } }

        public decimal WalletValue(string walletId)
        {
            lock (_lock) return (decimal)Wallet(walletId)["Value"];
        }

        public void Start(int port)
        {
            // The guests: AzsLoyalty/guests.json beside Servers.dll or the program, else under stubs/Servers from the current directory.
            var file = new[]
            {
                Path.Combine(Path.GetDirectoryName(typeof(AzsLoyaltyServer).Assembly.Location), "AzsLoyalty", "guests.json"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AzsLoyalty", "guests.json"),
                Path.Combine("stubs", "Servers", "AzsLoyalty", "guests.json")
            }.First(File.Exists);
            _guests = JArray.Parse(File.ReadAllText(file)).Cast<JObject>().ToList();
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        private void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext context;
            try { context = _listener.EndGetContext(ar); _listener.BeginGetContext(OnRequest, null); }
            catch (Exception) { return; }
            int status;
            object answer;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                lock (_lock) (status, answer) = Handle(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.QueryString["origin"],
                    context.Request.QueryString["id"], body);
            }
            catch (JsonException e) { (status, answer) = (400, new { error = "bad JSON: " + e.Message }); }
            Console.WriteLine($"[azsloyalty] {context.Request.HttpMethod} {context.Request.Url.PathAndQuery} -> {status}");
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private (int, object) Handle(string method, string path, string origin, string id, string body)
        {
            if (origin != "IKO")
                return (400, new { error = "unknown origin" });
            if (method == "GET" && path.EndsWith("/customer/"))
            {
                var guest = FindGuest(id);
                return guest == null ? (404, (object)new { error = $"customer {id} not found" }) : (200, guest);
            }
            if (method == "POST" && path.EndsWith("/order/"))
                return PostOrder(JObject.Parse(body));
            return (404, new { error = "no such method" });
        }

        /// <summary>A guest by its code or by the identity of one of its accounts (card track, QR code).</summary>
        private JObject FindGuest(string id) => string.IsNullOrEmpty(id) ? null : _guests.FirstOrDefault(g =>
            (string)g["Code"] == id || (g["NetAccounts"] as JArray ?? new JArray()).Any(a => (string)a["Identity"] == id));

        private JObject Wallet(string walletId) =>
            _guests.SelectMany(g => g["Bonuses"] as JArray ?? new JArray()).Cast<JObject>().FirstOrDefault(w => (string)w["Oid"] == walletId);

        private (int, object) PostOrder(JObject order)
        {
            var oid = (string)order["Oid"];
            if (string.IsNullOrEmpty(oid))
                return (400, new { error = "order without Oid" });
            var customer = (string)order["Customer"];
            var guest = customer == null ? null : FindGuest(customer);
            if (customer != null && guest == null)
                return (404, new { error = $"customer {customer} not found" });

            // A repeated post of the same order replaces it: its earlier draws are given back first.
            var previous = _orders.TryGetValue(oid, out var old) ? old.Drawn : new Dictionary<string, decimal>();
            decimal Balance(string walletId) => (decimal)Wallet(walletId)["Value"] + (previous.TryGetValue(walletId, out var back) ? back : 0);
            var drawn = new Dictionary<string, decimal>();
            foreach (var payment in (order["Payments"] as JArray ?? new JArray()).Where(p => (string)p["PaymentType"] == "BONUS"))
            {
                var walletId = (string)payment["AccountRef"];
                var wallet = walletId == null ? null : Wallet(walletId);
                if (guest == null || wallet == null || !(guest["Bonuses"] as JArray).Contains(wallet))
                    return (400, new { error = $"wallet {walletId} is not the customer's" });
                if ((bool?)wallet["Lock"] == true)
                    return (400, new { error = $"wallet {walletId} is locked" });
                var sum = (decimal)payment["Amount"] + (drawn.TryGetValue(walletId, out var d) ? d : 0);
                if (sum > Balance(walletId))
                    return (400, new { error = $"not enough bonuses in wallet {walletId}: {Balance(walletId)} < {sum}" });
                drawn[walletId] = sum;
            }
            foreach (var back in previous)
                Wallet(back.Key)["Value"] = (decimal)Wallet(back.Key)["Value"] + back.Value;
            foreach (var draw in drawn)
                Wallet(draw.Key)["Value"] = (decimal)Wallet(draw.Key)["Value"] - draw.Value;
            _orders[oid] = (order, drawn);
            return (200, new { Oid = oid, Customer = customer, Drawn = drawn, Wallets = guest?["Bonuses"] });
        }

        public void Dispose()
        {
            _listener?.Close();
        }
    }
}
