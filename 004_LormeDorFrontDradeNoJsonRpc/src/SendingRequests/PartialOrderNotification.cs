/*
 * Keeps a shared cache of each order's status, tables and number, keyed by order id, and reports
 * table occupancy when an order appears or changes. GetInstance hands out one lazily created
 * instance. AddOrUpdate compares the incoming order with its cached OrderPart. On a new order or a
 * status change it notifies through EntityChangedRequestSender. When only the tables changed, it
 * sends a TableStatusChange message through the WebSocket client.
 */
using LormeDor.Front.DradeNo.JsonRpc.SendingRequests.DTOs;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Front.DradeNo.JsonRpc.SendingRequests
{
    internal class PartialOrderNotification
    {
        private static PartialOrderNotification _instance { get; set; }

        /// <summary>
        /// Maps order id to the last state seen, and entries are replaced whole rather than edited.
        /// </summary>
        public Dictionary<Guid, OrderPart> OrderCollection { get; set; }

        private PartialOrderNotification()
        {
            OrderCollection = new Dictionary<Guid, OrderPart>();
        }

        /// <summary>
        /// Returns the same object after the first call, so every caller shares one
        /// OrderCollection.
        /// </summary>
        public static PartialOrderNotification GetInstance()
        {
            if (_instance == null)
            {
                Resto.Front.Api.PluginContext.Log.Info("PartialReserveNotification Instance constructed");
                _instance = new PartialOrderNotification();
            }
            return _instance;
        }

        /// <summary>
        /// With updateCache set to false the order is only recorded, which seeds the cache without
        /// notifying the booking service. The table-move branch sends regardless of this flag.
        /// </summary>
        public void AddOrUpdate(IOrder orderFromIiko, bool updateCache = true)
        {
            if (OrderCollection.TryGetValue(orderFromIiko.Id, out var orderInCollection))
            {
                // A status change rebuilds the cached entry from the new order and sends the full
                // table status. If only the tables differ, the else branch runs. If neither
                // differs, nothing is sent or stored, so a change in Number alone is not reported.
                if (orderFromIiko.Id != orderInCollection.Id || orderFromIiko.Status != orderInCollection.Status)
                {
                    var newOrderPart = new OrderPart
                    {
                        Id = orderFromIiko.Id,
                        Status = orderFromIiko.Status,
                        Tables = orderFromIiko.Tables.ToList(),
                        Number = orderFromIiko.Number
                    };
                    // The entry is removed before the send, so if TableStatusChanged throws, the
                    // order is no longer cached and the next call takes the new-order branch.
                    OrderCollection.Remove(orderFromIiko.Id);
                    if (updateCache)
                        EntityChangedRequestSender.TableStatusChanged(newOrderPart);
                    OrderCollection[orderFromIiko.Id] = newOrderPart;
                }
                else
                {
                    // SequenceEqual is order-sensitive, so the same tables listed in another order
                    // also count as a move.
                    if (!orderFromIiko.Tables.ToList().SequenceEqual(orderInCollection.Tables))
                    {
                        var infos = new List<TableStatusInfo>();
                        // Every previously cached table is reported free and every current table
                        // busy, so a table in both lists appears twice with busy last. For
                        // example, a move from tables A,B to B,C sends A free, B free, B busy, C
                        // busy.
                        foreach (var table in orderInCollection.Tables)
                        {
                            infos.Add(new TableStatusInfo
                            {
                                guid = table.Id.ToString(),
                                status = "free",
                                openTime = orderFromIiko.OpenTime.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                                orderNumber = orderFromIiko.Number.ToString()
                            });
                        }

                        foreach (var table in orderFromIiko.Tables)
                        {
                            infos.Add(new TableStatusInfo
                            {
                                guid = table.Id.ToString(),
                                status = "busy",
                                openTime = orderFromIiko.OpenTime.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                                orderNumber = orderFromIiko.Number.ToString()
                            });
                        }
                        var requestTableStatus = new RpcRequestConstructor<List<TableStatusInfo>>("TableStatusChange", infos);
                        WebSocketClient.GetInstance().SendAndLog("TableStatusChange", requestTableStatus.ResultRequest);

                        var orderPart = new OrderPart
                        {
                            Id = orderFromIiko.Id,
                            Status = orderFromIiko.Status,
                            Tables = orderFromIiko.Tables.ToList(),
                            Number = orderFromIiko.Number
                        };
                        OrderCollection[orderFromIiko.Id] = orderPart;
                    }
                }
            }
            else
            {
                var newOrderPart = new OrderPart
                {
                    Id = orderFromIiko.Id,
                    Status = orderFromIiko.Status,
                    Tables = orderFromIiko.Tables.ToList(),
                    Number = orderFromIiko.Number
                };
                if (updateCache)
                    EntityChangedRequestSender.TableStatusChanged(newOrderPart);
                OrderCollection[orderFromIiko.Id] = newOrderPart;
            }
        }
    }
}
