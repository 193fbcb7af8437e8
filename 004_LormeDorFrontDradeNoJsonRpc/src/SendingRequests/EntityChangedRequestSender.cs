/*
 * Pushes order and reservation changes to the shared WebSocketClient as requests built by
 * RpcRequestConstructor. TableStatusChanged turns one order into a busy or free entry for each of
 * its tables. UpdateReserve either opens a table-service order for a reservation that has none, or
 * sends the reservation's current state. Both methods re-read the live entity by id through
 * PluginContext.Operations. The object passed in supplies that id, and also supplies the data when
 * the lookup misses or when a field is read from it directly.
 */
using LormeDor.Front.DradeNo.JsonRpc.Cache.DTOs;
using LormeDor.Front.DradeNo.JsonRpc.SendingRequests.DTOs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Front.DradeNo.JsonRpc.SendingRequests
{
    class EntityChangedRequestSender
    {
        public static void TableStatusChanged(OrderPart handledOrder)
        {
            // A null result selects the fallback branch below, which reports the snapshot's tables
            // as free.
            var order = PluginContext.Operations.TryGetOrderById(handledOrder.Id);
            if (order != null)
            {
                // Only a New order marks its tables busy; any other status reports them free.
                var tableStatus = order.Status == OrderStatus.New ? "busy" : "free";

                if (tableStatus != null)
                {
                    var tableStatInfoList = new List<TableStatusInfo>();
                    // Adds one entry per table of the order, all sharing the order's open time and
                    // number; an order with no tables sends an empty list.
                    foreach (var table in order.Tables)
                    {
                        tableStatInfoList.Add(new TableStatusInfo()
                        {
                            guid = table.Id.ToString(),
                            status = tableStatus,
                            openTime = order.OpenTime.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                            orderNumber = order.Number.ToString()
                        });
                    }
                    var requestTableStatus = new RpcRequestConstructor<List<TableStatusInfo>>("TableStatusChange", tableStatInfoList);
                    WebSocketClient.GetInstance()
                        .SendAndLog("TableStatusChange", requestTableStatus.ResultRequest);
                }
            }
            else
            {
                PluginContext.Log.Info($"Couldn't find order with id {handledOrder.Id}");

                // With no live order, every table recorded in the snapshot is reported free and
                // stamped with the current time instead of an open time.
                var tableStatInfoList = new List<TableStatusInfo>();
                foreach (var table in handledOrder.Tables)
                {
                    tableStatInfoList.Add(new TableStatusInfo()
                    {
                        guid = table.Id.ToString(),
                        status = "free",
                        openTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                        orderNumber = handledOrder.Number.ToString()
                    });
                }
                var requestTableStatus = new RpcRequestConstructor<List<TableStatusInfo>>("TableStatusChange", tableStatInfoList);
                WebSocketClient.GetInstance()
                    .SendAndLog("TableStatusChange", requestTableStatus.ResultRequest);
            }
        }
        /// <summary>
        /// Either creates an order for a reservation or reports the reservation's current state;
        /// the two branches never both run.
        /// </summary>
        public static void UpdateReserve(Reserve handledReserveation)
        {
            var reserve = PluginContext.Operations.GetReserveById(handledReserveation.Id);
            // The decision uses the freshly fetched reserve, while the steps below read fields
            // from the passed-in one. Only a reservation with no bound order that is not closed
            // gets a new order, and that branch sends no UpdateReserve message. A reservation that
            // is already bound or closed goes to the else branch and is reported.
            if (reserve.Order == null && reserve.Status != ReserveStatus.Closed)
            {

                // The steps below are staged in this session and applied together by
                // SubmitChanges, using the credentials obtained from the PIN.
                IEditSession session = PluginContext.Operations.CreateEditSession();
                ICredentials credentials = PluginContext.Operations.AuthenticateByPin("YOUR_PIN");

                // The new order gets the same tables as the reservation.
                INewOrderStub orderStub = session.CreateOrder(handledReserveation.Tables);

                // Picks the first order type whose service type is serving at tables.
                IOrderType orderType = PluginContext.Operations.GetOrderTypes().Where(t => t.OrderServiceType == OrderServiceTypes.ServeAtTables).FirstOrDefault();
                session.SetOrderType(orderType, orderStub);

                session.AddOrderGuest(handledReserveation.Client.Name, orderStub);
                session.ChangeEstimatedOrderGuestsCount(handledReserveation.GuestsCount, orderStub);

                // The reserve is read again by id before binding, and the binding is staged in the
                // same session as the new order.
                session.BindReserveToOrder(PluginContext.Operations.GetReserveById(handledReserveation.Id), orderStub);

                PluginContext.Operations.SubmitChanges(session, credentials);
            }
            else
            {
                string endDate = null;
                // A past arrival time is sent as recorded, a future one is replaced by now plus
                // five seconds, and a missing one gives null. For example, with now at 19:00, an
                // arrival at 18:30 is sent as 18:30, while an arrival at 20:00 is sent as
                // 19:00:05.
                var comingTime = handledReserveation.GuestsComingTime.HasValue ? handledReserveation.GuestsComingTime.Value < DateTime.Now ? handledReserveation.GuestsComingTime.Value.ToString("yyyy-MM-ddTHH:mm:sszzzz") : DateTime.Now.AddSeconds(5).ToString("yyyy-MM-ddTHH:mm:sszzzz") : null;
                string reserveStatus = null;
                // New maps to "other", Started to "come" and Closed to "cancel"; any other status
                // leaves reserveStatus null.
                switch (handledReserveation.Status)
                {
                    case Resto.Front.Api.Data.Brd.ReserveStatus.New:
                        reserveStatus = "other";
                        break;
                    case Resto.Front.Api.Data.Brd.ReserveStatus.Started:
                        reserveStatus = "come";
                        break;
                    case Resto.Front.Api.Data.Brd.ReserveStatus.Closed:
                        reserveStatus = "cancel";
                        break;
                }

                string reserveRemind;
                // Comparing with true sends "1" only for an explicit true; every other value sends
                // "0".
                if (handledReserveation.ShouldRemind == true)
                { reserveRemind = "1"; }
                else
                {
                    reserveRemind = "0";
                }

                var tables = new List<string>();
                foreach (var item in handledReserveation.Tables)
                {
                    tables.Add(item.Id.ToString());
                }

                var guestObj = Helpers.GetGuestInfo(handledReserveation);

                // closingTime goes out as null because endDate is null. number is fixed at "1",
                // type at "reserve", and cancelReason at an empty string. duration is the
                // reservation length in minutes, for example "90" for an hour and a half.
                var changedReserve = new ChangedReservationstoSend()
                {
                    guid = handledReserveation.Id.ToString(),
                    date = handledReserveation.EstimatedStartTime.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                    registerTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                    comingTime = comingTime,
                    closingTime = endDate,
                    guest = guestObj,
                    duration = handledReserveation.Duration.TotalMinutes.ToString(),
                    number = "1",
                    type = "reserve",
                    guestCount = handledReserveation.GuestsCount.ToString(),
                    status = reserveStatus,
                    comment = handledReserveation.Comment,
                    tablesGUIDs = tables,
                    isRemind = reserveRemind,
                    cancelReason = ""
                };

                var changedReserveRpcRequest = new RpcRequestConstructor<ChangedReservationstoSend>("UpdateReserve", changedReserve);
                WebSocketClient.GetInstance()
                    .SendAndLog("UpdateReserve", changedReserveRpcRequest.ResultRequest);
            }
        }
    }
}
