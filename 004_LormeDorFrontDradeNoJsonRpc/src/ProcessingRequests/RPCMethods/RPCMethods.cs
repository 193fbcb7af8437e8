/*
 * Exposes the front's halls, tables, table occupancy, reserves and clock over JSON-RPC, and lets
 * the caller create or change reserves. The read methods query PluginContext.Operations and map
 * its entities into the ProcessingRequests DTOs, whose Newtonsoft attributes shape them for the
 * wire. GetAllReservesAfter works differently: it pushes each matching reserve outward through
 * EntityChangedRequestSender and only answers "ok". UpdateReserve validates its input, then hands
 * creation or editing to ReserveHelper inside an edit session while ReserveHelper.IsRpcActive is
 * raised. GetHalls, GetTables, GetTableStatus and UpdateReserve log failures and turn non-RPC
 * exceptions into a JsonRpcException with code -27000.
 */
using AustinHarris.JsonRpc;
using LormeDor.Front.DradeNo.JsonRpc.ProcessingRequests.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors;
using System;
using System.Collections.Generic;
using LormeDor.Front.DradeNo.JsonRpc.SendingRequests;
using System.Threading.Tasks;
using System.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Exceptions;
using resto = Resto.Front.Api.Data.Orders;

namespace LormeDor.Front.DradeNo.JsonRpc.ProcessingRequests.RPCMethods
{
    /// <summary>
    /// Each public method marked JsonRpcMethod can be called by JSON-RPC clients. Its parameters
    /// are bound from the request, and its return value becomes the result.
    /// </summary>
    internal class RPCMethods : JsonRpcService
    {
        [JsonRpcMethod("")]
        public List<TableStatusInfo> GetActiveTables()
        {
            // Keeps orders whose status comes before Closed and drops banquet orders.
            // Closed and deleted orders are already left out by the query.
            var activeOrders = PluginContext.Operations
                .GetOrders(includeDeletedOrders: false, includeClosedOrders: false)
                .Where(o => o.Status < OrderStatus.Closed && !o.IsBanquetOrder)
                .ToList();

            // One entry is made per table per order. An order on three tables yields three entries
            // sharing its number and open time, and a table used by two orders appears twice.
            var tableLinks = new List<TableStatusInfo>();

            foreach (var order in activeOrders)
            {
                foreach (var table in order.Tables)
                {
                    // openTime and orderNumber use plain ToString, so openTime follows the current
                    // culture's date format. The status is always "busy" in this method.
                    tableLinks.Add(new TableStatusInfo
                    {
                        guid = table.Id.ToString(),
                        openTime = order.OpenTime.ToString(),
                        orderNumber = order.Number.ToString(),
                        status = "busy"
                    });
                }
            }
            return tableLinks;
        }

        [JsonRpcMethod("")]
        public string GetAllReservesAfter(DateTime? DateFrom)
        {
            Task.Delay(750);

            var reserves = PluginContext.Operations.GetReserves();
            // A null DateFrom keeps every reserve. The comparison is strict, so a reserve starting
            // exactly at DateFrom is left out.
            if (DateFrom != null)
            {
                reserves = reserves.Where(r => r.EstimatedStartTime > DateFrom.Value).ToList();
            }

            foreach (var reserve in reserves)
            {
                // Each reserve is copied field by field into the cache Reserve DTO and pushed out
                // through the sender. The RPC caller receives the reserve data only through those
                // pushes, not in the reply.
                EntityChangedRequestSender.UpdateReserve(new Cache.DTOs.Reserve
                {
                    Id = reserve.Id,
                    Client = reserve.Client,
                    GuestsComingTime = reserve.GuestsComingTime,
                    EstimatedStartTime = reserve.EstimatedStartTime,
                    Comment = reserve.Comment,
                    Status = reserve.Status,
                    Tables = reserve.Tables,
                    GuestsCount = reserve.GuestsCount,
                    Duration = reserve.Duration,
                    Order = reserve.Order,
                    ShouldRemind = reserve.ShouldRemind
                });
            }
            // The reply is a fixed acknowledgement and carries no reserve data.
            return "ok";
        }

        [JsonRpcMethod("")]
        public object GetCurrentTime()
        {
            // The zz specifier gives only the signed hour offset, so a UTC+3 clock prints "+03"
            // with no minutes. The "T" is copied as a literal.
            return new
            {
                dateTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszz")
            };
        }

