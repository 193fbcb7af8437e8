/*
 * Sends JSON-RPC 2.0 messages one way over a named pipe on the local machine. One shared client
 * subscribes to the settings event when it is created. When settings arrive, it connects to the
 * configured pipe, waiting up to 10 seconds. Attendance and card calls each build a request with
 * positional params and pass it to one send routine. That routine serializes the request to UTF-8
 * JSON and writes it, first recreating and reconnecting the pipe if it is no longer connected.
 * Failures are logged and shown to the user as an error message instead of being thrown.
 */
using Newtonsoft.Json;
using Resto.Front.Api.V5;
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Text;
using LormeDor.iiko.Front.Biometric.Properties;
using LormeDor.iiko.Front.Biometric.Settings;

namespace LormeDor.iiko.Front.Biometric.AgentContext
{
    public class JsonRpcRequest
    {
        [JsonProperty("method")] public string Method { get; set; }

        [JsonProperty("params")] public List<object> Params { get; set; }

        [JsonProperty("jsonrpc")] public string JsonRpc { get; set; } = "2.0";
    }

    public class ContextClient : IDisposable
    {
        private static readonly ContextClient _instance;

        private NamedPipeClientStream _pipeClient;

        /// <summary>
        /// Kept so the send path can rebuild the stream to the same pipe after a disconnect.
        /// </summary>
        private string _pipeName;

        public static ContextClient Instance => _instance;

        static ContextClient()
        {
            _instance = new ContextClient();
        }

        private ContextClient()
        {
            SettingsLoader.GotSettings += InitPipeClient;
        }

        public void InitPipeClient(SettingsData data)
        {
            try
            {
                _pipeName = data.PipeName;
                _pipeClient = new NamedPipeClientStream(".", data.PipeName, PipeDirection.Out);
                _pipeClient.Connect(10000);
                PluginContext.Log.Info("Pipe connected");
                // Runs only after Connect succeeds, so a timed-out attempt leaves the handler
                // subscribed and the next settings event tries again.
                SettingsLoader.GotSettings -= InitPipeClient;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Couldn`t connect to pipe", e);
                PluginContext.Operations.AddErrorMessage(Resources.CouldNotConnectPipe, "Biometric");
            }
        }

        public void SendAttendance(Guid employeeId, DateTime time)
        {
            // Params are positional, so the receiver gets the employee id first and the time
            // second.
            var list = new List<object> {employeeId, time};
            var request = new JsonRpcRequest
            {
                Method = "Attendance",
                Params = list
            };
            TrySendContextTask(request);
        }

        public void RollCard(string card)
        {
            var list = new List<object> {card};
            var request = new JsonRpcRequest
            {
                Method = "CardRoll",
                Params = list
            };
            TrySendContextTask(request);
        }

        private void TrySendContextTask(JsonRpcRequest request)
        {
            if (_pipeClient.IsConnected)
            {
                try
                {
                    var dataBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
                    _pipeClient.Write(dataBytes, 0, dataBytes.Length);
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error("Couldn`t write to pipe", e);
                    PluginContext.Operations.AddErrorMessage(Resources.CouldNotConnectPipe, "Biometric");
                }
            }
            else
            {
                try
                {
                    // The old stream is disposed and replaced rather than reused, and the new one
                    // gets the same 10-second connect wait before the write.
                    _pipeClient.Dispose();
                    _pipeClient = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out);
                    _pipeClient.Connect(10000);
                    var dataBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
                    _pipeClient.Write(dataBytes, 0, dataBytes.Length);
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error("Couldn`t connect to pipe", e);
                    PluginContext.Operations.AddErrorMessage(Resources.CouldNotConnectPipe, "Biometric");
                }
            }
        }

        public void Dispose()
        {
            // The null checks make this do nothing if no connection was ever created.
            _pipeClient?.Close();
            _pipeClient?.Dispose();
        }
    }
}
