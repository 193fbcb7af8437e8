// Stand-in for the cloud transport API (not the real one) that plugin 019's TransportApiClient calls on 127.0.0.1:
// POST api/1/access_token {apiLogin} gives a bearer token for a known api login (else 401 with errorDescription);
// POST api/1/loyalty/iiko/customer/info {type: phone|cardNumber, value} with a valid token answers the customer
// {id, phone, name} kept in memory, 400 {message, description} when there is none, 401 without a valid token.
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
    public class TransportApiServer : IStandInServer
    {
        private HttpListener _listener;

        public string Name => "remarked-transport";
        public List<string> ApiLogins { get; } = new List<string> { "transport-key" };
        public ConcurrentDictionary<string, string> Tokens { get; } = new ConcurrentDictionary<string, string>();
        /// <summary>Customers: id, phone, card, name.</summary>
        public List<(Guid Id, string Phone, string Card, string Name)> Customers { get; } = new List<(Guid, string, string, string)>
        {
            (new Guid("0b0e6d0a-1a6c-4a55-9f0e-3c1f7c0c2001"), "+79005550022", "RM1002", "Ivan")
        };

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
                var path = context.Request.Url.AbsolutePath.Trim('/');
                var text = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                Console.WriteLine($"[remarked-transport] POST /{path} {text}");
                var (status, body) = Answer(path, context.Request.Headers["Authorization"], text);
                Console.WriteLine($"[remarked-transport] => {status} {body}");
                var bytes = Encoding.UTF8.GetBytes(body.ToString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (int, JObject) Answer(string path, string authorization, string text)
        {
            var request = text.Length == 0 ? new JObject() : JObject.Parse(text);
            if (path == "api/1/access_token")
            {
                var login = (string)request["apiLogin"];
                if (!ApiLogins.Contains(login))
                    return (401, new JObject { ["errorDescription"] = $"Login {login} is not authorized" });
                var token = Guid.NewGuid().ToString("N");
                Tokens[token] = login;
                return (200, new JObject { ["token"] = token });
            }
            if (path != "api/1/loyalty/iiko/customer/info")
                return (404, new JObject { ["message"] = "not found", ["description"] = path });
            if (authorization == null || !authorization.StartsWith("Bearer ") || !Tokens.ContainsKey(authorization.Substring(7)))
                return (401, new JObject { ["message"] = "Unauthorized" });
            string Digits(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());
            var value = (string)request["value"];
            var found = (string)request["type"] == "phone"
                ? Customers.FirstOrDefault(c => Digits(c.Phone).Length > 0 && Digits(c.Phone).EndsWith(Digits(value).Length >= 10 ? Digits(value).Substring(Digits(value).Length - 10) : "-"))
                : Customers.FirstOrDefault(c => c.Card == value);
            if (found.Id == Guid.Empty)
                return (400, new JObject { ["message"] = "Customer not found", ["description"] = $"There is no customer with {request["type"]} {value}" });
            return (200, new JObject { ["id"] = found.Id, ["phone"] = found.Phone, ["name"] = found.Name });
        }

        public void Dispose()
        {
            _listener?.Close();
            _listener = null;
        }
    }
}