        // ReSharper disable once InconsistentNaming
        [JsonRpcMethod("")]
        public List<Halls> GetHalls()
        {
            try
            {
                var halls = new List<Halls>();
                var restaurantSections = PluginContext.Operations.GetRestaurantSections();

                // Each restaurant section becomes one hall carrying its id and name. GetTables
                // reports the same id as hallGuid.
                foreach (var section in restaurantSections)
                {
                    halls.Add(new Halls()
                    {
                        guid = section.Id.ToString(),
                        name = section.Name
                    });
                }
                return halls;
            }
            catch (JsonRpcException ex)
            {
                // A JsonRpcException already carries an RPC error, so it is logged and passed on
                // as is.
                PluginContext.Log.Error($"Error in GetHalls method {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and wrapped into a JsonRpcException with code
                // -27000, and the new exception's message holds the full exception text.
                PluginContext.Log.Error($"Error in GetHalls method {ex}");
                throw new JsonRpcException(-27000, $"Error in GetHalls method {ex}", null);
            }
        }

        [JsonRpcMethod("")]
        public Reserve GetReserve(Guid guid)
        {
            var r = PluginContext.Operations.GetReserveById(guid);

            string status = "";
            // Only two reserve statuses get their own strings: Started maps to "come" and Closed
            // maps to "cancel". Every other status becomes "other".
            switch (r.Status)
            {
                case ReserveStatus.Started:
                    status = "come";
                    break;
                case ReserveStatus.Closed:
                    status = "cancel";
                    break;
                default:
                    status = "other";
                    break;
            }

            var tablesGuids = new List<string>();
            foreach (var item in r.Tables)
            {
                tablesGuids.Add(item.Id.ToString());
            }

            // The flag travels as the string "1" or "0", matching how UpdateReserve builds
            // IsRemind.
            var isRemind = "";
            if (r.ShouldRemind)
            {
                isRemind = "1";
            }
            else
            {
                isRemind = "0";
            }

            // Only the value of each phone entry is sent, and the emails below are handled the
            // same way.
            var phones = new List<string>();
            foreach (var item in r.Client.Phones)
            {
                phones.Add(item.Value);
            }

            var emails = new List<string>();
            foreach (var item in r.Client.Emails)
            {
                emails.Add(item.Value);
            }

            var cards = new List<Card>();
            // The cards list always has exactly one element: the client's card number, with no
            // track.
            cards.Add(new Card { CardNumber = r.Client.CardNumber, CardTrack = null });

            // Gender is sent as the enum name in lower case, and the middle name is always null.
            var guest = new Guest
            {
                Guid = r.Client.Id,
                Surname = r.Client.Surname,
                Name = r.Client.Name,
                MiddleName = null,
                Phones = phones,
                Emails = emails,
                Birthday = r.Client.BirthDate.ToString(),
                Gender = r.Client.Gender.ToString().ToLower(),
                Cards = cards
            };

            // Duration is sent in minutes, so 1 h 30 min becomes 90. Number and CancelReason stay
            // null, Type is always "reserve", and DepositSum keeps its null default.
            return new Reserve
            {
                Guid = r.Id,
                Date = r.EstimatedStartTime,
                Guest = guest,
                Duration = r.Duration.TotalMinutes,
                Number = null,
                Type = "reserve",
                GuestCount = r.GuestsCount,
                Status = status,
                Comment = r.Comment,
                TablesGUIDs = tablesGuids,
                IsRemind = isRemind,
                CancelReason = null
            };
        }

        // ReSharper disable once InconsistentNaming
        [JsonRpcMethod("")]
        public List<Tables> GetTables()
        {
            try
            {
                // Tables are gathered section by section. The name is the table number as text,
                // and hallGuid links each table to the matching GetHalls entry.
                var tables = new List<Tables>();
                var restaurantSections = PluginContext.Operations.GetRestaurantSections();

                foreach (var section in restaurantSections)
                {
                    foreach (var table in section.Tables)
                    {
                        tables.Add(new Tables()
                        {
                            guid = table.Id.ToString(),
                            name = table.Number.ToString(),
                            hallGuid = section.Id.ToString()
                        });
                    }
                }
                return tables;
            }
            catch (JsonRpcException ex)
            {
                PluginContext.Log.Error($"Error in GetTables method {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Error in GetTables method {ex}");
                throw new JsonRpcException(-27000, $"Error in GetTables method {ex}", null);
            }
        }

        [JsonRpcMethod("")]
        public List<TableStatus> GetTableStatus()
        {
            try
            {
                var tableStatuses = new List<TableStatus>();
                var tables = PluginContext.Operations.GetTables();
                var reserves = PluginContext.Operations.GetReserves();

                // Maps each table to the first reserve found that lists it, and any later reserve
                // on the same table is ignored. Every reserve returned by GetReserves counts here,
                // whatever its status or time.
                var currentReserves = new Dictionary<ITable, Guid>();

                foreach (var reserve in reserves)
                {
                    foreach (var table in reserve.Tables)
                    {
                        if (!currentReserves.ContainsKey(table))
                        {
                            currentReserves.Add(table, reserve.Id);
                        }
                    }
                }

                // Only New and Bill orders make a table busy in this method.
                var activeOrders = PluginContext.Operations
                    .GetOrders(includeDeletedOrders: false, includeClosedOrders: false)
                    .Where(o => o.Status == OrderStatus.New || o.Status == OrderStatus.Bill)
                    .ToList();
                var activeTables = new List<ITable>();

                foreach (var order in activeOrders)
                {
                    activeTables.AddRange(order.Tables);
                }

                // Priority is busy, then reserved, then free. For example, a table with a Bill
                // order and a reserve is reported as "busy" with no reserve GUID.
                foreach (var table in tables)
                {
                    if (activeTables.Contains(table))
                    {
                        tableStatuses.Add(new TableStatus()
                        {
                            guid = table.Id.ToString(),
                            status = "busy",
                            reserveGUID = null
                        });
                    }
                    else if (currentReserves.Keys.Contains(table))
                    {
                        tableStatuses.Add(new TableStatus()
                        {
                            guid = table.Id.ToString(),
                            status = "reserved",
                            reserveGUID = currentReserves[table].ToString()
                        });
                    }
                    else
                    {
                        tableStatuses.Add(new TableStatus()
                        {
                            guid = table.Id.ToString(),
                            status = "free",
                            reserveGUID = null
                        });
                    }
                }
                return tableStatuses;
            }
            catch (JsonRpcException ex)
            {
                PluginContext.Log.Error($"Error in GetTables method {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Error in UpdateReserve method {ex}");
                throw new JsonRpcException(-27000, $"Error in GetTables method {ex}", null);
            }
        }

        [JsonRpcMethod("")]
        public object UpdateReserve(Guid? guid, DateTime date, DateTime registerTime, string number,
            DateTime? comingTime, DateTime? closingTime, Guest guest,
            int duration, string type, int guestCount, string status, string comment, string[] tablesGUIDs,
            bool? isRemind, string cancelReason, int? DepositSum)
        {
            try
            {
                // Rebuilds the call's arguments into the Reserve DTO that ReserveHelper works
                // with. A null tablesGUIDs makes ToList throw, which ends as a -27000 error, and a
                // null isRemind counts as "0".
                var requestReserve = new Reserve()
                {
                    Guid = guid,
                    Date = date,
                    Number = number,
                    Guest = guest,
                    Duration = duration,
                    Type = type,
                    GuestCount = guestCount,
                    Status = status,
                    Comment = comment,
                    TablesGUIDs = tablesGUIDs.ToList(),
                    IsRemind = isRemind == true ? "1" : "0",
                    CancelReason = cancelReason,
                    DepositSum = DepositSum
                };
                // Raised before any reserve work and lowered in the finally block, so it is false
                // again on every exit, including exceptions.
                ReserveHelper.IsRpcActive = true;
                // The edit session and payment type are obtained before validation and are passed
                // to ReserveHelper together with the resolved tables.
                IEditSession editSession = PluginContext.Operations.CreateEditSession();
                IPaymentType paymentType = ReserveHelper.GetPaymentType();

                var tables = new List<ITable>();
                // Durations up to 15 are rejected, so 16 is the smallest accepted value. The
                // exception becomes a -27000 JsonRpcException in the catch below.
                if (duration < 16)
                {
                    throw new Exception("Длительность резева не должна быть меньше 15 мин.");
                }
                // All table ids are resolved before ReserveHelper is called. A malformed GUID
                // makes Guid.Parse throw and an unknown id throws as well, so no reserve is
                // created or changed with a partial table list.
                foreach (var tableGuidString in requestReserve.TablesGUIDs)
                {
                    var table = PluginContext.Operations.TryGetTableById(Guid.Parse(tableGuidString)) ?? throw new Exception("Не удалось найти стол с guid " + tableGuidString);
                    tables.Add(table);
                }
                Guid reserveId;
                PrePayStatusType prePayStatus;
                // A missing reserve GUID means a new reserve is created; otherwise the existing
                // reserve is edited. Both paths return the reserve id and report the prepayment
                // outcome through prePayStatus.
                if (requestReserve.Guid == null)
                {
                    reserveId = ReserveHelper.CreateReserve(requestReserve, editSession, tables, paymentType, out prePayStatus);
                }
                else
                {
                    reserveId = ReserveHelper.UpdateReserve(requestReserve, editSession, tables, paymentType, out prePayStatus);
                }
                // The reply pairs the reserve id, as a string, with the PrePayStatusType value.
                return new
                {
                    reserveGUID = reserveId.ToString(),
                    comingPrePayStatus = prePayStatus
                };
            }
            catch (EntityAlreadyInUseException)
            {
                // This case is not logged. It reaches the caller as a successful result holding
                // this string, not as an RPC error.
                return "EntityAlreadyInUseException catched";
            }
            catch (JsonRpcException ex)
            {
                PluginContext.Log.Error($"Error in UpdateReserve method {ex}");
                throw ex;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Error in UpdateReserve method {ex}");
                throw new JsonRpcException(-27000, $"Error in UpdateReserve method {ex}", null);
            }
            finally
            {
                ReserveHelper.IsRpcActive = false;
            }
        }
    }
}
