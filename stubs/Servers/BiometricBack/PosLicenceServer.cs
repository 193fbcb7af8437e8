// Stand-in for the POS server's licence information (not the real service) that 006's monitoring tab reads:
// GET resto/api/licence/info?moduleId=<id> answers the number of licences of that module the server holds, as a bare
// integer. Its licences come from the licence server, whose stand-in refuses every licence: it holds none unless a
// test gives it some (Licences).
using System.Collections.Generic;
using System.Net;
using Servers.Biometric;

namespace Servers.BiometricBack
{
    public class PosLicenceServer : HttpStandIn
    {
        public override string Name => "poslicence";
        /// <summary>Licences held, by module id.</summary>
        public Dictionary<string, int> Licences { get; } = new Dictionary<string, int>();

        protected override (int, string, string) Answer(HttpListenerRequest request, string body)
        {
            if (request.Url.AbsolutePath.Trim('/') != "resto/api/licence/info" || request.HttpMethod != "GET")
                return (404, "text/plain", "not found");
            var module = request.QueryString["moduleId"];
            if (string.IsNullOrEmpty(module))
                return (400, "text/plain", "moduleId required");
            lock (Licences)
                return (200, "text/plain", (Licences.TryGetValue(module, out var count) ? count : 0).ToString());
        }
    }
}
