/*
 * Sends table-status changes for an order over the shared web socket as JSON-RPC TableStatusChange
 * requests, one request per table of the order. The first Update works out the status from the
 * order's state, and the second takes the status from the caller. Both build a
 * TableStatusChangedDTO object, wrap it in RpcRequestConstructor, log the resulting JSON and send
 * it through WebSocketLogic.Instance. Exceptions are logged and never rethrown, so when sending
 * fails the message is dropped and the caller is not told.
 */
using System;
using LormeDor.Front.Remarked.JsonRpc.Properties;
using Resto.Front.Api;
using LormeDor.Front.Remarked.JsonRpc.Methods.TableStatusChangedLogic;
using Resto.Front.Api.Data.Orders;

namespace LormeDor.Front.Remarked.JsonRpc.Methods
{
    static class TableStatus
    {
        /// <summary>
        /// New and Bill map to "busy", and Closed and Deleted map to "free". A null reserveId
        /// leaves ReserveId null in the message.
        /// </summary>
        public static void Update(IOrder handledOrder, Guid? reserveId = null)
        {
            try
            {
                // Отправим данные о столах в Reserve
                string status = null;
                // на основании состояния Заказа определим статус стола reserve
                switch (handledOrder.Status)
                {
                    // если заказ новый или выставлен счёт - статус busy
                    case OrderStatus.New:
                    case OrderStatus.Bill:
                        status = "busy";
                        break;
                    
                    // если заказ закрыт или удалён - статус free
                    case OrderStatus.Closed:
                    case OrderStatus.Deleted:
                        status = "free";
                        break;
                }

                // For any order status outside the four handled cases, status stays null and the
                // method sends nothing.
                if (status != null) // если нужно разослать статус
                {
                    // An order on two tables sends two requests, and an order with no tables sends
                    // none. An exception on one table jumps to a catch, so the remaining tables
                    // are not sent.
                    foreach (var table_id in handledOrder.Tables)
                    {
                        // OpenTime is written as the date, a literal T, the time to the second and
                        // then the UTC offset.
                        var data = new TableStatusChangedDTO.ChangedTableWOReserveToSend()
                        {
                            TableId = table_id.Id.ToString(),
                            Status = status,
                            ReserveId = reserveId?.ToString(),
                            OpenTime = handledOrder.OpenTime.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                            OrderId = handledOrder.Id.ToString(),
                            OrderNumber = handledOrder.Number.ToString(),
                        };
                        /* создаем запрос */
                        var request = new RpcRequestConstructor<TableStatusChangedDTO.ChangedTableWOReserveToSend>("TableStatusChange", data);
                        /* вывод в журнал */
                        PluginContext.Log.Info("\n ************************************** \n IIKO=>" +
                            Settings1.Default.ServiceName +
                            " TableStatusChange: \n " +
                            request.RaedyJson + " \n ************************************** \n ");
                        // Отправка запроса через сокет
                        WebSocketLogic.Instance.WebSocket.Send(request.RaedyJson);
                    }
                }
            }
            catch (NullReferenceException e)
            {
                // A null reference, for example when the socket is missing, is logged as sockets
                // not being connected.
                PluginContext.Log.Error("Method CreateObjToReturn Сокеты не подключены.");
            }
            catch (InvalidOperationException e)
            {
                // An InvalidOperationException is logged as a closed gate, and the request is not
                // resent.
                PluginContext.Log.Error("Gate is closed. Request wasn't sended.");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("TableStatusChange exeption", e);
            }
        }

        /// <summary>
        /// The caller's status is sent exactly as given, without any check against the order's own
        /// status. A null status is still sent.
        /// </summary>
        public static void Update(IOrder handledOrder, string status, Guid? reserveId = null)
        {
            try
            {
                // As in the first overload, one request goes out per table, and a failure stops
                // the loop for the tables that remain.
                foreach (var table_id in handledOrder.Tables)
                {
                    var data = new TableStatusChangedDTO.ChangedTableWOReserveToSend()
                    {
                        TableId = table_id.Id.ToString(),
                        Status = status,
                        ReserveId = reserveId?.ToString(),
                        OpenTime = handledOrder.OpenTime.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                        OrderNumber = handledOrder.Number.ToString(),
                    };
                    /* создаем запрос */
                    var request = new RpcRequestConstructor<TableStatusChangedDTO.ChangedTableWOReserveToSend>("TableStatusChange", data);
                    /* вывод в журнал */
                    PluginContext.Log.Info("\n ************************************** \n IIKO=>" +
                        Settings1.Default.ServiceName +
                        " TableStatusChange: \n " +
                        request.RaedyJson + " \n ************************************** \n ");
                    // Отправка запроса через сокет
                    WebSocketLogic.Instance.WebSocket.Send(request.RaedyJson);
                }
            }
            catch (NullReferenceException e)
            {
                PluginContext.Log.Error("Method CreateObjToReturn Сокеты не подключены.");
            }
            catch (InvalidOperationException e)
            {
                PluginContext.Log.Error("Gate is closed. Request wasn't sended.");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("TableStatusChange exeption", e);
            }
        }
    }
}
