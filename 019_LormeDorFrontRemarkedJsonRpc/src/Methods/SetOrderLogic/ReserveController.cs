/*
 * Holds a reserve and the set-order cache it was given, and on construction looks up the cache
 * entry keyed by the id of the reserve's first table.
 */
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;

namespace LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic
{
    internal class ReserveController
    {
        public IReserve Reserve { get; set; }
        public SetOrderCache SetOrderCache { get; set; }

        public ReserveController(IReserve Reserve, SetOrderCache SetOrderCache)
        {
            this.Reserve = Reserve;
            this.SetOrderCache = SetOrderCache;
            this.AddReserveInCache(Reserve);
        }
        
        public void AddReserveInCache(IReserve reserve)
        {
            // First throws InvalidOperationException when the reserve has no tables, so
            // construction fails for such a reserve.
            var reserveTableGuid = reserve.Tables.First().Id;
            
            SetOrderCache.Cache.TryGetById(reserveTableGuid, out var dataFromCache);
        }
    }
}
