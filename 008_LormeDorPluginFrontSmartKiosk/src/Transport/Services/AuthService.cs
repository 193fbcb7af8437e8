/*
 * Handles the kiosk's JSON-RPC handshake in three steps. GenerateTempCode puts a four-digit
 * pairing code with a 15-minute expiry into the shared RPCServer.TempCodes table, Register trades
 * such a code for a kiosk id, and Authorize checks that id and its configuration before marking
 * the connection authorized. Register and Authorize both find the calling WebSocket through the
 * connection id held in the current JsonRpcContext, and they read its Hostname and MAC handshake
 * headers. Failures reach the client as JsonRpcException codes.
 */
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using LormeDor.Plugin.Back.SmartKiosk.Enums;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using LormeDor.Plugin.Front.SmartKiosk.Services;
using LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces;
using LormeDor.SST.Data.DTO;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using System;
using System.Net.WebSockets;
using System.Reflection;
using System.Security.Cryptography;

namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services
{
    public class AuthService : JsonRpcService, IAuthService
    {
        /// <summary>
        /// Cryptographic generator behind GenerateCode; one instance serves every code this service
        /// issues.
        /// </summary>
        private readonly RandomNumberGenerator rand = RandomNumberGenerator.Create();

        [JsonRpcMethod]
        public String GenerateTempCode()
        {
            // Expiry is in local time, and Register compares it against DateTime.Now, so both
            // sides use the same clock.
            DateTime expired = DateTime.Now.AddMinutes(15);
            string tempCode = GenerateCode();
            // On a collision the table keeps a single entry for the code, and the new 15-minute
            // expiry replaces the old one.
            if (RPCServer.TempCodes.ContainsKey(tempCode))
            {
                //в очень очень редких случаях может быть ошибка, просто чистим tempCode и создаем его заново);
                RPCServer.TempCodes[tempCode] = expired;
            }
            else
            {
                RPCServer.TempCodes.Add(tempCode, expired);
            }
            return tempCode;
        }

        [JsonRpcMethod]
        public Guid Register(string code)
        {
            // Checked before any lookup, so a missing code is reported as invalid params rather
            // than failing in the code table.
            if (code == null)
            {
                throw new JsonRpcException((int)JsonRpcErrorCode.InvalidParams, "Invalid params", "TempCode is null");
            }

            // The RPC context value is the calling socket's connection id; it keys
            // RPCServer.Clients, whose tuple holds the WebSocket context and an optional Guid.
            Guid connectionId = (Guid)JsonRpcContext.Current().Value;
            Tuple<HttpListenerWebSocketContext, Guid?> client;
            bool exist = RPCServer.Clients.TryGetValue(connectionId, out client);
            if (!exist)
            {
                throw new JsonRpcException((int)JsonRpcErrorCode.InternalError, "Internal error", "connectionId doesn`t exist");
            }
            HttpListenerWebSocketContext context = client.Item1;
            // Hostname and MAC come from the WebSocket handshake headers, not from the RPC
            // parameters. Both are required, and the MAC is the key used to find an existing kiosk
            // configuration.
            string hostname = context.Headers.Get("Hostname");
            if (hostname == null)
            {
                throw new JsonRpcException((int)JsonRpcErrorCode.InvalidParams, "Invalid params", "Hostname is null");
            }
            string mac = context.Headers.Get("MAC");
            if (mac == null)
            {
                throw new JsonRpcException((int)JsonRpcErrorCode.InvalidParams, "Invalid params", "MAC is null");
            }

            PluginContext.Log.Info("Hostname: " + hostname);
            PluginContext.Log.Info("MAC: " + mac);

            if (!RPCServer.TempCodes.ContainsKey(code))
            {
                throw new JsonRpcException((int)JsonRpcErrorCode.InvalidParams, "Invalid params", "TempCode is invalid");
            }
            DateTime expired = RPCServer.TempCodes[code];
            // The code is removed before the expiry check, so it is used up even when it is
            // outdated. Each code can be tried once, and a late kiosk must ask for a new one.
            RPCServer.TempCodes.Remove(code);
            if (expired < DateTime.Now)
            {
                throw new JsonRpcException((int)JsonRpcErrorCode.InvalidParams, "Invalid params", "TempCode is outdated");
            }

            // A kiosk already known by its MAC gets its existing id back, so registering again
            // creates no duplicate; otherwise a new config is built from the MAC and hostname.
            SSTConfig existConfig = ConfigStorage.GetConfigByMac(mac);
            if (existConfig == null)
            {
                return ConfigStorage.CreateNew(mac, hostname);
            }

            return existConfig.Id;
        }

        [JsonRpcMethod]
        public AuthResponse Authorize(Guid sstId, WorkingState[] states, string version)
        {
            PluginContext.Log.Info("SST version: " + version);
            PluginContext.Log.Info($"SST id: {sstId}");

            try
            {
                PluginContext.Log.Info($"Acquire one license slot 21016318 for terminal {sstId}");
                // The license slot is taken first, keyed by the kiosk id. An
                // InsufficientLicenseException becomes RPC error -1021 before any connection check
                // runs.
                PluginContext.Licensing.AcquireSlot(21016318, sstId);
            }
            catch (InsufficientLicenseException e)
            {
                PluginContext.Log.Error("An error occured while activating the kiosk license 21016318", e);
                throw new JsonRpcException(-1021, "Authorize error", "An error occured while activating the kiosk license 21016318");
            }

            Guid connectionId = (Guid)JsonRpcContext.Current().Value;
            Tuple<HttpListenerWebSocketContext, Guid?> client;

            // A null or empty client table gives the same internal error as an unknown connection
            // id.
            if (RPCServer.Clients == null || RPCServer.Clients.Count < 1 || !RPCServer.Clients.TryGetValue(connectionId, out client))
            {
                throw new JsonRpcException((int)JsonRpcErrorCode.InternalError, "Internal error", "connectionId doesn`t exist");
            }
            HttpListenerWebSocketContext context = client.Item1;
            string hostname = context.Headers.Get("Hostname");
            if (hostname == null)
            {
                throw new JsonRpcException((int)JsonRpcErrorCode.InvalidParams, "Invalid params", "Hostname is null");
            }

            // A client sending exactly this hostname skips only the MAC match further down; every
            // other check still applies.
            bool isIsolated = hostname == "TestApplication";

            string mac = context.Headers.Get("MAC");
            if (mac == null)
            {
                throw new JsonRpcException((int)JsonRpcErrorCode.InvalidParams, "Invalid params", "MAC is null");
            }
            SSTConfig config;
            // An empty kiosk id skips TryAuthorizeConnection and gets a fresh SSTConfig, which
            // must still pass all the checks below.
            if (sstId == Guid.Empty)
            {
                config = new SSTConfig();                
            }
            else
            {
                config = RPCServer.TryAuthorizeConnection(connectionId, sstId, mac, states);
            }
            

            if (config == null)
            {
                throw new JsonRpcException((int)JsonRpcErrorCode.InvalidParams, "Invalid params", "SST is not registered");
            }

            // At least one of the two order types must be set, and each one that is set must exist
            // in the front. A config with neither gives -32609, and one with an unknown id gives
            // -32610.
            if (config.OrderTypeId == null && config.TakeawayOrderTypeId == null)
            {
                throw new JsonRpcException(-32609, "Order type is not configured", null);
            }

            if (config.OrderTypeId != null && PluginContext.Operations.TryGetOrderTypeById(config.OrderTypeId.Value) == null)
            {
                throw new JsonRpcException(-32610, $"OrderTypeId with id - {config.OrderTypeId.Value} not found", null);
            }

            if (config.TakeawayOrderTypeId != null && PluginContext.Operations.TryGetOrderTypeById(config.TakeawayOrderTypeId.Value) == null)
            {
                throw new JsonRpcException(-32610, $"OrderTypeId with id - {config.TakeawayOrderTypeId.Value} not found", null);
            }

            if (string.IsNullOrEmpty(config.Code))
            {
                throw new JsonRpcException((int)JsonRpcErrorCode.InternalError, "Internal Error", "SST is not configured");
            }

            // The header MAC must equal the MAC stored for this kiosk id, which ties the id to one
            // device.
            if (!isIsolated && mac != config.MAC)
            {
                throw new JsonRpcException((int)JsonRpcErrorCode.InvalidParams, "Invalid params", "The kiosk has been configured with a different MAC.");
            }

            // The kiosk's sale point must be the terminal group this front belongs to; otherwise
            // the call fails with -32604.
            var payrollTerminalGroupId = PluginContext.Operations.GetHostTerminalsGroup().Id;
            if (payrollTerminalGroupId != config.SalePointId)
            {
                throw new JsonRpcException(-32604, "Invalid params", "SST is registered in other Sale Point");
            }

            // Reached only after every check has passed; its return value is not used here.
            RPCServer.CheckAuthorization(connectionId);          

            var areAllSessionsOpen = PluginContext.Operations.IsAllCafeSessionsOpen();

            // The response carries this plugin assembly's version and whether every cafe session
            // is open. It also carries Preorder or Normal, taken from the PreorderMode setting.
            return new AuthResponse(Assembly.GetExecutingAssembly().GetName().Version, areAllSessionsOpen, Properties.Settings.Default.PreorderMode ? WorkingState.Preorder : WorkingState.Normal);
        }

        /// <summary>
        /// Получить случайный четырехзначный код
        /// </summary>
        private String GenerateCode()
        {
            // Four random bytes are read as an unsigned int and taken modulo 10000, which gives 0
            // to 9999. For example, 4294967295 gives 7295.
            byte[] bytes = new byte[4];
            rand.GetBytes(bytes);
            int rInt = (int)(BitConverter.ToUInt32(bytes, 0) % 10000);
            string code = rInt > 0 ? rInt.ToString() : (-1 * rInt).ToString();

            // Shorter results are padded with leading zeros to four digits, so 42 becomes "0042",
            // and each code is exactly four characters long.
            if (code.Length <= 4)
            {
                String empty = string.Empty;
                for (int i = 4 - code.Length; i > 0; i--)
                    empty += "0";
                return empty + code;
            }
            else
                return code.Substring(code.Length - 4, 4);
        }
    }
}
