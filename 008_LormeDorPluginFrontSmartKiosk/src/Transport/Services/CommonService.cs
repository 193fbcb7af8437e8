/*
 * Lets an authorized kiosk write a message to the plugin log. For levels 2 to 4 the message is
 * also shown on the front as a notification, warning or error under the "BOS SST" caption.
 */
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces;
using Resto.Front.Api;
using System;

namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services
{
    public class CommonService : JsonRpcService, ICommonService
    {
        [JsonRpcMethod]
        public void AddMessage(string message, int level)
        {
            // Calls from connections that have not authorized are dropped silently rather than
            // raising an RPC error.
            var connectionId = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
            if (!connectionId.HasValue)
            {
                return;
            }

            switch (level)
            {
                case 1:
                    // Level 1 only writes to the log; a null message is logged as an empty string.
                    PluginContext.Log.Info(message ?? "");
                    break;
                case 2:
                    PluginContext.Log.Info(message ?? "");
                    PluginContext.Operations.AddNotificationMessage(message, "BOS SST");
                    break;
                case 3:
                    PluginContext.Log.Warn(message ?? "");
                    PluginContext.Operations.AddWarningMessage(message, "BOS SST");
                    break;
                case 4:
                    PluginContext.Log.Error(message ?? "");
                    PluginContext.Operations.AddErrorMessage(message, "BOS SST");
                    break;
                // Levels outside 1 to 4 are ignored, and nothing is logged for them.
                default:
                    return;
            }
        }
    }
}
