/*
 * Serves the configuration stored for an authorized screen client over JSON-RPC. The connection
 * Guid carried in the request context is mapped to a config id by RPCServer.CheckAuthorization,
 * and ConfigStorage supplies either the full config or just its visual part.
 */
using System;
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugins.JsonRPC.Services;
using LormeDor.Front.Plugins.JsonRPC.Transport.Services.Interfaces;
using LormeDor.Front.Plugins.RPC.JSON.Socket;
using LormeDor.SST.Data.DTO;
using LormeDor.SST.Plugins.Back.Data.DTO;

namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services
{
    public class SettingsService : JsonRpcService, ISettingsService
    {
        [JsonRpcMethod()]
        public VisualConfig GetTheme() {
            // The context value is the connection Guid; a null result means this connection has
            // not passed Authorize.
            var maybeId = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
            if (maybeId == null)
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            
            return ConfigStorage.GetConfigById(maybeId.Value).VisualConfig;
        }
        [JsonRpcMethod()]
        public SSTConfig GetConfig() {
            var maybeId = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
            if (maybeId == null)
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            
            return ConfigStorage.GetConfigById(maybeId.Value);
        }
    }
}
