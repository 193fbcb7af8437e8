// Stand-in for the Sentry server that the licence check (020 LormeDor.RavenLicensing) and the error reports send
// events to: POST /api/<project>/store/ with an X-Sentry-Auth header, over HTTPS (the licence check builds an
// https:// DSN; a self-signed certificate for 127.0.0.1 is made at start) or plain HTTP on the same port.
// It knows no project keys, so every event with a key is refused with 401 (the licence check then raises
// LicenseExpired); a request without a key gets 400, another path 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Servers.Sentry
{
    public class SentryServer : IStandInServer
    {
        private TcpListener listener;
        private X509Certificate2 certificate;

        public string Name => "sentry";

        public void Start(int port)
        {
            certificate = MakeCertificate();
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    var first = new byte[1];
                    // A TLS connection starts with a handshake record (0x16).
                    if (client.Client.Receive(first, SocketFlags.Peek) == 1 && first[0] == 0x16)
                    {
                        var ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                        stream = ssl;
                    }
                    var (requestLine, headers) = ReadHead(stream);
                    if (headers.TryGetValue("content-length", out var length))
                        ReadBytes(stream, int.Parse(length));
                    var parts = requestLine.Split(' ');
                    headers.TryGetValue("x-sentry-auth", out var auth);
                    var key = Regex.Match(auth ?? "", @"sentry_key=([^,\s]+)").Groups[1].Value;
                    int status;
                    string error;
                    if (parts.Length < 2 || parts[0] != "POST" || !Regex.IsMatch(parts[1], @"/api/[^/]+/store/?$"))
                    { status = 404; error = "Not found"; }
                    else if (key.Length == 0)
                    { status = 400; error = "Missing api key"; }
                    else
                    { status = 401; error = "Invalid api key"; }
                    Console.WriteLine($"[sentry] {requestLine} key={key} -> {status}");
                    var body = "{\"error\":\"" + error + "\"}";
                    var answer = Encoding.UTF8.GetBytes($"HTTP/1.1 {status} {(HttpStatusCode)status}\r\nContent-Type: application/json\r\n"
                        + $"X-Sentry-Error: {error}\r\nContent-Length: {Encoding.UTF8.GetByteCount(body)}\r\nConnection: close\r\n\r\n{body}");
                    stream.Write(answer, 0, answer.Length);
                    stream.Flush();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[sentry] " + ex.Message);
                }
            }
        }

        private static (string, Dictionary<string, string>) ReadHead(Stream stream)
        {
            var head = new List<byte>();
            while (head.Count < 4 || !(head[head.Count - 4] == '\r' && head[head.Count - 3] == '\n' && head[head.Count - 2] == '\r' && head[head.Count - 1] == '\n'))
            {
                var b = stream.ReadByte();
                if (b < 0) throw new IOException("connection closed in the request head");
                head.Add((byte)b);
            }
            var lines = Encoding.UTF8.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var headers = new Dictionary<string, string>();
            for (var i = 1; i < lines.Length; i++)
            {
                var colon = lines[i].IndexOf(':');
                if (colon > 0) headers[lines[i].Substring(0, colon).Trim().ToLowerInvariant()] = lines[i].Substring(colon + 1).Trim();
            }
            return (lines[0], headers);
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) <= 0) throw new IOException("connection closed in the request body");
            return buffer;
        }

        /// <summary>A self-signed certificate for 127.0.0.1, made with Mono.Security (Mono lacks CertificateRequest).</summary>
        private static X509Certificate2 MakeCertificate()
        {
            // Mono.Security writes a private key part that starts with a zero byte with a needless leading zero, and btls then
            // fails the handshake (about one key in 64), so such a key is made again.
            RSACryptoServiceProvider key;
            RSAParameters parts;
            do
                parts = (key = new RSACryptoServiceProvider(2048)).ExportParameters(true);
            while (Array.Exists(new[] { parts.D, parts.DP, parts.DQ, parts.InverseQ }, part => part[0] == 0));
            var builder = new Mono.Security.X509.X509CertificateBuilder(3)
            {
                SerialNumber = Guid.NewGuid().ToByteArray(), IssuerName = "CN=127.0.0.1", SubjectName = "CN=127.0.0.1",
                NotBefore = DateTime.UtcNow.AddDays(-1), NotAfter = DateTime.UtcNow.AddYears(1), SubjectPublicKey = key, Hash = "SHA256"
            };
            builder.SerialNumber[0] &= 0x7f;
            var pfx = new Mono.Security.X509.PKCS12 { Password = "stand-in" };
            pfx.AddCertificate(new Mono.Security.X509.X509Certificate(builder.Sign(key)));
            pfx.AddPkcs8ShroudedKeyBag(key);
            return new X509Certificate2(pfx.GetBytes(), "stand-in");
        }

        public void Dispose()
        {
            listener?.Stop();
        }
    }
}
