/*
 * Marks orders in the plugin's custom data under their id, storing the status as the value; TryGet
 * reports only whether a non-empty value exists, and Remove clears it.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    public static class ClosedOrdersCache
    {
        public static void AddOrUpdate(IOrder order) =>
            PluginContext.Operations.AddOrUpdateCustomData(order.Id.ToString(), order.Status.ToString());

        public static bool TryGet(IOrder order) =>
            !string.IsNullOrEmpty(PluginContext.Operations.TryGetCustomData(order.Id.ToString()));

        public static void Remove(IOrder order) =>
            PluginContext.Operations.TryRemoveCustomData(order.Id.ToString());
    }
}
