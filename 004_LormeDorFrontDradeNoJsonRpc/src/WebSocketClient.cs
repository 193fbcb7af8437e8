/*
 * Keeps one WebSocket connection to the configured DradeNo address and answers JSON-RPC requests
 * that arrive over it. The constructor builds the socket and starts a background loop that
 * reconnects whenever the socket is missing or dead. Incoming text that contains "method" runs
 * through JsonRpcProcessor, and the response is sent back. A response that carries the
 * EntityAlreadyInUseException marker is not sent; the request goes to the plugin's file cache
 * instead and is retried after the next normal response. Sends pass through one lock and are
 * dropped while the socket is not connected.
 */
using AustinHarris.JsonRpc;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp;

namespace LormeDor.Front.DradeNo.JsonRpc
{
    internal class WebSocketClient
    {
        /// <summary>
        /// Lazy singleton: creation is guarded by _instanceLock, so callers arriving at the same
        /// time get one client.
        /// </summary>
        private static WebSocketClient _instance;
        private static readonly object _instanceLock = new object();

        /// <summary>
        /// Replaced by InitWebSocket and set to null by the close handler, so readers must allow
        /// for null.
        /// </summary>
        private WebSocketSharp.WebSocket ws;

        private CancellationTokenSource _cts;
        private Task _connectionLoopTask;

        /// <summary>
        /// False after a close, because the close handler clears ws.
        /// </summary>
        public bool IsConnected =>
            ws != null && ws.IsAlive;

        /// <summary>
        /// _connectLock serialises connecting, rebuilding and the close handler's null-out;
        /// _sendLock serialises sends.
        /// </summary>
        private readonly object _connectLock = new object();
        private readonly object _sendLock = new object();

        /// <summary>
        /// Read once per instance, so changing the setting does not affect a client that already
        /// exists.
        /// </summary>
        public readonly string url = Properties.AppSettings.Default.Adress;

        public WebSocketClient()
        {
            // The socket exists before the loop starts, so the loop can connect on its first pass.
            InitWebSocket();
            StartConnectionLoop();
            PluginContext.Log.Info("WebSocketClient initialized");
        }

        public static WebSocketClient GetInstance()
        {
            lock (_instanceLock)
            {
                if (_instance == null)
                {
                    _instance = new WebSocketClient();
                }
            }

            return _instance;
        }

        public bool SendFailedReserves(string requestBody)
        {
            Guid guid = Guid.NewGuid();
            // Blocks on the processor's task and replays the stored request locally as if it had
            // just arrived.
            string strResponse = JsonRpcProcessor.Process(requestBody, guid, null).Result.ToString();
            // Returns true whenever the marker is absent, even when SafeSend skipped the send
            // because the socket was down, so the caller drops the entry in that case too.
            if (!strResponse.Contains("EntityAlreadyInUseException catched"))
            {
                byte[] response = Encoding.UTF8.GetBytes(strResponse);
                SafeSend(response);
                PluginContext.Log.Info($"\n ************************************** \n IIKO=>DRADENO : \n ************************************** \n " + strResponse + "\n ************************************** \n ");
                return true;
            }

            return false;
        }

        public void CheckFailedRequests()
        {
            // Iterates over a copy because entries that succeed are removed; entries that still
            // hit the marker stay for the next retry.
            foreach (var reserve in DradeNoPlugin.FailedUpdateReserveCache.Cache.List.ToArray())
            {
                if (SendFailedReserves(reserve.RequestBody))
                {
                    DradeNoPlugin.FailedUpdateReserveCache.Cache.Remove(reserve);
                }
            }
        }

        public void SendAndLog(string methodName, string requestBody)
        {
            // Exceptions are logged and not rethrown, so callers get no sign of a failed send.
            try
            {
                PluginContext.Log.Info($"\n ************************************** \n IIKO=>DRADENO { methodName }: \n { requestBody } \n ************************************** \n ");
                SafeSend(Encoding.UTF8.GetBytes(requestBody));
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message);
            }
        }

