// Stand-in for the TRN cloud API (not the real service) that the kiosk plugin (015) reads: an access token for a known
// API key, then the nomenclature groups (with their additional info) and an organization's combo specifications.
// Keys, groups and combos are seeded from Trn/trn-seed.json; tokens live in memory.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers.Trn
{
    public class TrnServer : IStandInServer
    {
        private HttpListener _listener;
        private JObject _seed;
        private readonly ConcurrentDictionary<string, string> _tokens = new ConcurrentDictionary<string, string>();

        public string Name => "trn";

        /// <summary>The seed file; null: Trn/trn-seed.json beside Servers.exe, else under stubs/Servers from the current folder.</summary>
        public string SeedFile { get; set; }

        public void Start(int port)
        {
            var seedFile = SeedFile ?? new[]
            {
                Path.Combine(Path.GetDirectoryName(typeof(TrnServer).Assembly.Location), "Trn", "trn-seed.json"),
                Path.Combine("stubs", "Servers", "Trn", "trn-seed.json")
            }.FirstOrDefault(File.Exists) ?? throw new FileNotFoundException("trn-seed.json not found");
            _seed = JObject.Parse(File.ReadAllText(seedFile));
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Loop);
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception e) { Reply(context, 500, new JObject { ["errorDescription"] = e.Message }); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var body = JObject.Parse(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
            var path = context.Request.Url.AbsolutePath;
            if (path == "/api/1/access_token")
            {
                var key = (string)body["apiLogin"];
                if (!_seed["apiKeys"].Values<string>().Contains(key))
                {
                    Reply(context, 401, new JObject { ["correlationId"] = Guid.NewGuid(), ["errorDescription"] = "Unknown apiLogin" });
                    return;
                }
                var token = Guid.NewGuid().ToString("N");
                _tokens[token] = key;
                Reply(context, 200, new JObject { ["correlationId"] = Guid.NewGuid(), ["token"] = token });
                return;
            }
            var authorization = context.Request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Bearer ") || !_tokens.ContainsKey(authorization.Substring(7)))
            {
                Reply(context, 401, new JObject { ["correlationId"] = Guid.NewGuid(), ["errorDescription"] = "Authorization token is missing or wrong" });
                return;
            }
            if (path == "/api/1/nomenclature")
                Reply(context, 200, new JObject { ["groups"] = _seed["groups"] });
            else if (path == "/api/1/combo")
            {
                var organization = _seed["organizations"][(string)body["organizationId"] ?? ""];
                if (organization == null)
                    Reply(context, 400, new JObject { ["correlationId"] = Guid.NewGuid(), ["errorDescription"] = $"Organization {body["organizationId"]} not found" });
                else
                    Reply(context, 200, organization);
            }
            else
                Reply(context, 404, new JObject { ["errorDescription"] = "No such method " + path });
        }

        private static void Reply(HttpListenerContext context, int status, JToken json)
        {
            var bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener?.Stop();
            _listener?.Close();
        }
    }
}
