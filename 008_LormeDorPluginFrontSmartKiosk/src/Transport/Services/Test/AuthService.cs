/*
 * Test JSON-RPC authentication for kiosk terminals. GenerateTempCode stores a four-digit code in
 * RPCServer.TempCodes with an expiry 15 minutes ahead. Register consumes that code and reads the
 * Hostname and MAC headers from the caller's websocket context. It then returns the config id
 * already stored for that MAC, or creates a new config. Authorize validates the reported working
 * states and binds the connection to a registered config through RPCServer.TryAuthorizeConnection.
 * A terminal therefore needs a code first, then Register, then Authorize.
 */
using Resto.Front.Api;
using System.Net.WebSockets;

using AustinHarris.JsonRpc;
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces;
using System;
using System.Security.Cryptography;
using LormeDor.Plugin.Back.SmartKiosk.Enums;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using LormeDor.Plugin.Front.SmartKiosk.Services;

namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Test
{
    public class AuthService : JsonRpcService, IAuthService, ITestService
    {
        public bool TestDataInitiated { get; set; }
        /// <summary>
        /// Cryptographic generator used only by NextInt; it is shared by every code this instance
        /// generates.
        /// </summary>
        private readonly RandomNumberGenerator rand = RandomNumberGenerator.Create();
        /// <summary>
        /// Lock target that lets only one Authorize call on this instance run at a time.
        /// </summary>
        private readonly object _syncTerminalInOneThread = new object();

        public void InitTestData()
        {
        }

        [JsonRpcMethod]
        public string GenerateTempCode()
        {
            // Expiry uses local time, matching the DateTime.Now comparison in Register.
            var d = DateTime.Now.AddMinutes(15);
            var code = GenerateCode();

            // With only 10000 possible codes, a repeat overwrites the existing entry's expiry, so
            // two callers can end up holding the same code.
            if (RPCServer.TempCodes.ContainsKey(code))
                RPCServer.TempCodes[code] = d;
            else
                RPCServer.TempCodes.Add(code, d);

            return code;
        }

        [JsonRpcMethod]
        public Guid Register(string code)
        {
            if (code == null)
                throw new JsonRpcException(-32602, "Invalid params", "TempCode is null");

            // The JSON-RPC context value is the connection id, which is the key into
            // RPCServer.Clients.
            var connectionId = (Guid)JsonRpcContext.Current().Value;

            Tuple<HttpListenerWebSocketContext, Guid?> connectionData;
            if (!RPCServer.Clients.TryGetValue(connectionId, out connectionData))
                throw new JsonRpcException(-32603, "Internal error", "connectionId doesn`t exist");

            var context = connectionData.Item1;

            var hostname = context.Headers.Get("Hostname");
            if (hostname == null)
                throw new JsonRpcException(-32602, "Invalid params", "Hostname is null");
            var mac = context.Headers.Get("MAC");
            if (mac == null)
                throw new JsonRpcException(-32602, "Invalid params", "MAC is null");

            PluginContext.Log.Info($"Hostname: {hostname}");
            PluginContext.Log.Info($"MAC: {mac}");

            // The code is looked up only after both headers pass, so a request with missing
            // headers does not consume it.
            if (!RPCServer.TempCodes.ContainsKey(code))
                throw new JsonRpcException(-32602, "Invalid params", "TempCode is invalid");

            var expirationTime = RPCServer.TempCodes[code];
            // The code is removed before the expiry check, so an outdated code is also discarded;
            // each code works for at most one Register call.
            RPCServer.TempCodes.Remove(code);

            if (expirationTime < DateTime.Now)
                throw new JsonRpcException(-32602, "Invalid params", "TempCode is outdated");

            // Registering again from the same MAC returns the existing id instead of creating a
            // second config.
            var config = ConfigStorage.GetConfigByMac(mac);
            if (config != null)
            {
                return config.Id;
            }

            return ConfigStorage.CreateNew(mac, hostname);
        }

        [JsonRpcMethod]
        public AuthResponse Authorize(Guid sstId, WorkingState[] states, string version)
        {

            lock (_syncTerminalInOneThread)
            {
                PluginContext.Log.Info($"SST version: {version}");
                // Enum.IsDefined rejects numeric values that have no named WorkingState member,
                // which an enum parameter would otherwise accept.
                foreach (var state in states)
                    if (!Enum.IsDefined(typeof(WorkingState), state))
                        throw new JsonRpcException(-32602, "Invalid params", String.Format("State {0} is not defined", state));

                var connectionId = (Guid)JsonRpcContext.Current().Value;

                Tuple<HttpListenerWebSocketContext, Guid?> connectionData;
                if (!RPCServer.Clients.TryGetValue(connectionId, out connectionData))
                    throw new JsonRpcException(-32603, "Internal error", "connectionId doesn`t exist");

                var context = connectionData.Item1;

                var hostname = context.Headers.Get("Hostname");

                if (hostname == null)
                    throw new JsonRpcException(-32602, "Invalid params", "Hostname is null");
                var mac = context.Headers.Get("MAC");
                if (mac == null)
                    throw new JsonRpcException(-32602, "Invalid params", "MAC is null");

                // A null result means no config matches this sstId and MAC, and the caller gets
                // "SST is not registered".
                var config = RPCServer.TryAuthorizeConnection(connectionId, sstId, mac, states);
                if (config == null)
                    throw new JsonRpcException(-32602, "Invalid params", "SST is not registered");

                // The return value of CheckAuthorization is not used here.
                RPCServer.CheckAuthorization(connectionId);
                var openSessions = PluginContext.Operations.IsAllCafeSessionsOpen();
                // WorkingMode is always Table, whatever states the terminal reported.
                return new AuthResponse { SessionState = openSessions, WorkingMode = WorkingState.Table };
            }
        }

        /// <summary>
        /// Только 10000 различных вариантов по 4 символа
        /// </summary>
        private string GenerateCode()
        {
            // NextInt returns a value from 0 to 9999.
            var temp = NextInt(10000);
            var s = temp > 0 ? temp.ToString() : (-1 * temp).ToString();
            if (s.Length <= 4)
            {
                // Left-pads with zeros to four characters, e.g. 42 gives "0042" and 0 gives
                // "0000".
                var res = string.Empty;
                for (var i = 4 - s.Length; i > 0; i--)
                    res += "0";
                res += s;
                return res;
            }

            return s.Substring(s.Length - 4, 4);
        }

        private int NextInt(int maxExclusive)
        {
            var bytes = new byte[4];
            // Rejection sampling: limit is the largest multiple of maxExclusive that fits in a
            // uint, so the modulo below is unbiased. For 10000, uint.MaxValue % 10000 is 7295, so
            // limit is 4294960000 and any draw at or above it is redrawn.
            var limit = uint.MaxValue - (uint.MaxValue % (uint)maxExclusive);
            uint value;
            do
            {
                rand.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            } while (value >= limit);
            // The result lies in [0, maxExclusive); a maxExclusive of 0 would throw
            // DivideByZeroException at the modulo.
            return (int)(value % (uint)maxExclusive);
        }
    }
}
