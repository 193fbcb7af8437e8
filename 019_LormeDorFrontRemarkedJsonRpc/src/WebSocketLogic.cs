/*
 * Keeps one WebSocketSharp client connected to the reserve service address from plugin settings.
 * Incoming text containing "method" is treated as a JSON-RPC request: JsonRpcProcessor handles it
 * and the reply is sent back. Other text containing "result" is queued in
 * RemarkedPlugin.CallBackDataList under its lock for other code to read. A timer checks the link
 * and reconnects. If that check throws, the restart is left to RemarkedPlugin.RestartWs.
 */
using System;
using System.Text;
using System.Threading;
using AustinHarris.JsonRpc;
using Resto.Front.Api;
using WebSocketSharp;
using WebSocketSharp.Net;
using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;


namespace LormeDor.Front.Remarked.JsonRpc
{
    internal class WebSocketLogic
    {
        /// <summary>
        /// Field initializers run on construction, so plugin settings must be loaded before
        /// GetInstance or GetNewInstance is called.
        /// </summary>
        private readonly string _url = RemarkedPlugin.CurrentPluginSettings.Reserve.WsAddress;
        /// <summary>
        /// ReconnectTime is in seconds; 30 becomes 30000 ms.
        /// </summary>
        private readonly int _timerCallBackTimeOut = RemarkedPlugin.CurrentPluginSettings.Reserve.ReconnectTime * 1000; 

        public static WebSocketLogic Instance;

        public readonly WebSocket WebSocket;

        /// <summary>
        /// Static, so each construction replaces it; GetNewInstance disposes the current one first.
        /// </summary>
        private static Timer _checkConnection;

        private WebSocketLogic()
        {
            // The first check runs after 120000 ms (two minutes), then repeats every
            // _timerCallBackTimeOut ms.
            _checkConnection = new Timer(ConnectionCheck, null, 120000, _timerCallBackTimeOut);
            
            WebSocket = new WebSocket(_url);

            StartWs();
            PluginContext.Log.Info("WebSocketLogic instance constructed");
        }

        /// <summary>
        /// Builds the instance on the first call and returns that same object afterwards.
        /// </summary>
        public static WebSocketLogic GetInstance()
        {
            if (Instance == null)
            {
                Instance = new WebSocketLogic();
            }

            return Instance;
        }
        
        /// <summary>
        /// Closes the current socket and stops its timer before building and connecting a fresh
        /// instance.
        /// </summary>
        public static WebSocketLogic GetNewInstance()
        {
            if (Instance != null)
            {
                Instance.WebSocket.Close();
                _checkConnection.Dispose();
            }

            Instance = new WebSocketLogic();
            return Instance;
        }

        public void StartWs()
        {
            try
            {
                WebSocket.Connect();
                WebSocket.OnMessage += (sender, e) =>
                {
                    // A new Guid per message is passed to JsonRpcProcessor.Process as its context
                    // argument.
                    var callBackGuid = Guid.NewGuid();
                    // The split is a plain substring test on the raw text: any message with
                    // "method" anywhere is processed as a request.
                    if (e.Data.Contains("method"))
                    {
                        PluginContext.Log.Info("\n ************************************** \n " +
                                         "remarked => IIKO : \n ************************************** \n "
                                         + e.Data + "\n ************************************** \n ");
                        
                        // .Result blocks this handler until processing finishes, so the reply is
                        // built before anything is sent.
                        var remarkedResponse = JsonRpcProcessor.Process(e.Data, callBackGuid).Result;
                        byte[] bytes = Encoding.UTF8.GetBytes(remarkedResponse);

                        PluginContext.Log.Info("\n ************************************** \n " +
                                         "IIKO=> remarked : \n ************************************** \n "
                                         + remarkedResponse + "\n ************************************** \n ");

                        // If the socket closed during processing, the reply is dropped rather than
                        // sent.
                        if (WebSocket.ReadyState == WebSocketState.Open)
                        {
                            WebSocket.Send(bytes);
                        }
                    }
                    else
                    {
                        PluginContext.Log.Info("\n ************************************** \n " +
                                         "remarked => IIKO : \n ************************************** \n "
                                         + e.Data + "\n ************************************** \n ");

                        // For example, {"jsonrpc":"2.0","result":true,"id":"..."} is queued; text
                        // with neither key is only logged.
                        if (e.Data.Contains("result"))
                        {
                            // Takes the same lock object that code reading CallBackDataList uses.
                            lock (RemarkedPlugin.CallBackDataListLocker)
                            {
                                RemarkedPlugin.CallBackDataList.Add(e.Data);
                            }
                        }
                    }
                };
                
                WebSocket.OnError += (sender, e) =>
                {
                    PluginContext.Log.Error("WebSocket error " +e.Message);
                };
                
                // Only logs the outcome; a failed connection is retried later by ConnectionCheck.
                if (WebSocket.IsAlive)
                {
                    PluginContext.Log.Info("Connection successed");
                }
                else
                {
                    PluginContext.Log.Warn($"Couldn't connect to socket {_url}");
                }
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error($"error in WebSocket logic {exception}");
            }
        }

        public void ConnectionCheck(object obj)
        {
            try
            {
                // Reads the socket of the current singleton, not of this object, so after
                // GetNewInstance it checks the new connection.
                WebSocket websocket = WebSocketLogic.Instance.WebSocket;
                
                if (!websocket.IsAlive)
                {
                    PluginContext.Log.Info($"Connection status to websocket: '{this._url}'  = LOST");
                    PluginContext.Log.Info($"Trying to reconnect...");
                    // Reconnects the same WebSocket object, so the handlers attached in StartWs
                    // stay in place.
                    websocket.Connect();
                    
                    if (websocket.IsAlive)
                    {
                        PluginContext.Log.Info("Connection restored!");
                    }
                }
                else
                {
                    PluginContext.Log.Info($"Connection status to websocket: '{this._url}' = OK");
                }
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error($"error in connection recovery {exception}");
                // Any exception during the check hands recovery to RemarkedPlugin.RestartWs.
                RemarkedPlugin.RestartWs();
            }
        }
    }
}
