// Stand-in for the old fingerprint server (not the real service) that 006 transfers employees and fingerprints from:
// GET user/all and GET finger/all, each with the header "token" the server was set up with; kept in memory. Started from
// Servers.exe it loads oldfinger-seed.json ({"token": "...", "users": [...], "fingers": [...]}).
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Servers.Biometric;

namespace Servers.BiometricBack
{
    public class OldFingerprintServer : HttpStandIn
    {
        public override string Name => "oldfinger";
        public string Token { get; set; } = "123";
        /// <summary>Employees: {id, employeeId, card, pin, fingers}.</summary>
        public List<JObject> Users { get; } = new List<JObject>();
        /// <summary>Fingerprints: {id, number, fingerprint, employeeId}.</summary>
        public List<JObject> Fingers { get; } = new List<JObject>();

        public override void Start(int port)
        {
            if (Assembly.GetEntryAssembly()?.GetName().Name == "Servers")
            {
                var seed = JObject.Parse(File.ReadAllText(AcsServer.SeedFile("../BiometricBack/oldfinger-seed.json")));
                Token = (string)seed["token"];
                Users.AddRange(seed["users"].ToObject<List<JObject>>());
                Fingers.AddRange(seed["fingers"].ToObject<List<JObject>>());
            }
            base.Start(port);
        }

        protected override (int, string, string) Answer(HttpListenerRequest request, string body)
        {
            if (request.Headers["token"] != Token)
                return (401, "application/json", "{\"detail\":\"wrong token\"}");
            if (request.HttpMethod != "GET")
                return (405, "application/json", "{\"detail\":\"method not allowed\"}");
            switch (request.Url.AbsolutePath.Trim('/'))
            {
                case "user/all":
                    lock (Users) return (200, "application/json", JsonConvert.SerializeObject(Users));
                case "finger/all":
                    lock (Fingers) return (200, "application/json", JsonConvert.SerializeObject(Fingers));
            }
            return (404, "application/json", "{\"detail\":\"not found\"}");
        }
    }
}
