// Stand-in for the self-service kiosk program (not in this repo; it talks to the cash-desk plugins 015 and 008): it
// connects over WebSocket with the Hostname and MAC headers the plugins read, sends JSON-RPC requests and keeps the
// replies and the notifications the plugin pushes.
using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace KioskClient
{
    public class Kiosk : IDisposable
    {
        private readonly ClientWebSocket _socket = new ClientWebSocket();
        private readonly ConcurrentDictionary<int, TaskCompletionSource<JObject>> _pending = new ConcurrentDictionary<int, TaskCompletionSource<JObject>>();
        private int _nextId;

        /// <summary>Notifications (requests without id) the plugin sent, in order.</summary>
        public BlockingCollection<JObject> Notifications { get; } = new BlockingCollection<JObject>();

        /// <summary>Called with each notification as it comes.</summary>
        public Action<JObject> OnNotification { get; set; }

        public Kiosk(string url, string hostname, string mac)
        {
            if (hostname != null)
                _socket.Options.SetRequestHeader("Hostname", hostname);
            if (mac != null)
                _socket.Options.SetRequestHeader("MAC", mac);
            _socket.ConnectAsync(new Uri(url), CancellationToken.None).Wait(TimeSpan.FromSeconds(10));
            if (_socket.State != WebSocketState.Open)
                throw new InvalidOperationException("could not connect to " + url);
            Task.Run(Receive);
        }

        /// <summary>Sends the request and waits for its reply (the whole JSON-RPC answer: result or error).</summary>
        public JObject Call(string method, object parameters = null, int timeoutSeconds = 30)
        {
            var id = Interlocked.Increment(ref _nextId);
            var reply = new TaskCompletionSource<JObject>();
            _pending[id] = reply;
            var request = new JObject { ["jsonrpc"] = "2.0", ["method"] = method, ["id"] = id };
            if (parameters != null)
                request["params"] = parameters as JToken ?? JToken.FromObject(parameters);
            Send(request.ToString(Formatting.None));
            if (!reply.Task.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
                throw new TimeoutException($"no reply to {method}");
            return reply.Task.Result;
        }

        /// <summary>Waits for the next notification with this method name (others stay queued in order).</summary>
        public JObject WaitNotification(string method, int timeoutSeconds = 30)
        {
            var deadline = DateTime.Now.AddSeconds(timeoutSeconds);
            while (DateTime.Now < deadline)
                if (Notifications.TryTake(out var n, TimeSpan.FromMilliseconds(200)) && (string)n["method"] == method)
                    return n;
            throw new TimeoutException($"no notification {method}");
        }

        private readonly object _sendLock = new object();

        private void Send(string text)
        {
            lock (_sendLock)
                _socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }

        private async Task Receive()
        {
            var buffer = new byte[64 * 1024];
            var text = new StringBuilder();
            try
            {
                while (_socket.State == WebSocketState.Open)
                {
                    var part = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (part.MessageType == WebSocketMessageType.Close)
                        break;
                    text.Append(Encoding.UTF8.GetString(buffer, 0, part.Count));
                    if (!part.EndOfMessage)
                        continue;
                    var message = JObject.Parse(text.ToString());
                    text.Clear();
                    if (message["id"] != null && message["id"].Type != JTokenType.Null && _pending.TryRemove((int)message["id"], out var reply))
                        reply.SetResult(message);
                    else
                    {
                        Notifications.Add(message);
                        OnNotification?.Invoke(message);
                    }
                }
            }
            catch (Exception)
            {
                // The connection ended; pending calls time out.
            }
        }

        public void Dispose()
        {
            try
            {
                _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None).Wait(TimeSpan.FromSeconds(5));
            }
            catch (Exception)
            {
                // Already closed by the plugin.
            }
        }
    }
}
