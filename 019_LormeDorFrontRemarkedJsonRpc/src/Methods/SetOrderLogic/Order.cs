/*
 * Reports orders to the remote service as SetOrder JSON-RPC requests over the shared WebSocket.
 * There are two paths: one sends a single order, and the other merges a group of split orders
 * under one id. Both fill the same SetOrderObjToSend shape, with items from ItemConverter, table
 * ids as strings, times in the yyyy-MM-ddTHH:mm:sszzzz pattern, and guest details only when a
 * reserve is given. Only the single-order path records the request in
 * RemarkedPlugin.OrdersStateQueue, and only while the order is not closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Remarked.JsonRpc.Helpers;
using LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic.SetOrderDTO;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.SplittedOrderLogic.Models;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods;
using LormeDor.Front.UI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;

namespace LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic
{
    internal static class Order
    {
        public static void SetOrder(IOrder order, IReserve reserve = null, bool isOrderClosed = false,
            bool cancelBecausePrePaysStorned = false)
        {
            // Without a reserve, both the guest and reserveGUID fields are sent as null.
            var guest = reserve == null ? null : GuestHelper.GetGuestInfo(reserve);
            var itemConverter = new ItemConverter(order, false);
            var itemsToSend = itemConverter.ResultList;
            var tablesIds = new List<string>();

            foreach (var table in order.Tables)
            {
                tablesIds.Add(table.Id.ToString());
            }

            // When prepayments were reversed, the order is reported as Deleted whatever its real
            // status is; otherwise its current status is sent.
            var newOrderStatus = cancelBecausePrePaysStorned ? OrderStatus.Deleted : order.Status;
            // Date falls back to the current local time while the order has no close time, but
            // CloseTime stays null. Total uses decimal ToString, so its separator follows the
            // current culture.
            var objToSend = new SetOrderObjToSend
            {
                OrderId = order.Id.ToString(),
                ReserveId = reserve == null ? (Guid?) null : reserve.Id,
                Status = newOrderStatus,
                OrderOpenTime = order.OpenTime.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                Date = order.CloseTime?.ToString("yyyy-MM-ddTHH:mm:sszzzz") ?? DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                CloseTime = order.CloseTime?.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                Number = order.Number.ToString(),
                Total = order.ResultSum.ToString(),
                Guest = guest,
                Items = itemsToSend,
                TablesIds = tablesIds
            };

            var resultRequest = new RpcRequestConstructor<SetOrderObjToSend>("SetOrder", objToSend);
            PluginContext.Log.Info("\n ************************************** \n IIKO => remarked SetOrder: \n " +
                                   resultRequest.ReadyJson + " \n ************************************** \n ");
            // The request is sent before any queue entry is made, and a closed order returns right
            // after sending without being queued.
            WebSocketLogic.Instance.WebSocket.Send(resultRequest.ReadyJson);
            if (isOrderClosed)
            {
                return;
            }
            // Pairs the generated request id with the order in the plugin-wide queue.
            RemarkedPlugin.OrdersStateQueue.Enqueue(new OrderInQueue(resultRequest.Id, order));
        }
        
        /// <summary>
        /// Merges several split orders into one SetOrder payload keyed by the tuple's Guid; Item2
        /// supplies the sub-order ids and the master order number. Each field looks the sub-orders
        /// up again through GetOrderById.
        /// </summary>
        public static void SetOrderForSplittedOrders((Guid, SplittedOrdersInfo) splittedOrderDictionary, IReserve reserve = null)
        {
            Guest guest = null;
            if (reserve != null)
            {
                guest = GuestHelper.GetGuestInfo(reserve);
            }
            
            var ordersInfo = splittedOrderDictionary.Item2.Orders;

            var itemsToSend = new List<Item>();
            
            // Items come only from sub-orders that are not Deleted, concatenated in the order of
            // Orders.
            foreach (var itemConverter in 
                     ordersInfo
                         .Select(splittedOrder => 
                             PluginContext.Operations.GetOrderById(splittedOrder.OrderId))
                         .Where(o => !o.Status.Equals(OrderStatus.Deleted))
                         .Select(order => new ItemConverter(order, false)))
            {
                itemsToSend.AddRange(itemConverter.ResultList);
            }
            
            var tablesGuids = new List<string>();

            // Unlike items, tables are taken from all sub-orders, deleted ones included, and each
            // id is added once; sub-orders on tables {t1, t2} and {t2} give [t1, t2].
            foreach (var order in 
                     ordersInfo.Select(splittedOrder => 
                         PluginContext.Operations.GetOrderById(splittedOrder.OrderId)))
            {
                tablesGuids.AddRange(order.Tables
                    .Where(t => !tablesGuids.Any(id => id.Equals(t.Id.ToString())))
                    .Select(tablesGuid => tablesGuid.Id.ToString()));
            }
            
            //Only to get status
            var statusOrder = ordersInfo.Select(splittedOrder => 
                    PluginContext.Operations.GetOrderById(splittedOrder.OrderId)).OrderBy(s => s.Status).First().Status;
            
            // Status above is the lowest OrderStatus value across all sub-orders, deleted ones
            // included, and an empty Orders list makes that First call throw. Open time comes from
            // the first sub-order. Close time and date use the first sub-order's close time only
            // once every sub-order is closed; otherwise closeTime is null and date is now. Total
            // adds up the ResultSum of every sub-order, so 100 and 250 give 350.
            var objToSend = new SetOrderObjToSend
            {
                OrderId = splittedOrderDictionary.Item1.ToString(),
                ReserveId = reserve == null ? (Guid?) null : reserve.Id,
                Status = statusOrder,
                OrderOpenTime = ordersInfo.Select(splittedOrder => 
                    PluginContext.Operations.GetOrderById(splittedOrder.OrderId)).First().OpenTime.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                CloseTime = !ordersInfo.Select(splittedOrder => 
                    PluginContext.Operations.GetOrderById(splittedOrder.OrderId)).All(o => o.CloseTime.HasValue) ? null : 
                    ordersInfo.Select(splittedOrder => 
                            PluginContext.Operations.GetOrderById(splittedOrder.OrderId)).First().CloseTime?
                        .ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                Date = !ordersInfo.Select(splittedOrder => 
                        PluginContext.Operations.GetOrderById(splittedOrder.OrderId)).All(o => o.CloseTime.HasValue) ? 
                    DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzzz") : ordersInfo.Select(splittedOrder => 
                            PluginContext.Operations.GetOrderById(splittedOrder.OrderId)).First().CloseTime?
                        .ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                        
                Number = splittedOrderDictionary.Item2.MasterOrderNumber.ToString(),

                Total = ordersInfo.Select(splittedOrder => 
                                PluginContext.Operations.GetOrderById(splittedOrder.OrderId))
                            .Select(o => o.ResultSum)
                            .Sum()
                            .ToString(),

                Guest = guest,
                Items = itemsToSend,
                TablesIds = tablesGuids
            };
            
            //Pack request for sending
            var resultRequest = new RpcRequestConstructor<SetOrderObjToSend >("SetOrder", objToSend);

            //Logging and sending
            PluginContext.Log.Info("\n ************************************** \n IIKO => remarked SetOrder: \n " +
                                    resultRequest.ReadyJson + " \n ************************************** \n ");
            // Unlike SetOrder, nothing is queued after sending.
            WebSocketLogic.Instance.WebSocket.Send(resultRequest.ReadyJson);
        }
    }
}
