/*
 * Sends an order's table status changes over the shared web socket as "TableStatusChange" RPC
 * messages, one message per table of the order. Each overload builds a ChangedTableWOReserveToSend
 * payload for every table, logs the JSON and sends it through WebSocketLogic.Instance. The first
 * overload works out the status from the order's state. The second takes the status from the
 * caller as given. Both log every exception and then swallow it, so callers never see a send
 * failure.
 */
using LormeDor.Front.Remarked.JsonRpc.Methods.TableStatusChangedLogic.TableStatusChangedDTO;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using System;

namespace LormeDor.Front.Remarked.JsonRpc.Methods.TableStatusChangedLogic
{
    internal static class TableStatus
    {
        /// <summary>
        /// Для отсылки на main.js изменения заказа со столом в любом из допустимых статусов
        /// </summary>
        /// <param name="handledOrder">Объект обрабатываемого заказа</param>
        public static void Update(IOrder handledOrder, Guid? reserveId = null)
        {
            try
            {
                // Null means the order's status needs no message, and the switch leaves it null
                // for any status that it does not list.
                string status = null;
                switch (handledOrder.Status)
                {
                    // New and Bill orders occupy their tables, so they map to "busy", while Closed
                    // and Deleted map to "free". For example, a Bill order seated at two tables
                    // gives two messages, both with status "busy".
                    case OrderStatus.New:
                    case OrderStatus.Bill:
                        status = "busy";
                        break;
                    case OrderStatus.Closed:
                    case OrderStatus.Deleted:
                        status = "free";
                        break;
                    default:
                        break;
                }

                // For any other status no message is sent.
                if (status != null)
                {
                    // An order with no tables sends nothing.
                    foreach (var table in handledOrder.Tables)
                    {
                        // ReserveId stays null when the caller passes no reserve id, and OrderId
                        // and OrderNumber come from the order itself.
                        var returnObject = new RpcRequestConstructor<ChangedTableWOReserveToSend>("TableStatusChange"
                            , new ChangedTableWOReserveToSend
                            {
                                TableId = table.Id.ToString(),
                                Status = status,
                                ReserveId = reserveId?.ToString(),
                                OpenTime = handledOrder.OpenTime.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                                OrderId = handledOrder.Id.ToString(),
                                OrderNumber = handledOrder.Number.ToString()
                            });
                        PluginContext.Log.Info($"\n ************************************** \n IIKO => remarked TableStatusChange: \n {returnObject.RaedyJson} \n ************************************** \n ");
                        // The send happens inside the loop, so an exception on one table stops the
                        // messages for all later tables.
                        WebSocketLogic.Instance.WebSocket.Send(returnObject.RaedyJson);
                    }
                }
            }
            catch (NullReferenceException)
            {
                // Any null dereference in the try block ends up here with the same socket message,
                // including a null socket instance or an order with null tables.
                PluginContext.Log.Error($"Method CreateObjToReturn Сокеты не подключены.");
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException raised by any call in the block is logged and
                // dropped.
                PluginContext.Log.Error($"Gate is closed. Request wasn't sended.");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("TableStatusChange exeption", ex);
            }
        }
        /// <summary> 
        /// Для отсылки на main.js изменения заказа со столом с замороженным статусом
        /// </summary>
        /// <param name="handledOrder">Объект обрабатываемого заказа</param>
        /// <param name="status">Статус</param>
        /// <param name="reserveId">В случае заказа из предзаказа o ID предзаказа</param>
        public static void Update(IOrder handledOrder, string status, Guid? reserveId = null)
        {
            try
            {
                // The status is passed through without any check, and OrderId is never set here,
                // so this payload has no order id.
                foreach (var table in handledOrder.Tables)
                {
                    var returnObject = new RpcRequestConstructor<ChangedTableWOReserveToSend>("TableStatusChange"
                        , new ChangedTableWOReserveToSend
                        {
                            TableId = table.Id.ToString(),
                            Status = status,
                            ReserveId = reserveId?.ToString(),
                            OpenTime = handledOrder.OpenTime.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                            OrderNumber = handledOrder.Number.ToString(),
                        });
                    PluginContext.Log.Info($"\n ************************************** \n IIKO => remarked TableStatusChange: \n {returnObject.RaedyJson} \n ************************************** \n ");
                    WebSocketLogic.Instance.WebSocket.Send(returnObject.RaedyJson);
                }
            }
            catch (NullReferenceException)
            {
                PluginContext.Log.Error($"Method CreateObjToReturn Сокеты не подключены.");
            }
            catch (InvalidOperationException)
            {
                PluginContext.Log.Error($"Gate is closed. Request wasn't sended.");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("TableStatusChange exeption", ex);
            }
        }
    }
}
