// Stand-in for SharpRaven's RavenClient (the SharpRaven library is not served): sends an event over HTTP to the
// Sentry store endpoint the DSN names (scheme://key[:secret]@host[:port]/[path/]project) and hands failures to
// ErrorOnCapture (a self-signed certificate is accepted on 127.0.0.1 only, where the Sentry stand-in runs). Written from the calls in this repository only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using Newtonsoft.Json;
using SharpRaven.Data;

namespace SharpRaven
{
    public class RavenClient
    {
        private readonly Uri storeUri;
        private readonly string publicKey;
        private readonly string secretKey;
        private readonly List<Breadcrumb> trails = new List<Breadcrumb>();

        public RavenClient(string dsn)
        {
            if (!Uri.TryCreate(dsn, UriKind.Absolute, out var uri) || string.IsNullOrEmpty(uri.UserInfo))
                throw new ArgumentException("Invalid DSN: " + dsn, nameof(dsn));
            var path = uri.AbsolutePath.TrimEnd('/');
            var cut = path.LastIndexOf('/');
            var project = path.Substring(cut + 1);
            if (project.Length == 0)
                throw new ArgumentException("Invalid DSN, no project id: " + dsn, nameof(dsn));
            var keys = uri.UserInfo.Split(':');
            publicKey = Uri.UnescapeDataString(keys[0]);
            secretKey = keys.Length > 1 ? Uri.UnescapeDataString(keys[1]) : null;
            storeUri = new Uri($"{uri.Scheme}://{uri.Host}:{uri.Port}{path.Substring(0, cut)}/api/{project}/store/");
        }

        public Action<Exception> ErrorOnCapture { get; set; }

        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(5);

        public string Release { get; set; }

        public void AddTrail(Breadcrumb breadcrumb)
        {
            lock (trails) trails.Add(breadcrumb);
        }

        public void RestartTrails()
        {
            lock (trails) trails.Clear();
        }

        /// <summary>Sends the event; returns its id, or null when sending failed (the failure goes to ErrorOnCapture).</summary>
        public string Capture(SentryEvent @event)
        {
            var id = Guid.NewGuid().ToString("N");
            try
            {
                Breadcrumb[] crumbs;
                lock (trails) crumbs = trails.ToArray();
                var body = JsonConvert.SerializeObject(new
                {
                    event_id = id,
                    timestamp = DateTime.UtcNow.ToString("s"),
                    level = @event.Level.ToString().ToLowerInvariant(),
                    platform = "csharp",
                    release = Release,
                    message = @event.Message,
                    exception = @event.Exception == null ? null : new
                    {
                        values = new[] { new { type = @event.Exception.GetType().FullName, value = @event.Exception.Message, stacktrace = @event.Exception.StackTrace } }
                    },
                    breadcrumbs = crumbs.Length == 0 ? null : new
                    {
                        values = crumbs.Select(b => new { timestamp = b.Timestamp.ToString("s"), category = b.Category, message = b.Message, level = b.Level.ToString().ToLowerInvariant() })
                    }
                }, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                var request = (HttpWebRequest)WebRequest.Create(storeUri);
                request.Method = "POST";
                request.ContentType = "application/json";
                // The Sentry stand-in on 127.0.0.1 has a self-signed certificate; other hosts are checked as usual.
                request.ServerCertificateValidationCallback = (s, c, chain, errors) => errors == SslPolicyErrors.None || storeUri.IsLoopback;
                request.Timeout = request.ReadWriteTimeout = (int)Timeout.TotalMilliseconds;
                request.Headers["X-Sentry-Auth"] = "Sentry sentry_version=7, sentry_client=SharpRaven-standin, sentry_timestamp="
                    + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ", sentry_key=" + publicKey
                    + (secretKey == null ? "" : ", sentry_secret=" + secretKey);
                var bytes = Encoding.UTF8.GetBytes(body);
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var answer = reader.ReadToEnd();
                    try { return (string)Newtonsoft.Json.Linq.JObject.Parse(answer)["id"] ?? id; }
                    catch (JsonException) { return id; }
                }
            }
            catch (Exception ex)
            {
                if (ErrorOnCapture != null)
                    ErrorOnCapture(ex);
                else
                    Console.Error.WriteLine("[SharpRaven] " + ex.Message);
                return null;
            }
        }
    }
}
