// Stand-in for the "order ready" SMS reminder service (not the real one) at the SmartKiosk plugin's ApiEndPoint:
//   POST /reminders/orderReady {order_id, phone} -> 200 {id, order_id, phone, status}; GET /reminders -> the list.
// A phone that is not +digits (10-15) is refused with 422. Reminders are kept in memory.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Servers.SmartKiosk
{
    public class RemindersServer : IStandInServer
    {
        private HttpListener _listener;
        public ConcurrentQueue<JObject> Reminders { get; } = new ConcurrentQueue<JObject>();

        public string Name => "reminders";

        public void Start(int port)
        {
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
                catch (Exception e) { Reply(context, 400, new JObject { ["error"] = e.Message }); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.TrimEnd('/');
            if (context.Request.HttpMethod == "GET" && path == "/reminders")
            {
                Reply(context, 200, new JObject { ["reminders"] = new JArray(Reminders.ToArray()) });
                return;
            }
            if (context.Request.HttpMethod != "POST" || path != "/reminders/orderReady")
            {
                Reply(context, 404, new JObject { ["error"] = "not found" });
                return;
            }
            var body = JObject.Parse(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
            var orderId = (Guid?)body["order_id"] ?? throw new ArgumentException("order_id is missing");
            var phone = (string)body["phone"];
            if (phone == null || !Regex.IsMatch(phone, @"^\+\d{10,15}$"))
            {
                Reply(context, 422, new JObject { ["error"] = $"invalid phone {phone}" });
                return;
            }
            var reminder = new JObject { ["id"] = Reminders.Count + 1, ["order_id"] = orderId, ["phone"] = phone, ["status"] = "scheduled" };
            Reminders.Enqueue(reminder);
            Console.WriteLine($"[reminders] order {orderId} ready -> SMS to {phone}");
            Reply(context, 200, reminder);
        }

        private static void Reply(HttpListenerContext context, int status, JObject body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose() => _listener?.Close();
    }
}
