// Stand-in for the four services the loyalty plugin 017 calls (not the real ones), on one port:
//   /share/pos-share/...   Share loyalty: member lookup (GET memberid/<card or member id>; balance in points, 10 points = 1 AED),
//                          burnpoints (h_points_burn in AED), earnpoints (1 point per AED not paid with points, once per order), cancel (a burn);
//   /efood/efoodpayment    efood: records the order's basket and answers the points it earns;
//   /wallet/api            wallet: requestPay (a transaction waiting for the customer) and requestCancel (refunds a paid one);
//   /webhook/api/transactions/<order id>  the wallet's status: the customer confirms at the second look, paid if the wallet holds the amount;
//   /gift/<method>         gift cards: balance, redemption, confirmTransaction, reversal (of an unconfirmed redemption, by its transaction
//                          number), voidTransaction (by reference), reconciliation (every record's reference must be known).
// Members, gift cards and wallets live in memory, seeded from evrevik-seed.json; Basic credentials are required (not on /webhook).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers.EvreVik
{
    public class EvreVikServer : IStandInServer
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private HttpListener _listener;
        private readonly object _lock = new object();
        private JObject _seed;
        private readonly Dictionary<string, (JObject Member, decimal Points, bool Cancelled)> _burns = new Dictionary<string, (JObject, decimal, bool)>();
        private readonly Dictionary<string, decimal> _earned = new Dictionary<string, decimal>();
        private readonly List<JObject> _wallet = new List<JObject>();
        private readonly List<JObject> _giftTransactions = new List<JObject>();

        public string Name => "evrevik";

        /// <summary>Every efood basket received, and every gift-card reconciliation (newest last).</summary>
        public List<JObject> Baskets { get; } = new List<JObject>();
        public List<JObject> Reconciliations { get; } = new List<JObject>();

        public decimal MemberPoints(string memberId) { lock (_lock) return (decimal)Member(memberId)["balance"]; }
        public decimal GiftBalance(string cardNumber) { lock (_lock) return (decimal)Card("101", cardNumber)["balance"]; }
        public decimal WalletBalance(string terminalId) { lock (_lock) return (decimal)Terminal(terminalId, null)["balance"]; }
        public IReadOnlyList<JObject> GiftTransactions { get { lock (_lock) return _giftTransactions.ToList(); } }
        public IReadOnlyList<JObject> WalletTransactions { get { lock (_lock) return _wallet.ToList(); } }

        /// <summary>Starts listening; a server started again (after Dispose) keeps its members, cards and wallets.</summary>
        public void Start(int port)
        {
            var file = _seed != null ? null : new[]
            {
                Path.Combine(Path.GetDirectoryName(typeof(EvreVikServer).Assembly.Location), "EvreVik", "evrevik-seed.json"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvreVik", "evrevik-seed.json"),
                Path.Combine("stubs", "Servers", "EvreVik", "evrevik-seed.json")
            }.First(File.Exists);
            _seed = _seed ?? JObject.Parse(File.ReadAllText(file));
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
            var path = request.Url.AbsolutePath.TrimEnd('/');
            int status;
            object answer;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                var json = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
                if (!path.StartsWith("/webhook/") && !(request.Headers["Authorization"] ?? "").StartsWith("Basic ") ||
                    path.StartsWith("/wallet/") && string.IsNullOrEmpty(request.Headers["Integrator-Id"]))
                    (status, answer) = (401, new { error = "credentials required" });
                else
                    lock (_lock) (status, answer) = Handle(request.HttpMethod, path, json);
            }
            catch (JsonException e) { (status, answer) = (400, new { error = "bad JSON: " + e.Message }); }
            Console.WriteLine($"[evrevik] {request.HttpMethod} {request.Url.PathAndQuery} -> {status}");
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private (int, object) Handle(string method, string path, JObject body)
        {
            if (method == "GET" && path.StartsWith("/share/pos-share/memberid/"))
                return (200, Lookup(path.Substring("/share/pos-share/memberid/".Length)));
            if (method == "GET" && path.StartsWith("/webhook/api/transactions/"))
                return WalletStatus(path.Substring("/webhook/api/transactions/".Length));
            if (method != "POST")
                return (404, new { error = "no such method" });
            switch (path)
            {
                case "/share/pos-share/burnpoints": return (200, Burn(body));
                case "/share/pos-share/earnpoints": return (200, Earn(body));
                case "/share/pos-share/cancel": return (200, CancelBurn(body));
                case "/efood/efoodpayment": return (200, Efood(body));
                case "/wallet/api": return (200, (string)body["command"] == "requestPay" ? WalletPay(body) : WalletCancel(body));
            }
            if (path.StartsWith("/gift/"))
                return (200, Gift(path.Substring("/gift/".Length), body));
            return (404, new { error = "no such method" });
        }

        // ---- Share loyalty ----
        private JObject Member(string id) => string.IsNullOrEmpty(id) ? null :
            _seed["members"].Cast<JObject>().FirstOrDefault(m => (string)m["member_id"] == id || (string)m["card"] == id);

        private static string Points(decimal points) => points.ToString("0.00", Inv);

        private object Lookup(string id)
        {
            var member = Member(id);
            if (member == null)
                return new { Status_Code = "error: member not found", Res = (object)null };
            return new { Status_Code = "success", Res = new { member_id = member["member_id"], first_name = member["first_name"], last_name = member["last_name"],
                mobile = member["mobile"], balance = Points((decimal)member["balance"]) } };
        }

        private object Burn(JObject body)
        {
            var member = Member((string)body["h_member_id"]);
            var aed = decimal.TryParse((string)body["h_points_burn"], NumberStyles.Number, Inv, out var a) ? a : -1;
            if (member == null || aed <= 0 || aed * 10 > (decimal)member["balance"])
                return new { Status = "error", StatusCode = "400", Res = member == null ? "member not found" : aed <= 0 ? "bad amount" : "not enough points" };
            member["balance"] = (decimal)member["balance"] - aed * 10;
            var id = "B" + (_burns.Count + 1).ToString("000000");
            _burns[id] = (member, aed * 10, false);
            return new { Status = "success", StatusCode = "200", Res = $"{Points(aed * 10)} points burned", Burn_Bit_id = id };
        }

        private object CancelBurn(JObject body)
        {
            var id = (string)body["cancel_bit_id"] ?? "";
            if (!_burns.TryGetValue(id, out var burn) || burn.Cancelled || Member((string)body["h_member_id"]) != burn.Member)
                return new { Status = "error: no such burn" };
            burn.Member["balance"] = (decimal)burn.Member["balance"] + burn.Points;
            _burns[id] = (burn.Member, burn.Points, true);
            return new { Status = "success" };
        }

        private object Earn(JObject body)
        {
            var member = Member((string)body["h_member_id"]);
            var orderId = (string)body["h_order_id"] ?? "";
            if (member == null)
                return new { Status = "error", error = new { code = "404", message = "member not found" } };
            if (_earned.ContainsKey(orderId))
                return new { Status = "error", error = new { code = "409", message = "the order has earned already" } };
            var paid = (body["payment_details"] as JArray ?? new JArray()).Where(p => (string)p["payment_method"] != "SHARE_POINTS")
                .Sum(p => decimal.Parse((string)p["amount"], Inv));
            var before = (decimal)member["balance"];
            _earned[orderId] = Math.Floor(paid);
            member["balance"] = before + _earned[orderId];
            return new { Status = "success", h_order_id = orderId, monetary_balance_before = Points(before), monetary_balance_after = Points((decimal)member["balance"]),
                total_number_of_rewards = "0" };
        }

        // ---- efood ----
        private object Efood(JObject body)
        {
            var basket = (string)body["basket_id"];
            if (string.IsNullOrEmpty(basket))
                return new { meta = new { statusCode = 400, message = "basket_id is required" } };
            Baskets.Add(body);
            var paid = (body["payment"] as JArray ?? new JArray()).Where(p => (string)p["payment_type"] != "SHARE_POINTS")
                .Sum(p => int.Parse((string)p["payment_amount"], Inv)) / 100;
            var points = Member((string)body["card_key"]) == null ? 0 : paid;
            return new { meta = new { statusCode = 200, message = "success" }, data = new { basket_id = basket, points_earned = points.ToString(Inv) } };
        }

        // ---- wallet ----
        private JObject Terminal(string id, string mid) =>
            _seed["walletTerminals"].Cast<JObject>().FirstOrDefault(t => (string)t["terminalId"] == id && (mid == null || (string)t["terminalMid"] == mid));

        private object WalletAnswer(JObject body, string code, string message) => new
        {
            command = body["command"], integratorReference = body["integratorReference"], terminalId = body["terminalId"], terminalMid = body["terminalMid"],
            amount = body["amount"], currency = body["currency"], extraData = body["extraData"], responseCode = code, responseMessage = message
        };

        private object WalletPay(JObject body)
        {
            var reference = (string)body["integratorReference"];
            if (Terminal((string)body["terminalId"], (string)body["terminalMid"]) == null)
                return WalletAnswer(body, "128", "No terminal found");
            if (!int.TryParse((string)body["amount"], NumberStyles.Integer, Inv, out var amount) || amount <= 0)
                return WalletAnswer(body, "111", "Invalid parameter format: amount");
            if (_wallet.Any(t => (string)t["reference"] == reference && (string)t["state"] != "cancelled"))
                return WalletAnswer(body, "112", "Order reference already exists");
            _wallet.Add(new JObject { ["reference"] = reference, ["orderId"] = body["extraData"]?["iikoOrderId"], ["terminalId"] = body["terminalId"],
                ["amount"] = amount, ["currency"] = body["currency"], ["state"] = "waiting", ["looks"] = 0, ["id"] = "WTX" + (_wallet.Count + 1) });
            return WalletAnswer(body, "001", "Success: waiting for the customer");
        }

        private object WalletCancel(JObject body)
        {
            var transaction = _wallet.LastOrDefault(t => (string)t["reference"] == (string)body["integratorReference"] && (string)t["state"] != "cancelled");
            if (transaction == null)
                return WalletAnswer(body, "117", "Order reference does not exist");
            if ((string)transaction["state"] == "paid")
            {
                var terminal = Terminal((string)transaction["terminalId"], null);
                terminal["balance"] = (decimal)terminal["balance"] + (int)transaction["amount"];
            }
            transaction["state"] = "cancelled";
            return WalletAnswer(body, "000", "Success: cancelled");
        }

        private (int, object) WalletStatus(string orderId)
        {
            var transaction = _wallet.LastOrDefault(t => (string)t["orderId"] == orderId);
            if (transaction == null)
                return (404, new { error = "no transaction for the order" });
            var terminal = Terminal((string)transaction["terminalId"], null);
            transaction["looks"] = (int)transaction["looks"] + 1;
            if ((string)transaction["state"] == "waiting" && (int)transaction["looks"] >= 2)
            {
                var paid = (decimal)terminal["balance"] >= (int)transaction["amount"];
                transaction["state"] = paid ? "paid" : "declined";
                if (paid)
                    terminal["balance"] = (decimal)terminal["balance"] - (int)transaction["amount"];
            }
            var (code, message) = ((string)transaction["state"]) == "waiting" ? (1, "Processing") : (string)transaction["state"] == "paid" ? (0, "Success")
                : (string)transaction["state"] == "declined" ? (602, "Insufficient funds") : (183, "Payment link is cancelled");
            return (200, new { order_reference = transaction["reference"], terminal_id = transaction["terminalId"], transaction_id = transaction["id"],
                amount = transaction["amount"], currency = transaction["currency"], iiko_order_id = orderId, response_code = code, response_message = message,
                created_at = DateTime.Now });
        }

        // ---- gift cards ----
        private JObject Card(string gencode, string number) =>
            _seed["giftCards"].Cast<JObject>().FirstOrDefault(c => (string)c["gencode"] == (gencode ?? "") && (string)c["cardNumber"] == number);

        private static JObject Fail(string code, string message) => new JObject { ["isSuccessful"] = false, ["isSuccess"] = false, ["errorCode"] = code, ["errorMessage"] = message };

        private JObject Gift(string method, JObject body)
        {
            if (method == "reconciliation")
                return Reconcile(body);
            if (method == "balance" || method == "redemption")
            {
                var card = Card((string)body["gencode"], (string)body["cardNumber"]);
                if (card == null)
                    return Fail("404", "Card not found");
                var previous = (decimal)card["balance"];
                var result = new JObject { ["isSuccessful"] = true, ["currency"] = "AED", ["cardNumber"] = card["cardNumber"], ["expireDate"] = card["expireDate"],
                    ["referenceNumber"] = (method == "balance" ? "B" : "R") + (_giftTransactions.Count + 1).ToString("0000000"), ["previousBalance"] = previous.ToString("0.00", Inv) };
                result["balance"] = previous.ToString("0.00", Inv);
                if (method == "balance")
                    return result;
                if (!decimal.TryParse((string)body["amount"], NumberStyles.Number, Inv, out var amount) || amount <= 0)
                    return Fail("13", "Invalid amount");
                if (amount > previous)
                    return Fail("51", "Insufficient balance");
                card["balance"] = previous - amount;
                _giftTransactions.Add(new JObject { ["reference"] = result["referenceNumber"], ["transactionNumber"] = body["transactionNumber"],
                    ["gencode"] = card["gencode"], ["cardNumber"] = card["cardNumber"], ["amount"] = amount, ["state"] = "redeemed" });
                result["amount"] = amount.ToString("0.00", Inv);
                result["balance"] = previous - amount;
                return result;
            }
            var transaction = method == "reversal"
                ? _giftTransactions.LastOrDefault(t => (string)t["transactionNumber"] == (string)body["originalTransNumber"] && (string)t["cardNumber"] == (string)body["cardNo"]
                    && (string)t["state"] == "redeemed")
                : _giftTransactions.FirstOrDefault(t => (string)t["reference"] == (string)body["referenceNumber"]);
            if (transaction == null)
                return Fail("404", "Transaction not found");
            var giftCard = Card((string)transaction["gencode"], (string)transaction["cardNumber"]);
            if (method == "confirmTransaction")
            {
                if ((string)transaction["state"] != "redeemed")
                    return Fail("12", $"The transaction is {transaction["state"]}");
                transaction["state"] = "confirmed";
                return new JObject { ["isSuccessful"] = true, ["referenceNumber"] = transaction["reference"], ["balance"] = giftCard["balance"] };
            }
            if (method != "reversal" && method != "voidTransaction")
                return Fail("404", "No such method");
            if ((string)transaction["state"] == "reversed" || (string)transaction["state"] == "voided")
                return Fail("12", $"The transaction is {transaction["state"]}");
            var before = (decimal)giftCard["balance"];
            giftCard["balance"] = before + (decimal)transaction["amount"];
            transaction["state"] = method == "reversal" ? "reversed" : "voided";
            return new JObject { ["isSuccessful"] = true, ["previousBalance"] = before, ["balance"] = giftCard["balance"], ["handlingFee"] = 0 };
        }

        private JObject Reconcile(JObject body)
        {
            var records = body["reconciliationRecords"] as JArray ?? new JArray();
            var unknown = records.FirstOrDefault(r => _giftTransactions.All(t => (string)t["reference"] != (string)r["referenceNumber"]));
            if (string.IsNullOrEmpty((string)body["businessDate"]) || unknown != null)
                return Fail("20", unknown != null ? $"Unknown reference number {unknown["referenceNumber"]}" : "businessDate is required");
            Reconciliations.Add(body);
            return new JObject { ["isSuccess"] = true, ["note"] = $"{records.Count} records reconciled for {body["businessDate"]}" };
        }

        public void Dispose() => _listener?.Close();
    }
}
