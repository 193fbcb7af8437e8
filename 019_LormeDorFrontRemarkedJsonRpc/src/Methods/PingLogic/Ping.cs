/*
 * Builds a Ping JSON-RPC request whose parameters are an empty object, logs the resulting JSON,
 * and returns the bool that RequestHelper.SendRequest reports for it.
 */
using LormeDor.Front.Remarked.JsonRpc.Helpers;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods;
using Resto.Front.Api;

namespace LormeDor.Front.Remarked.JsonRpc.Methods.PingLogic
{
    internal class Ping
    {
        public static bool PingMethod()
        {
            const string methodName = "Ping";
            
            var requestConstructor = new RpcRequestConstructor<object>(methodName, new object());
            PluginContext.Log.Info("\n ************************************** \n IIKO => remarked " + methodName + ": \n " + 
                                   requestConstructor.ReadyJson + " \n ************************************** \n ");

            // Unlike SetOrder and SetTables, this goes through RequestHelper rather than the
            // WebSocket, so the caller gets a result back.
            return RequestHelper.SendRequest(requestConstructor.ReadyJson);
        }
    }
}
