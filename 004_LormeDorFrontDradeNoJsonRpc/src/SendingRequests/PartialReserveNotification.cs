/*
 * Caches each reserve's last reported state by id and sends an update through
 * EntityChangedRequestSender only for a new reserve or when a compared field has changed.
 * GetInstance returns one lazily created shared instance. AddOrUpdate looks the reserve up,
 * compares it field by field with the cached Reserve DTO, logs the per-field results, then sends
 * and replaces the cache entry. CompareTables and ComparePhones supply the order-insensitive list
 * checks used in that comparison.
 */
using LormeDor.Front.DradeNo.JsonRpc.Cache.DTOs;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Organization.Sections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Front.DradeNo.JsonRpc.SendingRequests
{
    internal class PartialReserveNotification
    {
        private static PartialReserveNotification _instance { get; set; }

        /// <summary>
        /// Maps reserve id to the last state that was sent, and entries are replaced whole rather
        /// than edited in place.
        /// </summary>
        public Dictionary<Guid, Reserve> ReserveCollection { get; set; }

        private PartialReserveNotification()
        {
            ReserveCollection = new Dictionary<Guid, Reserve>();
        }

        /// <summary>
        /// Returns the same object after the first call, so every caller shares one
        /// ReserveCollection.
        /// </summary>
        public static PartialReserveNotification GetInstance()
        {
            if (_instance == null)
            {
                Resto.Front.Api.PluginContext.Log.Info("PartialReserveNotification Instance constructed");
                _instance = new PartialReserveNotification();
            }
            return _instance;
        }

        public void AddOrUpdate(IReserve reserveFromIiko)
        {
            if (ReserveCollection.TryGetValue(reserveFromIiko.Id, out var reserveInCollection))
            {
                // A cached reserve whose status is Closed is dropped from the dictionary, but the
                // local reserveInCollection is still used for the comparison below. If nothing
                // differs, the entry stays removed, so the next call for this id is handled as a
                // new reserve and sends an update.
                if (reserveInCollection.Status == Resto.Front.Api.Data.Brd.ReserveStatus.Closed)
                    ReserveCollection.Remove(reserveInCollection.Id);
                // isSameOrder is true only when both the new and the cached reserve have
                // orders with the same id. If either side has no order it stays false.
                var isSameOrder = false;
                if (reserveFromIiko.Order != null && reserveInCollection.Order != null)
                    isSameOrder = reserveFromIiko.Order.Id.Equals(reserveInCollection.Order.Id);
                // Any single difference triggers an update. The last term compares ShouldRemind
                // against (cached ShouldRemind AND same order), so a reserve with ShouldRemind
                // true and no matching order is always seen as changed. Client.Name and Comment
                // are compared with static string.Equals, so a null there does not throw.
                if (!(reserveFromIiko.Client.Id.Equals(reserveInCollection.Client.Id) &&
                    string.Equals(reserveFromIiko.Client.Name, reserveInCollection.Client.Name) &&
                    ComparePhones(reserveInCollection.Client.Phones.Select(p => p.Value).ToList(), reserveFromIiko.Client.Phones.Select(p => p.Value).ToList()) &&
                    reserveFromIiko.EstimatedStartTime.Equals(reserveInCollection.EstimatedStartTime) &&
                    string.Equals(reserveFromIiko.Comment, reserveInCollection.Comment) &&
                    reserveFromIiko.Status == reserveInCollection.Status &&
                    CompareTables(reserveInCollection.Tables.Select(t => t.Id).ToList(), reserveFromIiko.Tables.Select(t => t.Id).ToList()) &&
                    reserveFromIiko.GuestsCount.Equals(reserveInCollection.GuestsCount) &&
                    reserveFromIiko.Duration.Equals(reserveInCollection.Duration) &&
                    reserveFromIiko.ShouldRemind.Equals(reserveInCollection.ShouldRemind && isSameOrder)))
                {
                    // Logs a per-field comparison result to help see which difference caused the
                    // update. These lines only log and do not affect what is sent or cached.
                    Resto.Front.Api.PluginContext.Log.Info("--------------------------------------------------------------------------------------------");
                    Resto.Front.Api.PluginContext.Log.Info($"Client Id:          {reserveFromIiko.Client.Id.Equals(reserveInCollection.Client.Id)}");
                    Resto.Front.Api.PluginContext.Log.Info($"Client Name:        {string.Equals(reserveFromIiko.Client.Name, reserveInCollection.Client.Name)}");
                    Resto.Front.Api.PluginContext.Log.Info($"Client Phones:      {reserveFromIiko.Client.Phones.Select(p => p.Value).ToList().Equals(reserveInCollection.Client.Phones.Select(p => p.Value).ToList())}");
                    Resto.Front.Api.PluginContext.Log.Info($"EstimatedStartTime: {reserveFromIiko.EstimatedStartTime.Equals(reserveInCollection.EstimatedStartTime)}");
                    Resto.Front.Api.PluginContext.Log.Info($"Comment:            {string.Equals(reserveFromIiko.Comment, reserveInCollection.Comment)}");
                    Resto.Front.Api.PluginContext.Log.Info($"Status:             {reserveFromIiko.Status.Equals(reserveInCollection.Status)}");
                    Resto.Front.Api.PluginContext.Log.Info($"Tables:             {CompareTables(reserveInCollection.Tables.Select(t => t.Id).ToList(), reserveFromIiko.Tables.Select(t => t.Id).ToList())}");
                    Resto.Front.Api.PluginContext.Log.Info($"GuestsCount:        {reserveFromIiko.GuestsCount.Equals(reserveInCollection.GuestsCount)}");
                    Resto.Front.Api.PluginContext.Log.Info($"Duration:           {reserveFromIiko.Duration.Equals(reserveInCollection.Duration)}");
                    Resto.Front.Api.PluginContext.Log.Info($"ShouldRemind:       {reserveFromIiko.ShouldRemind.Equals(reserveInCollection.ShouldRemind)}");
                    Resto.Front.Api.PluginContext.Log.Info($"Order Id:           {isSameOrder}");

                    Resto.Front.Api.PluginContext.Log.Info($"Curr reserve start time: {reserveInCollection.EstimatedStartTime} | " +
                        $"New reserve start time: {reserveFromIiko.EstimatedStartTime}");
                    Resto.Front.Api.PluginContext.Log.Info("--------------------------------------------------------------------------------------------");
                    // The cached DTO copies its fields from the incoming reserve. GuestsComingTime
                    // is stored but not compared above, so a change in it alone does not trigger
                    // an update.
                    var newReserve = new Reserve
                    {
                        Id = reserveFromIiko.Id,
                        Client = reserveFromIiko.Client,
                        GuestsComingTime = reserveFromIiko.GuestsComingTime,
                        EstimatedStartTime = reserveFromIiko.EstimatedStartTime,
                        Comment = reserveFromIiko.Comment,
                        Status = reserveFromIiko.Status,
                        Tables = reserveFromIiko.Tables,
                        GuestsCount = reserveFromIiko.GuestsCount,
                        Duration = reserveFromIiko.Duration,
                        ShouldRemind = reserveFromIiko.ShouldRemind,
                        Order = reserveFromIiko.Order
                    };
                    // Sending before the cache is replaced means a throwing sender leaves the
                    // previous state cached, unless the Closed check removed it, so the same
                    // change is detected again on the next call.
                    EntityChangedRequestSender.UpdateReserve(newReserve);
                    // Remove before Add keeps Add from throwing on the existing key. Remove does
                    // nothing when the Closed check above already took the entry out.
                    ReserveCollection.Remove(reserveFromIiko.Id);
                    ReserveCollection.Add(reserveFromIiko.Id, newReserve);
                }
                else
                {
                    Resto.Front.Api.PluginContext.Log.Warn($"Reserve \"{reserveFromIiko.Id}\" has not changed. Update will not be sent.");
                }
            }
            else
            {
                var newReserve = new Reserve
                {
                    Id = reserveFromIiko.Id,
                    Client = reserveFromIiko.Client,
                    GuestsComingTime = reserveFromIiko.GuestsComingTime,
                    EstimatedStartTime = reserveFromIiko.EstimatedStartTime,
                    Comment = reserveFromIiko.Comment,
                    Status = reserveFromIiko.Status,
                    Tables = reserveFromIiko.Tables,
                    GuestsCount = reserveFromIiko.GuestsCount,
                    Duration = reserveFromIiko.Duration,
                    ShouldRemind = reserveFromIiko.ShouldRemind,
                    Order = reserveFromIiko.Order
                };
                // Here the reserve is cached before it is sent, so if the send throws, an
                // identical later call finds it unchanged and sends nothing.
                ReserveCollection.Add(reserveFromIiko.Id, newReserve);
                EntityChangedRequestSender.UpdateReserve(newReserve);
            }
        }

        /// <summary>
        /// Treats the lists as equal when they have the same count and every old id is found in the
        /// new list, ignoring order. So [A,B] vs [B,A] is equal and [A,B] vs [A,C] is not.
        /// Duplicates are not counted, so [A,A,B] vs [A,B,B] also compares equal.
        /// </summary>
        private bool CompareTables(List<Guid> oldTables, List<Guid> newTables)
        {
            bool tablesEqual = true;
            if (oldTables.Count == newTables.Count)
            {
                foreach (Guid t in oldTables)
                {
                    if (!newTables.Contains(t))
                    {
                        tablesEqual = false;
                        break;
                    }
                }
            }
            else
            {
                tablesEqual = false;
            }

            return tablesEqual;
        }

        /// <summary>
        /// Uses the same rule as CompareTables, applied to phone strings. Contains uses default
        /// string equality, so the match is exact and case-sensitive, and a phone written with
        /// different spacing counts as changed.
        /// </summary>
        private bool ComparePhones(List<string> oldPhones, List<string> newPhones)
        {
            bool phonesEqual = true;
            if (oldPhones.Count == newPhones.Count)
            {
                foreach (var t in oldPhones)
                {
                    if (!newPhones.Contains(t))
                    {
                        phonesEqual = false;
                        break;
                    }
                }
            }
            else
            {
                phonesEqual = false;
            }

            return phonesEqual;
        }
    }
}
