// Stand-in for the Welrelio loyalty server the plugin 010 calls (not the real service), at its ApiAddress
// (http://127.0.0.1:<port>/api/): clients with a phone and an account (card) with status and balance, kept in memory.
// GET users?phone=|?account= finds a client; POST users/sms sends (prints) a 4-digit code and answers it in SecretWord;
// POST spendings draws a sum from an active account with enough balance; POST payments adds 5% of the sum as points;
// POST accounts/replace moves the client to a new account (the old one is archived); POST users registers a client.
// Not found answers 404, a refusal 409, each with {"error": text}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Servers.Biometric;

namespace Servers.Welrelio
{
    public class WelrelioServer : HttpStandIn
    {
        public const decimal PointsPercent = 5m;

        private readonly object _lock = new object();
        private readonly Random _random = new Random();

        public override string Name => "welrelio";

        /// <summary>The clients; a replaced account stays here, archived, without a phone.</summary>
        public List<Client> Clients { get; } = new List<Client>
        {
            new Client { Name = "Иван Петров", Phone = "9001234567", AccountNumber = "123456789", Status = "Active", Balance = 1000m },
            new Client { Name = "Анна Смирнова", Phone = "9007654321", AccountNumber = "987654321", Status = "Blocked", Balance = 500m },
            new Client { Name = "Олег Иванов", Phone = "9005556677", AccountNumber = "555666777", Status = "Active", Balance = 50m },
            new Client { Name = "Мария Котова", Phone = "9001112233", AccountNumber = "111222333", Status = "New", Balance = 0m }
        };

        /// <summary>The spendings and payments registered, as received.</summary>
        public List<JObject> Operations { get; } = new List<JObject>();

        public class Client
        {
            public string Name { get; set; }
            public string Phone { get; set; }
            public string AccountNumber { get; set; }
            public string Status { get; set; }
            public decimal Balance { get; set; }
            public int SecretWord { get; set; }
        }

        protected override (int, string, string) Answer(HttpListenerRequest request, string body)
        {
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var data = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
            lock (_lock)
            {
                switch (request.HttpMethod + " " + path)
                {
                    case "GET /api/users":
                        var phone = request.QueryString["phone"];
                        var account = request.QueryString["account"];
                        return Found(phone != null ? ByPhone(phone) : ByAccount(account));
                    case "POST /api/users/sms":
                        var client = ByPhone((string)data["phone"]);
                        if (client == null)
                            return Found(null);
                        client.SecretWord = _random.Next(1000, 10000);
                        Console.WriteLine($"[SMS to {client.Phone}] код {client.SecretWord}");
                        return Ok(client);
                    case "POST /api/spendings":
                        return Spend(data);
                    case "POST /api/payments":
                        return Accrue(data);
                    case "POST /api/accounts/replace":
                        return Replace((string)data["phone"], (string)data["account"]);
                    case "POST /api/users":
                        return Register((string)data["account"], (string)data["phone"]);
                    default:
                        return (404, "application/json", Error("no route " + request.HttpMethod + " " + path));
                }
            }
        }

        private (int, string, string) Spend(JObject data)
        {
            var client = ByAccount((string)data["account"]);
            if (client == null)
                return Found(null);
            var sum = (decimal)data["sum"];
            if (client.Status != "Active")
                return Refuse($"account {client.AccountNumber} is {client.Status}");
            if (sum <= 0 || client.Balance < sum)
                return Refuse($"balance {client.Balance} is short of {sum}");
            client.Balance -= sum;
            Operations.Add(data);
            return Ok(new { balance = client.Balance });
        }

        private (int, string, string) Accrue(JObject data)
        {
            var client = ByAccount((string)data["account"]);
            if (client == null)
                return Found(null);
            if (client.Status == "Blocked" || client.Status == "Archived")
                return Refuse($"account {client.AccountNumber} is {client.Status}");
            var points = Math.Round((decimal)data["sum"] * PointsPercent / 100m, 2);
            client.Balance += points;
            Operations.Add(data);
            return Ok(new { points, balance = client.Balance });
        }

        private (int, string, string) Replace(string phone, string account)
        {
            var client = ByPhone(phone);
            if (client == null)
                return Found(null);
            if (ByAccount(account) != null)
                return Refuse($"account {account} is already in use");
            Clients.Add(new Client { Name = client.Name, AccountNumber = client.AccountNumber, Status = "Archived" });
            client.AccountNumber = account;
            client.Status = "Active";
            return Ok(client);
        }

        private (int, string, string) Register(string account, string phone)
        {
            if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(phone))
                return (400, "application/json", Error("account and phone are required"));
            if (ByAccount(account) != null || ByPhone(phone) != null)
                return Refuse("the account or the phone is already registered");
            var client = new Client { Phone = phone, AccountNumber = account, Status = "Active" };
            Clients.Add(client);
            return Ok(client);
        }

        private Client ByPhone(string phone) => Clients.FirstOrDefault(c => c.Phone != null && c.Phone == phone);

        private Client ByAccount(string account) => Clients.FirstOrDefault(c => c.AccountNumber == account);

        private static (int, string, string) Found(Client client) =>
            client == null ? (404, "application/json", Error("not found")) : Ok(client);

        private static (int, string, string) Ok(object value) => (200, "application/json", JsonConvert.SerializeObject(value));

        private static (int, string, string) Refuse(string message) => (409, "application/json", Error(message));

        private static string Error(string message) => new JObject { ["error"] = message }.ToString(Formatting.None);
    }
}
