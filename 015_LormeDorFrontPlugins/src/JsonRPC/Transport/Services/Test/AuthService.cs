/*
 * Implements the pairing and login handshake for screen clients. GenerateTempCode issues a
 * four-digit code that lives 15 minutes in the shared RPCServer.TempCodes table. Register consumes
 * such a code from a connection whose WebSocket headers carry Hostname and MAC, and returns the
 * config id for that MAC, creating one if needed. Authorize then binds a connection to that id
 * through RPCServer.TryAuthorizeConnection. Connections are looked up in RPCServer.Clients by the
 * Guid in the JSON-RPC context.
 */
using System;
using System.Net.WebSockets;
using System.Security.Cryptography;
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugins.JsonRPC.Transport.Services.Interfaces;
using LormeDor.SST.Data.DTO;
using LormeDor.SST.Plugins.Back.Enums;
using LormeDor.Front.Plugins.RPC.JSON.Socket;
using LormeDor.Front.Plugins.JsonRPC.Services;
using Resto.Front.Api;
using LormeDor.Front.Plugins.JsonRPC.DTO;

namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services.Test
{
    public class AuthService : JsonRpcService, IAuthService, ITestService
    {
        public bool TestDataInitiated { get; set; }
        
        public void InitTestData(){}
        
        /// <summary>
        /// Генерация временного кода для ввода пользователем
        /// </summary>
        [JsonRpcMethod()]
        public string GenerateTempCode() {
            var expDate = DateTime.Now.AddMinutes(15);
            var code = GenerateCode();
            
            // A code that is already present, even one held by another client, does not fail; its
            // expiry is moved to 15 minutes from now.
            if (RPCServer.TempCodes.ContainsKey(code)) {
                RPCServer.TempCodes[code] = expDate;
            } else {
                RPCServer.TempCodes.Add(code, expDate);
            }
            return code;
        }
        
        /// <summary>
        /// Регистрация клийента в smart-stocklist 
        /// </summary>
        [JsonRpcMethod()]
        public Guid Register(string code) {
            if (code == null)
                throw new JsonRpcException(-32602, "Invalid params", "TempCode is null");

            var connectionId = (Guid)JsonRpcContext.Current().Value;
            if (!RPCServer.Clients.TryGetValue(connectionId, out var client))
                throw new JsonRpcException(-32603, "Internal error", "connectionId doesn`t exist");
            
            // Item1 of the client tuple is the WebSocket context whose handshake headers identify
            // the device.
            HttpListenerWebSocketContext context = client.Item1;
            var hostname = context.Headers.Get("Hostname");
            if (hostname == null)
                throw new JsonRpcException(-32602, "Invalid params", "Hostname is null");
            var mac = context.Headers.Get("MAC");
            if (mac == null)
                throw new JsonRpcException(-32602, "Invalid params", "MAC is null");

            PluginContext.Log.Info($"Hostname: {hostname}");
            PluginContext.Log.Info($"MAC: {mac}");

            // The header checks run before the code is touched, so a request missing Hostname or
            // MAC leaves the code usable.
            if (!RPCServer.TempCodes.ContainsKey(code))
                throw new JsonRpcException(-32602, "Invalid params", "TempCode is invalid");

            var date = RPCServer.TempCodes[code];
            // The code is removed before its expiry is checked, so each code works at most once,
            // and an expired code is also discarded by the failing attempt.
            RPCServer.TempCodes.Remove(code);

            if (date < DateTime.Now)
                throw new JsonRpcException(-32602, "Invalid params", "TempCode is outdated");
            
            // A MAC that already has a config reuses its id, so registering the same device again
            // does not create a second config.
            var cfg = ConfigStorage.GetConfigByMac(mac);
            if (cfg == null) {
                return ConfigStorage.CreateNew(mac, hostname);
            } else {
                return cfg.Id;
            }
        }
        
        /// <summary>
        /// Авторизация клиента в режим работы с экраном
        /// </summary>
        [JsonRpcMethod()]
        public AuthResponse Authorize(Guid sstId, WorkingState[] states, string version) {
            PluginContext.Log.Info($"SST version: {version}");
            // Rejects numeric values sent for states that have no named WorkingState member, e.g.
            // an integer outside the enum.
            foreach (var state in states)
                if (!Enum.IsDefined(typeof(WorkingState), state))
                    throw new JsonRpcException(-32602, "Invalid params", $"State {state} is not defined");

            var connectionId = (Guid)JsonRpcContext.Current().Value;

            if (!RPCServer.Clients.TryGetValue(connectionId, out var client))
                throw new JsonRpcException(-32603, "Internal error", "connectionId doesn`t exist");

            HttpListenerWebSocketContext context = client.Item1;
            
            var hostname = context.Headers.Get("Hostname");
            if (hostname == null)
                throw new JsonRpcException(-32602, "Invalid params", "Hostname is null");

            var mac = context.Headers.Get("MAC");
            if (mac == null)
                throw new JsonRpcException(-32602, "Invalid params", "MAC is null");

            var result = RPCServer.TryAuthorizeConnection(connectionId, sstId, mac, states);
            if (result == null)
                throw new JsonRpcException(-32602, "Invalid params", "SST is not registered");

            var maybeId = RPCServer.CheckAuthorization(connectionId);
            
            var sessionStatus = PluginContext.Operations.IsAllCafeSessionsOpen();
            
            // The response reports whether all cafe sessions are open, while the working mode is
            // fixed at ScreenPayment whatever states were requested.
            return new AuthResponse{ 
                SessionState = sessionStatus,
                WorkingMode = WorkingState.ScreenPayment
            };
        }

        private readonly RandomNumberGenerator rand = RandomNumberGenerator.Create();
        
        /// <summary>
        /// Генерация кода на 4 цифры
        /// </summary>
        private string GenerateCode() {
            var bytes = new byte[4];
            rand.GetBytes(bytes);
            var randomNumber = (int)(BitConverter.ToUInt32(bytes, 0) % 10000);
            // randomNumber is the unsigned value modulo 10000, so it lies in 0..9999; 0 gives "0"
            // through the second branch.
            var output = randomNumber > 0 ? randomNumber.ToString() : (-1 * randomNumber).ToString();
            // Left-pads to four digits, e.g. 42 becomes "0042" and 0 becomes "0000".
            if (output.Length <= 4) {
                var zeroes = string.Empty;
                for (var i = 4 - output.Length; i > 0; i--) {
                    zeroes += "0";
                }
                return zeroes + output;
            } else {
                return output.Substring(output.Length - 4, 4);
            }
        }
    }
}
