// Stand-in for the loyalty service the plugin 018 (Tseh85Plugin) calls at its ApiEndpoint (not the real service):
// POST AuthenticateIIKO gives a token in the "Token" header for the cash desk's ClientID/ClientSecret; every other call
// needs it (else 401). cashdesk/shops/set registers the shop; cashdesk/client/info answers a client by client id or QR
// card (GUID[.order flag]; unknown: 400) with points, app cart or app order; cashdesk/client/card/new and card/change
// register and replace cards; cashdesk/products/add keeps the shop's nomenclature; cashdesk/purchase/check, add and
// cancel check a purchase (points, promo products), spend and accrue points, and give them back. Clients, cards, carts,
// app orders and promo rules live in memory, seeded from brilenor-seed.json. POST admin/delay (body: milliseconds, 0:
// off) stalls the service as a broken network does: each request waits that long and is answered 504, not handled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers.Brilenor
{
    public class BrilenorLoyaltyServer : IStandInServer
    {
        private HttpListener _listener;
        private readonly object _lock = new object();
        private JObject _seed;
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly Dictionary<string, string> _shops = new Dictionary<string, string>();
        /// <summary>The purchases per client, the last one first: (purchase, points spent, points accrued, cancelled).</summary>
        private readonly List<JObject> _purchases = new List<JObject>();

        public string Name => "brilenor";

        /// <summary>While not 0, each request waits this long and is not handled (504).</summary>
        public int DelayMilliseconds { get; set; }

        public IReadOnlyDictionary<string, string> Shops { get { lock (_lock) return new Dictionary<string, string>(_shops); } }
        public IReadOnlyList<JObject> Purchases { get { lock (_lock) return _purchases.ToList(); } }
        public JArray Nomenclature(string shop) { lock (_lock) return (JArray)_seed["Nomenclature"]?[shop]?.DeepClone(); }
        public JObject Client(string idOrCard) { lock (_lock) return (JObject)FindClient(idOrCard)?.DeepClone(); }

        public void Start(int port)
        {
            var file = new[]
            {
                Path.Combine(Path.GetDirectoryName(typeof(BrilenorLoyaltyServer).Assembly.Location), "Brilenor", "brilenor-seed.json"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Brilenor", "brilenor-seed.json"),
                Path.Combine("stubs", "Servers", "Brilenor", "brilenor-seed.json")
            }.First(File.Exists);
            _seed = JObject.Parse(File.ReadAllText(file));
            _seed["Nomenclature"] = new JObject();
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
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            var method = request.Url.AbsolutePath.Split(new[] { "/api/" }, StringSplitOptions.None).Last().Trim('/');
            int status;
            object answer;
            string token = null;
            if (DelayMilliseconds > 0 && method != "admin/delay")
            {
                Thread.Sleep(DelayMilliseconds);
                (status, answer) = (504, Error(1, "Сервис недоступен"));
            }
            else try
            {
                var parameters = body.Length > 0 && body.TrimStart().StartsWith("{") ? JObject.Parse(body) : new JObject();
                foreach (var key in request.QueryString.AllKeys.Where(k => k != null && parameters[k] == null))
                    parameters[key] = request.QueryString[key];
                lock (_lock) (status, answer, token) = Handle(request.HttpMethod, method, request.Headers["Token"], parameters, body);
            }
            catch (JsonException e) { (status, answer) = (400, new { Result = 1, ErrorMessage = "bad JSON: " + e.Message }); }
            Console.WriteLine($"[brilenor] {request.HttpMethod} {request.Url.PathAndQuery} -> {status}");
            try
            {
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.StatusCode = status;
                if (token != null)
                    context.Response.Headers["Token"] = token;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { }  // the caller gave up waiting (timeout)
        }

        private static object Error(int result, string message) => new { Result = result, ErrorMessage = message };

        private (int, object, string) Handle(string http, string method, string token, JObject p, string body)
        {
            if (method == "admin/delay")
            {
                DelayMilliseconds = int.Parse(body.Trim());
                return (200, new { DelayMilliseconds }, null);
            }
            if (http == "POST" && method == "AuthenticateIIKO")
            {
                if ((string)p["ClientID"] != (string)_seed["ClientID"] || (string)p["ClientSecret"] != (string)_seed["ClientSecret"])
                    return (401, Error(1, "Неверный ClientID или ClientSecret"), null);
                var issued = Guid.NewGuid().ToString("N");
                _tokens.Add(issued);
                return (200, new { Result = 0 }, issued);
            }
            if (token == null || !_tokens.Contains(token))
                return (401, Error(1, "Требуется авторизация"), null);
            if (http == "POST" && method == "cashdesk/shops/set")
            {
                if (!Guid.TryParse((string)p["GUID"], out _))
                    return (200, Error(3, "Неверный GUID магазина"), null);
                _shops[((string)p["GUID"]).ToUpperInvariant()] = (string)p["Name"];
                return (200, new { Result = 0 }, null);
            }
            if (!_shops.ContainsKey(((string)p["ShopGUID"] ?? "").ToUpperInvariant()))
                return (200, Error(3, "Магазин не зарегистрирован"), null);
            switch (http + " " + method)
            {
                case "GET cashdesk/client/info": return Info((string)p["ClientGUID"]);
                case "POST cashdesk/client/card/new": return (200, NewCard((string)p["Phone"], (string)p["CardGUID"]), null);
                case "POST cashdesk/client/card/change": return (200, ChangeCard((string)p["OldCardNumber"], (string)p["NewCardGUID"]), null);
                case "POST cashdesk/products/add":
                    ((JObject)_seed["Nomenclature"])[((string)p["ShopGUID"]).ToUpperInvariant()] = p["Products"] ?? new JArray();
                    return (200, new { Result = 0 }, null);
                case "POST cashdesk/purchase/check": return (200, Check(p, out _), null);
                case "POST cashdesk/purchase/add": return (200, Add(p), null);
                case "POST cashdesk/purchase/cancel": return (200, Cancel((string)p["ClientGUID"]), null);
            }
            return (404, Error(1, "Нет такого метода"), null);
        }

        private IEnumerable<JObject> Clients => ((JArray)_seed["Clients"]).Cast<JObject>();

        /// <summary>A client by its id or one of its QR cards (the ".flag" of a QR code is not part of the card).</summary>
        private JObject FindClient(string code)
        {
            var key = (code ?? "").Split('.')[0].ToUpperInvariant();
            return key.Length == 0 ? null : Clients.FirstOrDefault(c => ((string)c["ClientGUID"]).ToUpperInvariant() == key
                || ((JArray)c["Cards"]).Any(card => ((string)card).ToUpperInvariant() == key));
        }

        private (int, object, string) Info(string code)
        {
            var client = FindClient(code);
            var flag = (code ?? "").Contains('.') && int.TryParse(code.Substring(code.IndexOf('.') + 1), out var f) ? f : (int?)null;
            var order = flag == null ? null : ((JArray)client?["AppOrders"])?.Cast<JObject>().FirstOrDefault(o => (int)o["OrderFlag"] == flag);
            if (client == null || (flag != null && order == null))
                return (400, Error(4, "Клиент не найден"), null);
            var info = new JObject
            {
                ["ClientGUID"] = client["ClientGUID"], ["Name"] = client["Name"], ["Phone"] = client["Phone"], ["EMail"] = client["EMail"],
                ["DateOfBirth"] = client["DateOfBirth"], ["Points"] = client["Points"],
                ["TypeProductList"] = order?["TypeProductList"] ?? 1, ["Products"] = order?["Products"] ?? client["Cart"] ?? new JArray(),
                ["PaidCart"] = order?["PaidCart"], ["PaidPoints"] = order?["PaidPoints"], ["OrderFlag"] = flag
            };
            return (200, info, null);
        }

        private object NewCard(string phone, string card)
        {
            if (string.IsNullOrEmpty(phone) || !long.TryParse(phone, out var number))
                return Error(2, "Неверный номер телефона");
            if (string.IsNullOrEmpty(card) || FindClient(card) != null)
                return Error(2, "Карта уже зарегистрирована");
            if (Clients.Any(c => (long)c["Phone"] == number))
                return Error(2, $"Клиент {phone} уже зарегистрирован");
            ((JArray)_seed["Clients"]).Add(new JObject
            {
                ["ClientGUID"] = Guid.NewGuid().ToString().ToUpperInvariant(), ["Name"] = "", ["Phone"] = number, ["Points"] = 0,
                ["Cards"] = new JArray(card.Split('.')[0].ToUpperInvariant()), ["CardNumbers"] = new JArray(), ["AppOrders"] = new JArray()
            });
            return new { Result = 0 };
        }

        private object ChangeCard(string oldCard, string newCard)
        {
            var client = Clients.FirstOrDefault(c => ((JArray)c["CardNumbers"]).Any(n => (string)n == oldCard)) ?? FindClient(oldCard);
            if (client == null)
                return Error(7, "Старая карта не найдена");
            if (string.IsNullOrEmpty(newCard) || FindClient(newCard) != null)
                return Error(2, "Новая карта уже зарегистрирована");
            ((JArray)client["CardNumbers"]).Where(n => (string)n == oldCard).ToList().ForEach(n => n.Remove());
            ((JArray)client["Cards"]).Where(c => (string)c == (oldCard ?? "").ToUpperInvariant()).ToList().ForEach(c => c.Remove());
            ((JArray)client["Cards"]).Add(newCard.Split('.')[0].ToUpperInvariant());
            return new { Result = 0 };
        }

        /// <summary>The purchase's client, points and promo products against the rules; the client when they hold.</summary>
        private object Check(JObject p, out JObject client)
        {
            client = FindClient((string)p["ClientGUID"]);
            if (client == null)
                return Error(4, "Клиент не найден");
            var points = (int?)p["Points"] ?? 0;
            var price = (decimal?)p["Price"] ?? 0;
            if (points < 0 || points > (int)client["Points"])
                return Error(8, $"Недостаточно баллов: на счету {client["Points"]}, списывается {points}");
            if (points > price)
                return Error(9, $"Списание {points} баллов больше суммы заказа {price}");
            var products = ((JArray)p["Products"] ?? new JArray()).Cast<JObject>().ToList();
            var errors = new JArray();
            foreach (var promo in ((JArray)_seed["Promo"]).Cast<JObject>())
            {
                var others = products.Where(x => (string)x["Code"] != (string)promo["Code"]).Sum(x => (decimal)x["Price"] * ((decimal?)x["Quantity"] ?? 1));
                if (products.Any(x => (string)x["Code"] == (string)promo["Code"]) && others < (decimal)promo["MinOrderSum"])
                    errors.Add(new JObject { ["Code"] = promo["Code"], ["Message"] = $"Акция действует при заказе от {promo["MinOrderSum"]}" });
            }
            if (errors.Count > 0)
                return new { Result = 5, ErrorMessage = "В заказе есть продукты, не подходящие условиям акции", ErrorProducts = errors };
            return new { Result = 0, ErrorMessage = "", ErrorProducts = errors };
        }

        /// <summary>Spends the points and accrues AccrualPercent of the rest paid; an app order (OrderFlag) is done then.</summary>
        private object Add(JObject p)
        {
            var result = Check(p, out var client);
            if ((int)JObject.FromObject(result)["Result"] != 0)
                return result;
            var points = (int?)p["Points"] ?? 0;
            var accrued = (int)Math.Floor(((decimal)p["Price"] - points) * (decimal)_seed["AccrualPercent"] / 100);
            client["Points"] = (int)client["Points"] - points + accrued;
            ((JArray)client["AppOrders"]).Where(o => (int?)p["OrderFlag"] != null && (int)o["OrderFlag"] == (int)p["OrderFlag"]).ToList().ForEach(o => o.Remove());
            _purchases.Insert(0, new JObject { ["ClientGUID"] = client["ClientGUID"], ["Purchase"] = p, ["Spent"] = points, ["Accrued"] = accrued, ["Cancelled"] = false });
            return new { Result = 0, Points = client["Points"], Accrued = accrued };
        }

        /// <summary>Cancels the client's last purchase: the points spent come back, the points accrued go.</summary>
        private object Cancel(string code)
        {
            var client = FindClient(code);
            var purchase = client == null ? null : _purchases.FirstOrDefault(x => (string)x["ClientGUID"] == (string)client["ClientGUID"] && !(bool)x["Cancelled"]);
            if (purchase == null)
                return Error(6, "Нет покупки для отмены");
            client["Points"] = (int)client["Points"] + (int)purchase["Spent"] - (int)purchase["Accrued"];
            purchase["Cancelled"] = true;
            return new { Result = 0, Points = client["Points"] };
        }

        public void Dispose()
        {
            _listener?.Close();
        }
    }
}
