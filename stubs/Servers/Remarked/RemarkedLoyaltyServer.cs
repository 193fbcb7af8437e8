// Stand-in for the Remarked Loyalty REST service (not the real one) for plugin 019: POSTs on 127.0.0.1 with the bearer
// token of the plugin's settings. It keeps guests (bonus balances, cards), certificates, promocodes and transactions in
// memory: guest get/add, order/update (discounts and gifts computed from the posted order), order/bill and
// transaction makeorupdate/confirm/rollback/check, certificate/get, the uploaded dictionaries and stop list
// (loyaltydata/...), and answers POST /pages/<name> with an HTML page built from the posted order. Errors: {code, message}.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Servers.Remarked
{
    public class RemarkedLoyaltyServer : IStandInServer
    {
        public class Guest
        {
            public int Id; public string Name, Surname, Phone, Email; public List<string> Cards = new List<string>(); public int Balance;
        }

        public class Certificate
        {
            public int Id; public string Code, Title, Type = "money"; public int Nominal; public bool ForSale; public bool Used; public List<Guid> Dishes = new List<Guid>();
        }

        public class LoyaltyTransaction
        {
            public int Id; public Guid OrderId; public int GuestId; public int Withdraw; public int Accrual; public decimal Sum;
            public string Status = "open"; public JArray Payments; public JObject Order;
        }

        private HttpListener _listener;
        private int _nextId = 1000;

        public string Name => "remarked-loyalty";
        public string Token { get; set; } = "loyalty-token";
        /// <summary>Rules: a checked-in guest gets this percent off every item; bonuses accrue as a percent of the paid sum;
        /// at most this percent of the order may be paid with bonuses; an order of GiftThreshold or more gets GiftProductName free.</summary>
        public decimal GuestDiscountPercent { get; set; } = 5;
        public decimal AccrualPercent { get; set; } = 10;
        public decimal MaxWithdrawPercent { get; set; } = 50;
        public decimal GiftThreshold { get; set; } = 1000;
        public string GiftProductName { get; set; } = "Coffee";
        public Dictionary<string, decimal> Promocodes { get; } = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase) { ["PROMO10"] = 10 };
        public List<Guest> Guests { get; } = new List<Guest>
        {
            new Guest { Id = 1, Name = "Anna", Surname = "Petrova", Phone = "79001234567", Email = "anna@example.org", Cards = { "RM1001" }, Balance = 500 },
            new Guest { Id = 2, Name = "Ivan", Surname = "Sokolov", Phone = "79005550022", Cards = { "RM1002" }, Balance = 120 }
        };
        public List<Certificate> Certificates { get; } = new List<Certificate>
        {
            new Certificate { Id = 1, Code = "CERT500", Title = "500 rub", Nominal = 500 },
            new Certificate { Id = 2, Code = "SELL1000", Title = "1000 rub gift card", Nominal = 1000, ForSale = true }
        };
        public ConcurrentDictionary<int, LoyaltyTransaction> Transactions { get; } = new ConcurrentDictionary<int, LoyaltyTransaction>();
        /// <summary>The uploaded dictionaries by name (category, discounts, nomenclature, paymenttypes) and the stop list (product guid: allowed for sale).</summary>
        public ConcurrentDictionary<string, JArray> Dictionaries { get; } = new ConcurrentDictionary<string, JArray>();
        public ConcurrentDictionary<string, bool> AllowedForSale { get; } = new ConcurrentDictionary<string, bool>();
        /// <summary>Every request, "path body".</summary>
        public ConcurrentQueue<string> Received { get; } = new ConcurrentQueue<string>();

        public void Start(int port)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener?.IsListening == true)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                int status; string body, type = "application/json";
                try
                {
                    var path = context.Request.Url.AbsolutePath.Trim('/');
                    var text = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    Received.Enqueue(path + " " + text);
                    Console.WriteLine($"[remarked-loyalty] {context.Request.HttpMethod} /{path} {text}");
                    if (context.Request.Headers["Authorization"] != "Bearer " + Token)
                        throw new LoyaltyError(401, "invalid token");
                    if (context.Request.HttpMethod != "POST")
                        throw new LoyaltyError(405, "only POST is served");
                    var request = text.Length == 0 ? new JObject() : JToken.Parse(text);
                    lock (this)
                        (body, type) = path.StartsWith("pages/") ? (Page(path.Substring(6), (JObject)request), "text/html") : (Answer(path, request).ToString(), type);
                    status = 200;
                }
                catch (LoyaltyError e) { status = e.Code; body = new JObject { ["code"] = e.Code, ["message"] = e.Message }.ToString(); }
                catch (Exception e) { status = 400; body = new JObject { ["code"] = 400, ["message"] = "bad request: " + e.Message }.ToString(); }
                Console.WriteLine($"[remarked-loyalty] => {status} {body}");
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = type + "; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private JToken Answer(string path, JToken request)
        {
            switch (path)
            {
                case "loyaltydata/category/update":
                case "loyaltydata/discounts/update":
                case "loyaltydata/nomenclature/update":
                case "loyaltydata/paymenttypes/update":
                    Dictionaries[path.Split('/')[1]] = (JArray)request;
                    return new JObject { ["status_code"] = 200 };
                case "loyaltydata/remaining-amounts/change":
                    foreach (var product in (JArray)request)
                        AllowedForSale[(string)product["guid"]] = (bool)product["allowedForSale"];
                    return new JObject { ["status_code"] = 200 };
                case "loyalty/guest/get":
                    return GuestJson(FindGuest((string)request["card"], (string)request["phone"]) ?? throw new LoyaltyError(404, "guest not found"), "Old");
                case "loyalty/guest/add":
                    return AddGuest((JObject)request);
                case "loyalty/order/update":
                    return OrderUpdate((JObject)request);
                case "loyalty/order/bill":
                case "loyalty/transaction/makeorupdate":
                    return MakeOrUpdate((JObject)request, path.EndsWith("bill"));
                case "loyalty/transaction/confirm":
                    return Confirm((JObject)request);
                case "loyalty/transaction/rollback":
                    return Rollback((JObject)request);
                case "loyalty/transaction/check":
                    var checkedTransaction = TransactionOf(request["transaction_id"]);
                    return new JObject { ["status"] = checkedTransaction.Status == "open" ? "ok" : "error" };
                case "loyalty/certificate/get":
                    var forSale = (bool?)request["for_sale"] ?? false;
                    var certificate = Certificates.FirstOrDefault(c => c.Code == (string)request["search_data"] && c.ForSale == forSale && !c.Used)
                        ?? throw new LoyaltyError(404, "Certificate not found");
                    return new JObject
                    {
                        ["id"] = certificate.Id, ["title"] = certificate.Title, ["type"] = certificate.Type, ["nominal"] = certificate.Nominal,
                        ["dishes"] = new JArray(certificate.Dishes.Select(d => new JObject { ["guid"] = d, ["count"] = 1 })),
                        ["dish_multiselect"] = false, ["for_sale"] = certificate.ForSale
                    };
                default:
                    throw new LoyaltyError(404, "unknown method " + path);
            }
        }

        private Guest FindGuest(string card, string phone)
        {
            string Digits(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());
            string Last10(string s) => Digits(s).Length >= 10 ? Digits(s).Substring(Digits(s).Length - 10) : Digits(s);
            if (!string.IsNullOrEmpty(card))
                return Guests.FirstOrDefault(g => g.Cards.Contains(card.Trim()));
            return string.IsNullOrEmpty(Digits(phone)) ? null : Guests.FirstOrDefault(g => Last10(g.Phone) == Last10(phone));
        }

        private JObject GuestJson(Guest guest, string status) => new JObject
        {
            ["id"] = guest.Id, ["phone"] = "+" + guest.Phone, ["email"] = guest.Email, ["surname"] = guest.Surname, ["name"] = guest.Name,
            ["cards"] = new JArray(guest.Cards),
            ["accounts"] = new JArray(new JObject { ["account_id"] = "bonus-" + guest.Id, ["account_name"] = "Bonuses", ["bonuses_balance"] = guest.Balance }),
            ["total_balance"] = guest.Balance, ["status"] = status
        };

        private JObject AddGuest(JObject request)
        {
            var phone = new string(((string)request["phone"] ?? "").Where(char.IsDigit).ToArray());
            if (phone.Length != 11)
                throw new LoyaltyError(400, "phone must have 11 digits");
            if (string.IsNullOrWhiteSpace((string)request["name"]))
                throw new LoyaltyError(400, "name is required");
            var existing = FindGuest(null, phone);
            if (existing != null)
                return GuestJson(existing, "Old");
            var guest = new Guest { Id = Guests.Max(g => g.Id) + 1, Name = (string)request["name"], Surname = (string)request["surname"], Phone = phone, Email = (string)request["email"] };
            guest.Cards.Add("RM" + (1000 + guest.Id));
            Guests.Add(guest);
            return GuestJson(guest, "New");
        }

        /// <summary>The guest's discount and the promocodes' percents on each item, a gift for a big order, the bonus limit.</summary>
        private JObject OrderUpdate(JObject request)
        {
            var guest = Guests.FirstOrDefault(g => g.Id == ((int?)request["guest_id"] ?? 0));
            var order = (JObject)request["order"] ?? throw new LoyaltyError(400, "order is required");
            var promocodes = (order["promocodes"] as JArray ?? new JArray()).Select(p => (string)p).ToList();
            var known = promocodes.Where(Promocodes.ContainsKey).ToList();
            var percent = (guest != null ? GuestDiscountPercent : 0) + known.Sum(p => Promocodes[p]);
            var discount = (Dictionaries.TryGetValue("discounts", out var discounts) ? discounts : new JArray())
                .FirstOrDefault(d => (bool)d["discountByFlexibleSum"] && (bool)d["canApplySelectively"] && (bool)d["isActive"] && !(bool)d["deleted"]);
            var items = new JArray();
            decimal discountSum = 0;
            foreach (JObject posted in order["items"] as JArray ?? new JArray())
            {
                var item = (JObject)posted.DeepClone();
                var full = Number(item["price"]) * Number(item["count"]);
                var sum = Math.Round((bool?)item["gift"] == true ? full : full * percent / 100, 2, MidpointRounding.AwayFromZero);
                item["discounts"] = new JArray();
                if (discount != null && sum > 0)
                {
                    ((JArray)item["discounts"]).Add(new JObject { ["guid"] = discount["guid"], ["sum"] = sum });
                    discountSum += sum;
                }
                items.Add(item);
            }
            var gift = (Dictionaries.TryGetValue("nomenclature", out var products) ? products : new JArray())
                .FirstOrDefault(p => (string)p["name"] == GiftProductName);
            if (guest != null && gift != null && Number(order["sum"]) >= GiftThreshold && !items.Any(i => (bool?)i["gift"] == true))
                items.Add(new JObject { ["guid"] = null, ["product_guid"] = gift["guid"], ["name"] = gift["name"], ["count"] = 1, ["price"] = gift["price"], ["cost"] = gift["price"], ["gift"] = true,
                    ["discounts"] = discount == null ? new JArray() : new JArray(new JObject { ["guid"] = discount["guid"], ["sum"] = gift["price"] }) });
            var unknown = promocodes.Except(known).LastOrDefault();
            return new JObject
            {
                ["order"] = new JObject
                {
                    ["discount_sum"] = discountSum.ToString(System.Globalization.CultureInfo.InvariantCulture), ["promocodes"] = new JArray(known), ["items"] = items,
                    ["promocode_status"] = promocodes.Count == 0 ? null : unknown == null
                        ? new JObject { ["status"] = 0, ["promo"] = promocodes.Last(), ["message"] = "promocode applied" }
                        : new JObject { ["status"] = 1, ["promo"] = unknown, ["error"] = "promocode not found", ["message"] = $"promocode {unknown} not found" }
                },
                ["withdraw_bonus_limit"] = WithdrawLimit(guest, Number(order["sum"])),
                ["show_info"] = unknown == null ? new JObject() : new JObject { ["popup"] = new JObject { ["type"] = "Warning", ["message"] = $"Промокод {unknown} не найден" } }
            };
        }

        private int WithdrawLimit(Guest guest, decimal orderSum) => guest == null ? 0 : (int)Math.Min(guest.Balance, Math.Floor(orderSum * MaxWithdrawPercent / 100));

        /// <summary>One open transaction per order: made on the first call (by id or by the order's guid), updated on the next.</summary>
        private JObject MakeOrUpdate(JObject request, bool bill)
        {
            var guestId = (int?)request["guest_id"] ?? 0;
            var guest = Guests.FirstOrDefault(g => g.Id == guestId);
            if (guestId != 0 && guest == null)
                throw new LoyaltyError(404, "guest not found");
            var order = (JObject)request["order"] ?? throw new LoyaltyError(400, "order is required");
            var orderId = (Guid)order["guid"];
            var transaction = request["transaction_id"]?.Type == JTokenType.Integer ? TransactionOf(request["transaction_id"])
                : Transactions.Values.FirstOrDefault(t => t.OrderId == orderId && t.Status == "open");
            if (transaction != null && transaction.Status != "open")
                throw new LoyaltyError(400, $"transaction {transaction.Id} is {transaction.Status}");
            var withdraw = bill && transaction != null && request["withdraw_bonuses"]?.Type != JTokenType.Integer ? transaction.Withdraw : (int?)request["withdraw_bonuses"] ?? 0;
            var sum = Number(order["sum"]);
            if (withdraw < 0 || withdraw > WithdrawLimit(guest, sum))
                throw new LoyaltyError(400, $"withdraw {withdraw} is over the limit {WithdrawLimit(guest, sum)}");
            transaction = transaction ?? new LoyaltyTransaction { Id = Interlocked.Increment(ref _nextId), OrderId = orderId };
            transaction.GuestId = guestId;
            transaction.Withdraw = withdraw;
            transaction.Sum = sum;
            transaction.Accrual = guest == null ? 0 : (int)Math.Floor((sum - withdraw) * AccrualPercent / 100);
            transaction.Order = order;
            Transactions[transaction.Id] = transaction;
            return TransactionJson(transaction, bill && guest != null
                ? new JObject { ["popup"] = new JObject { ["type"] = "Info", ["message"] = $"{guest.Name}: можно списать до {WithdrawLimit(guest, sum)} бонусов" } }
                : new JObject());
        }

        private JObject Confirm(JObject request)
        {
            var transaction = TransactionOf(request["transaction_id"]);
            if (transaction.Status != "open")
                throw new LoyaltyError(400, $"transaction {transaction.Id} is {transaction.Status}");
            var guest = Guests.FirstOrDefault(g => g.Id == transaction.GuestId);
            if (guest != null && guest.Balance < transaction.Withdraw)
                throw new LoyaltyError(400, $"balance {guest.Balance} is less than {transaction.Withdraw}");
            if (guest != null)
                guest.Balance += transaction.Accrual - transaction.Withdraw;
            transaction.Payments = request["payments"] as JArray;
            transaction.Status = "confirmed";
            foreach (var id in CertificateIds(transaction, "for_use"))
                Certificates.Where(c => c.Id == id).ToList().ForEach(c => c.Used = true);
            foreach (var id in CertificateIds(transaction, "for_sale"))
                Certificates.Where(c => c.Id == id).ToList().ForEach(c => c.ForSale = false);
            return TransactionJson(transaction, guest == null ? new JObject()
                : new JObject { ["windows"] = new JObject { ["title"] = "Remarked", ["message"] = $"{guest.Name}: начислено {transaction.Accrual}, баланс {guest.Balance}" } });
        }

        private JObject Rollback(JObject request)
        {
            var transaction = TransactionOf(request["transaction_id"]);
            if (transaction.Status == "rolled_back")
                throw new LoyaltyError(400, $"transaction {transaction.Id} is rolled_back");
            var guest = Guests.FirstOrDefault(g => g.Id == transaction.GuestId);
            if (transaction.Status == "confirmed")
            {
                if (guest != null)
                    guest.Balance -= transaction.Accrual - transaction.Withdraw;
                foreach (var id in CertificateIds(transaction, "for_use"))
                    Certificates.Where(c => c.Id == id).ToList().ForEach(c => c.Used = false);
            }
            transaction.Status = "rolled_back";
            return TransactionJson(transaction, new JObject());
        }

        private static IEnumerable<int> CertificateIds(LoyaltyTransaction transaction, string kind) =>
            (transaction.Order?["certificates"]?[kind] as JArray ?? new JArray()).Select(c => (int)c["id"]);

        private LoyaltyTransaction TransactionOf(JToken id) =>
            id != null && id.Type == JTokenType.Integer && Transactions.TryGetValue((int)id, out var transaction) ? transaction
                : throw new LoyaltyError(404, $"transaction {id} not found");

        private JObject TransactionJson(LoyaltyTransaction transaction, JObject showInfo)
        {
            var guest = Guests.FirstOrDefault(g => g.Id == transaction.GuestId);
            var text = guest == null ? $"Remarked: заказ без гостя\nТранзакция {transaction.Id}"
                : $"Remarked: {guest.Name} {guest.Surname}\nСписано бонусов: {transaction.Withdraw}\nНачислено бонусов: {transaction.Accrual}\nБаланс: {guest.Balance}";
            return new JObject
            {
                ["transaction_id"] = transaction.Id, ["status"] = transaction.Status, ["show_info"] = showInfo,
                ["cheque"] = new JObject { ["text"] = text, ["qr"] = $"RM-T{transaction.Id}-G{transaction.GuestId}" }
            };
        }

        /// <summary>The custom page: the posted order (items, sum, promocodes, certificates) as HTML of the posted window size.</summary>
        private string Page(string name, JObject request)
        {
            var order = request["order"] as JObject ?? new JObject();
            var items = string.Concat((order["items"] as JArray ?? new JArray()).Select(i => $"<li>{WebUtility.HtmlEncode((string)i["name"])} x{i["count"]} = {i["cost"]}</li>"));
            return $"<html><head><title>{WebUtility.HtmlEncode(name)}</title></head><body style=\"width:{request["window"]?["width"]}px\">" +
                   $"<h1>{WebUtility.HtmlEncode(name)}</h1><p>Order {order["guid"]}: {order["sum"]}</p><ul>{items}</ul>" +
                   $"<p>Promocodes: {string.Join(", ", order["promocodes"] ?? new JArray())}</p></body></html>";
        }

        private static decimal Number(JToken token) =>
            token == null || token.Type == JTokenType.Null ? 0 : decimal.Parse(token.ToString(), System.Globalization.CultureInfo.InvariantCulture);

        public void Dispose()
        {
            _listener?.Close();
            _listener = null;
        }

        private class LoyaltyError : Exception
        {
            public int Code { get; }
            public LoyaltyError(int code, string message) : base(message) { Code = code; }
        }
    }
}