        public void OnMessageHandler(object sender, MessageEventArgs e)
        {
            try
            {
                // A fresh Guid is generated for each message and passed to the processor.
                Guid guid = Guid.NewGuid();

                // Requests are recognised by a substring test on the raw text, not by parsing
                // JSON: anything containing "method" is processed, and anything else is only
                // logged.
                if (e.Data.Contains("method"))
                {
                    // GetCurrentTime requests and their responses are kept out of the log.
                    if (!e.Data.Contains("GetCurrentTime"))
                    {
                        PluginContext.Log.Info($"\n ************************************** \n DRADENO=>IIKO : \n ************************************** \n " + e.Data + "\n ************************************** \n ");
                    }
                    string strResponse = JsonRpcProcessor.Process(e.Data, guid, null).Result.ToString();
                    if (!strResponse.Contains("EntityAlreadyInUseException catched"))
                    {
                        byte[] response = Encoding.UTF8.GetBytes(strResponse);
                        SafeSend(response);
                        if (!e.Data.Contains("GetCurrentTime"))
                        {
                            PluginContext.Log.Info($"\n ************************************** \n IIKO=>DRADENO : \n ************************************** \n " + strResponse + "\n ************************************** \n ");
                        }

                        // Failed requests are retried only after a normal response, so retries
                        // happen only while new requests keep arriving.
                        CheckFailedRequests();
                    }
                    else
                    {
                        // The request is stored without an answer so it can be retried later.
                        AddFailedRequestToCache(e.Data);
                    }
                }
                else
                {
                    PluginContext.Log.Info($"\n ************************************** \n DRADENO=>IIKO : \n ************************************** \n " + e.Data + "\n ************************************** \n ");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"OnMessage error: {ex}");
            }
        }

        public void OnErrorHandler(object sender, ErrorEventArgs e)
        {
            PluginContext.Log.Error($"WebSocket Error " + e.Message);
        }

        private void AddFailedRequestToCache(string resquestBody)
        {
            DradeNoPlugin.FailedUpdateReserveCache.Cache.Add(new Cache.DTOs.FailedUpdateReserveCacheData
            {
                RequestBody = resquestBody
            });
        }

        private void SafeConnect()
        {
            lock (_connectLock)
            {
                // Rebuilds a socket that the close handler cleared; this runs under the same lock
                // that handler takes.
                if (ws == null)
                {
                    InitWebSocket();
                }

                if (ws.ReadyState == WebSocketState.Open)
                {
                    return;
                }

                try
                {
                    // Connect failures are caught here, so they leave IsConnected false without
                    // reaching the loop's catch.
                    ws.Connect();
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"Connect error: {ex}");
                }
            }
        }

        private void SafeSend(byte[] data)
        {
            // Data sent while disconnected is dropped after a warning and not queued.
            if (!IsConnected)
            {
                PluginContext.Log.Warn("Send skipped: socket not connected");
                return;
            }

            lock (_sendLock)
            {
                if (ws.ReadyState == WebSocketState.Open)
                {
                    ws.Send(data);
                }
            }
        }

        private void InitWebSocket()
        {
            // Each new socket gets its own handlers; the close handler nulls ws so that the next
            // SafeConnect builds a fresh one.
            ws = new WebSocketSharp.WebSocket(url);
            ws.OnMessage += OnMessageHandler;
            ws.OnError += OnErrorHandler;
            ws.OnClose += (s, e) =>
            {
                PluginContext.Log.Warn($"WebSocket closed: {e.Reason}");
                lock (_connectLock)
                {
                    ws = null;
                }
            };
        }

        private void StartConnectionLoop()
        {
            _cts = new CancellationTokenSource();
            _connectionLoopTask = Task.Run(async () =>
            {
                // Worked delay: it starts at 10 s, and each exception that escapes a pass doubles
                // it, 10 to 20 to 30, capped at 30 s. A successful connect resets it to 10 s,
                // while a plain failed connect leaves it unchanged because SafeConnect catches its
                // own errors.
                int delay = 10_000;
                while (!_cts.Token.IsCancellationRequested)
                {
                    try
                    {
                        if (!IsConnected)
                        {
                            PluginContext.Log.Info($"Connecting to {url}...");
                            SafeConnect();
                            if (IsConnected)
                            {
                                PluginContext.Log.Info("WebSocket connected");
                                delay = 10_000;
                            }
                            else
                            {
                                PluginContext.Log.Warn("Connect failed");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Error($"Connection loop error: {ex}");
                        delay = Math.Min(delay * 2, 30_000);
                    }
                    // Cancelling the token ends this delay with an exception, which ends the loop
                    // task.
                    await Task.Delay(delay, _cts.Token);
                }
            }, _cts.Token);
        }
    }
}
