/*
 * Sends a JSON string over the WebSocket held by WebSocketLogic.Instance and reports whether Send
 * completed without throwing. Every failure is logged and turned into false rather than rethrown.
 */
using Resto.Front.Api;
using System;
using WebSocketSharp;

namespace LormeDor.Front.Remarked.JsonRpc.Helpers
{
    internal class RequestHelper
    {
        /// <summary>
        /// Метод отправки асинхронных запросов
        /// </summary>
        /// <param name="json">Сериализованный в json объект запроса</param>
        internal static bool SendRequest(string json)
        {
            try
            {
                // True means only that no exception was thrown here.
                WebSocketLogic.Instance.WebSocket.Send(json);

                return true;
            }
            catch (WebSocketException ex)
            {
                PluginContext.Log.Error("WebSocketException", ex);
                return false;
            }
            catch (NullReferenceException)
            {
                // Reached when the shared instance or its socket is null, which is logged as
                // sockets not connected.
                PluginContext.Log.Error("Method RequestSender вебсокеты не подключены");
                return false;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Method RequestSender ", ex);
                return false;
            }
        }
    }
}
