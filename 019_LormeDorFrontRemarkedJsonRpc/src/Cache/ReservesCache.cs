/*
 * Keeps a file-backed link from an order id to the reserve it came from, plus the local time the
 * link was recorded, in a JSON file in the plugin's data storage directory. CheckAndAdd records a
 * link when an order plausibly comes from a reserve. TryGetReserveByOrderId and GetTimeReserve
 * read the link back. DeleteReserve drops a link, and TryGetReserveByOrderId also drops it when
 * the front API no longer knows the reserve.
 */
using System;
using System.IO;
using Resto.Front.Api;
using LormeDor.Common.Cache;
using System.Linq;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;

namespace LormeDor.Front.Remarked.JsonRpc.Cache
{
    public class ReservesCache
    {
        private const string _fileName = @"ReservesCache.json";
        private SerializableCache<ReserveTime> _cache { get; set; }
        /// <summary>
        /// Built in a field initializer, so PluginContext must already be set up when an instance
        /// is created.
        /// </summary>
        private readonly string _cacheFilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(),
            _fileName);

        /// <summary>
        /// Init and reserve cache 
        /// </summary>
        public ReservesCache()
        {
            _cache = new SerializableCache<ReserveTime>(_cacheFilePath);
        }

        /// <summary>
        /// Check and add in cache last orders
        /// </summary>
        public void CheckAndAdd(IReserve reserve, IOrder order)
        {
            if (reserve == null || order == null)
                return;
            if (reserve.GuestsComingTime is not { } guestsComingTime)
                return;
            // The coming time must be later than two seconds before the order opened, and the two
            // must share at least one table. With the order opened at 12:00:00, a coming time of
            // 11:59:59 gives -1000 and passes, while 11:59:57 gives -3000 and fails.
            if ((guestsComingTime - order.OpenTime).TotalMilliseconds > -2000 &&
                reserve.Tables.Any(a => order.Tables.Contains(a)))
            {
                // Keyed by order id, with the current local time as the link time.
                _cache.AddOrUpdate(order.Id, new ReserveTime(reserve.Id, DateTime.Now));
            }
        }

        /// <summary>
        /// info exist reserve or not
        /// </summary>
        /// <param name="id">ReserveId</param>
        /// <returns></returns>
        public bool IsExistReserve(Guid id)
        {
            // Checks every cached item, so the cost grows with the size of the cache.
            return _cache.Items.Any(a => a.Id == id);
        }

        /// <summary>
        /// Call like close cache
        /// </summary>
        /// <param name="orderId"></param>
        public void DeleteReserve(Guid orderId)
        {
            _cache.Delete(orderId);
        }

        /// <summary>
        /// Find reserve by orderId
        /// </summary>
        /// <param name="orderId">OrderId</param>
        /// <returns>null, in not cache or in frontApi</returns>
        public IReserve TryGetReserveByOrderId(Guid orderId)
        {
            try
            {
                // A miss returns null without calling the front API.
                if (_cache.TryGetById(orderId, out ReserveTime reserveTime))
                {
                    return PluginContext.Operations.GetReserveById(reserveTime.Id);
                }
                return null;
            }
            catch (EntityNotFoundException ex)
            {
                // The reserve is gone from the front, so the stale link is removed and later
                // lookups skip the API call.
                _cache.Delete(orderId);
                PluginContext.Log.Warn(
                    $"Got {ex.GetType()} in {nameof(TryGetReserveByOrderId)}, IReserve with id {orderId} will be delete from reserve cache!");
                return null;
            }
            catch (Exception ex)
            {
                // Any other failure keeps the cached entry and only logs it.
                PluginContext.Log.Error($"Got {ex.GetType()} in {nameof(TryGetReserveByOrderId)}", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the time the link was recorded. When the order is not cached or the read fails,
        /// it returns the current time, so callers cannot tell a missing entry from a fresh one.
        /// </summary>
        public DateTime GetTimeReserve(Guid orderId)
        {
            try
            {
                if (_cache.TryGetById(orderId, out ReserveTime reserveTime))
                {
                    return reserveTime.CreatedTime;
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"GetTimeReserve   ", ex);
            }

            return DateTime.Now;
        }
    }

    /// <summary>
    /// Cache value pairing the reserve id with the local time its link to an order was recorded.
    /// </summary>
    internal class ReserveTime
    {
        public ReserveTime(Guid id, DateTime createByRequestAt)
        {
            Id = id;
            CreatedTime = createByRequestAt;
        }

        public Guid Id { get; set; }
        public DateTime CreatedTime { get; set; }
    }
}
