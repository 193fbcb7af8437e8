/*
 * Lets an authorized screen client report a message to the host. The severity level routes it to
 * the plugin log, to on-screen notifications and, for warnings and errors, to Sentry.
 */
using System;
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugins.JsonRPC.Transport.Services.Interfaces;
using Sentry;
using Resto.Front.Api;
using LormeDor.Front.Plugins.RPC.JSON;
using LormeDor.Front.Plugins.RPC.JSON.Socket;

namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services.Test
{
    public class CommonService : JsonRpcService, ICommonService, ITestService
    {
        public bool TestDataInitiated { get; set; }
        
        public void InitTestData(){}
        
        /// <summary>
        /// Вывод ошибки выполнения на стороне iiko
        /// </summary>
        /// <param name="message"> вывод сообщения </param>
        /// <param name="level">
        /// 1 - без вывода
        /// 2 - иформационное сообщение
        /// 3 - Предупреждение
        /// 4 - Ошибка
        /// </param>
        [JsonRpcMethod()]
        public void AddMessage(string message, int level) {
            // Authorization is checked before the level is looked at, so even silent level-1 or
            // unknown-level messages from an unauthorized connection fail with -32604.
            var maybeId = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
            if (maybeId == null)
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            switch (level)
            {
                case 1:
                    // Only the log calls substitute an empty string for a null message; the
                    // Operations and Sentry calls below receive message as passed.
                    PluginContext.Log.Info(message ?? "");
                break;
                case 2:
                    PluginContext.Log.Info(message ?? "");
                    PluginContext.Operations.AddNotificationMessage(message, "NORSAVAN SST");
                break;
                case 3:
                    PluginContext.Log.Warn(message ?? "");
                    PluginContext.Operations.AddWarningMessage(message, "NORSAVAN SST");
                    // Each warning or error is also wrapped in a new Exception so that Sentry
                    // records it as an event.
                    JSONRPCPlugin.SentryClient.CaptureEvent(new SentryEvent(new Exception(message)));
                break;
                case 4:
                    PluginContext.Log.Error(message ?? "");
                    PluginContext.Operations.AddErrorMessage(message, "NORSAVAN SST");
                    JSONRPCPlugin.SentryClient.CaptureEvent(new SentryEvent(new Exception(message)));
                break;
                // Any level outside 1 to 4 is accepted and dropped without logging.
                default:
                break;
            }
        }
    }
}
