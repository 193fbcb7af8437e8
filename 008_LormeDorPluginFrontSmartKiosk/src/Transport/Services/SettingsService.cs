/*
 * Exposes the kiosk configuration over JSON-RPC to authorized callers. Each method passes the
 * current request's context value, cast to Guid, to RPCServer.CheckAuthorization and throws error
 * -32604 when that returns null. Otherwise it loads the SSTConfig stored under the returned token.
 * GetTheme returns only that config's VisualConfig.
 */
using System;
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using LormeDor.Plugin.Back.SmartKiosk.Data.DTO;
using LormeDor.Plugin.Front.SmartKiosk.Services;
using LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces;
using LormeDor.SST.Data.DTO;

namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services
{
    public class SettingsService: JsonRpcService, ISettingsService
    {
        [JsonRpcMethod]
        public VisualConfig GetTheme()
        {
            var privateToken = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
            if (privateToken == null)
            {
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            }
            
            // The lookup key is the token returned by the authorization check, not the Guid taken
            // from the request context.
            return ConfigStorage.GetConfigById(privateToken.Value).VisualConfig;
        }
        
        [JsonRpcMethod]
        public SSTConfig GetConfig()
        {
            var privateToken = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
            if (privateToken == null)
            {
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            }
            
            return ConfigStorage.GetConfigById(privateToken.Value);
        }
    }
}
