/*
 * Reports each table as busy, reserved or free. The method first maps tables to the id of a New
 * reserve that holds them, then collects the tables of orders in New or Bill status, and finally
 * walks all tables. Busy takes precedence over reserved, and reserved over free. Only reserved
 * tables carry a ReserveId.
 */
using AustinHarris.JsonRpc;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods.GetTableStatusLogic.GetTableStatusDTO;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods
{
    internal partial class RPCMethods : JsonRpcService
    {
        [JsonRpcMethod]
        public List<TableStatus> GetTableStatus()
        {
            try
            {
                var listTableStatusDto = new List<TableStatus>();
                var restaurantTables = PluginContext.Operations.GetTables();
                
                var reserves = PluginContext.Operations.GetReserves();
                var reservedTables = new Dictionary<ITable, Guid>();
                //сопоставление столов с резервами, в которых они находятся
                foreach(var reserve in reserves)
                {
                    // Only reserves still in New status hold a table here; started, closed and
                    // other reserves are ignored.
                    if (reserve.Status != ReserveStatus.New)
                        continue;
                    foreach(var reservedTable in reserve.Tables)
                    {
                        // When two New reserves share a table, the one met first in the
                        // GetReserves list keeps it, because later ones are skipped rather than
                        // written over it.
                        if (!reservedTables.ContainsKey(reservedTable))
                            reservedTables.Add(reservedTable,reserve.Id);
                    }
                }

                // Orders in New or Bill status make their tables busy. A table used by several
                // such orders appears several times in busyTables, which only costs extra Contains
                // work.
                var openedOrders = PluginContext.Operations.GetOrders(false, false).Where(o => o.Status == OrderStatus.New || o.Status == OrderStatus.Bill);
                var busyTables = new List<ITable>();
                foreach (var openedOrder in openedOrders)
                    busyTables.AddRange(openedOrder.Tables);

                foreach (var restaurantTable in restaurantTables)
                {
                    // A table with both an open order and a New reserve is reported busy, with no
                    // ReserveId.
                    if (busyTables.Contains(restaurantTable))
                    {
                        listTableStatusDto.Add(new TableStatus()
                        {
                            TableId = restaurantTable.Id.ToString(),
                            Status = "busy",
                            ReserveId = null
                        });
                    }
                    else if (reservedTables.Keys.Contains(restaurantTable))
                    {
                        listTableStatusDto.Add(new TableStatus()
                        {
                            TableId = restaurantTable.Id.ToString(),
                            Status = "reserved",
                            ReserveId = reservedTables[restaurantTable].ToString()
                        });
                    }
                    else
                    {
                        listTableStatusDto.Add(new TableStatus()
                        {
                            TableId = restaurantTable.Id.ToString(),
                            Status = "free",
                            ReserveId = null
                        });
                    }
                }
                return listTableStatusDto;
            }
            catch (JsonRpcException jex)
            {
                PluginContext.Log.Error($"error in GetTables method {jex}");
                throw jex;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"error in UpdateReserve method {ex}");
                throw new JsonRpcException(-27000, $"error in GetTables method {ex}", null);
            }
        }
    }
}
