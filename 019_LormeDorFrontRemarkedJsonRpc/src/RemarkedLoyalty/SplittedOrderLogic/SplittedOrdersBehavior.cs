/*
 * Keeps track of orders split from one master order for the loyalty integration, along with bonus
 * amounts and external data for those orders. Each group of split orders is stored in a cache
 * persisted to a JSON file, under the master order id, with a state per split order. ChangeState
 * and the bill-cancel check change an entry in place and then call UpdateOrderStateInCache to
 * store the group again. CalculateSplittedOrdersBonusSum divides the stored bonus between two
 * orders and records the parts in OrdersByBonusSum.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.SplittedOrderLogic.Models;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpf;
using LormeDor.Common.Cache;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.SplittedOrderLogic
{
    public static class SplittedOrdersBehavior
    {
        /// <summary>
        /// Filled by CalculateSplittedOrdersBonusSum with Dictionary.Add, which throws if the same
        /// order id is added twice.
        /// </summary>
        public static readonly Dictionary<Guid, decimal> OrdersByBonusSum = new Dictionary<Guid, decimal>();
        /// <summary>
        /// Maps a source order id to a new order id; an entry is removed once it has been written
        /// as external data.
        /// </summary>
        public static Dictionary<Guid, Guid> NewOrderIdsBySourceOrderId { get; } = new Dictionary<Guid, Guid>();
        public static IScreen CurrentScreen { get; set; }
        /// <summary>
        /// Created on first use of the class; the file lives in the plugin's data storage
        /// directory.
        /// </summary>
        public static SerializableCache<Guid, SplittedOrdersInfo> OrderIdBySplittedOrderInfo =
            new SerializableCache<Guid, SplittedOrdersInfo>(
                Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "SplittedOrders.json"));

        public static void AddSourceSpittedOrderIdExternalData(IOperationService operationService, IOrder order)
        {
            // With at most one point of sale in the host terminal group, no SplittedOrder external
            // data is written.
            var oneTerminal = PluginContext.Operations.GetTerminalsGroupPointsOfSale(PluginContext.Operations.GetHostTerminalsGroup()).Count <= 1;
            if(oneTerminal) return;
            
            if(!NewOrderIdsBySourceOrderId.TryGetValue(order.Id, out var newOrderId)) return;
            operationService.AddOrderExternalData("SplittedOrder", newOrderId.ToString(), false,
                order,
                LoyaltyProvider.Credentials);
            // Removing the entry means a later call for the same order writes nothing.
            NewOrderIdsBySourceOrderId.Remove(order.Id);
        }

        public static void CalculateSplittedOrdersBonusSum(List<IOrder> splittedOrders)
        {
            // If any order lacks an AddedBonuses value, nothing is split and OrdersByBonusSum
            // stays unchanged.
            if (splittedOrders.Any(o =>
                    string.IsNullOrEmpty(o.TryGetOrderExternalDataByKey("AddedBonuses"))))
                return;

            // The total is read from the first order only, with the current culture.
            var bonusSum =
                Convert.ToDecimal(
                    splittedOrders.First().TryGetOrderExternalDataByKey("AddedBonuses"));

            // Only the two orders with the smallest ResultSum are used; fewer than two throws, and
            // a zero combined sum throws on division.
            var orders = splittedOrders.OrderBy(s => s.ResultSum).ToList();
            var firstOrderSum = orders[0].ResultSum;
            var secondOrderSum = orders[1].ResultSum;
            decimal orderResultSum = firstOrderSum + secondOrderSum;

            var firstPercentage = firstOrderSum / orderResultSum;
            var secondPercentage = secondOrderSum / orderResultSum;

            decimal firstValue = Math.Round(bonusSum * firstPercentage, MidpointRounding.AwayFromZero);
            decimal secondvalue = Math.Round(bonusSum * secondPercentage, MidpointRounding.AwayFromZero);

            OrdersByBonusSum.Add(orders[0].Id, firstValue);
            // The second part becomes the remainder, so the two parts always add up to the bonus
            // total. Example: a bonus of 10 over sums 1 and 2 gives 10 × 1/3 = 3.33, rounded to 3,
            // and 10 − 3 = 7.
            secondvalue = bonusSum - firstValue;
            var diff = bonusSum - (firstValue + secondvalue);
            secondvalue -= diff;
            OrdersByBonusSum.Add(orders[1].Id, secondvalue);
        }

        public static void AddSplittedOrderInfoToDictionary(Guid masterOrderId, int masterOrderNumber,
            List<IOrder> splittedOrders)
        {
            // Every split order starts in the Bill state; calling again for the same master
            // replaces its group.
            OrderIdBySplittedOrderInfo.AddOrUpdate(masterOrderId,
                new SplittedOrdersInfo(
                    splittedOrders.ConvertAll(o =>
                        new SplittedOrder(SpittedOrderState.Bill, o.Id)), masterOrderNumber));
        }

        public static void ChangeState(IOrder order, SpittedOrderState state)
        {
            // Finds the group that holds the order, then the order's own entry; returns if the
            // order is in no group.
            var splittedOrder =
                OrderIdBySplittedOrderInfo.Items?
                    .FirstOrDefault(i => i.Orders.Any(o => o.OrderId.Equals(order.Id)))?.Orders
                    .FirstOrDefault(o => o.OrderId.Equals(order.Id));
            if (splittedOrder == null) return;
            splittedOrder.OrderState = state;
            UpdateOrderStateInCache(order);
        }

        public static bool IsAllSplittedOrderNotClosedAndCancelBill(IOrder order)
        {
            // Another order in the same group that is still in the Bill state.
            var firstSplitOrder = OrderIdBySplittedOrderInfo.Items?.FirstOrDefault(i => i.Orders.Any(o =>
                o.OrderId.Equals(order.Id)))?.Orders?.FirstOrDefault(o =>
                o.OrderState.Equals(SpittedOrderState.Bill) && !o.OrderId.Equals(order.Id));

            var currentSplittedOrder = OrderIdBySplittedOrderInfo.Items?.FirstOrDefault(i =>
                i.Orders.Any(o => o.OrderId.Equals(order.Id)))?.Orders?.FirstOrDefault(o =>
                o.OrderId.Equals(order.Id));

            if (firstSplitOrder != null && currentSplittedOrder != null)
            {
                // Cancels the bill of that other split order, not of the order passed in.
                var masterOrder = PluginContext.Operations.GetOrderById(firstSplitOrder.OrderId);
                PluginContext.Operations.CancelBill(masterOrder, LoyaltyProvider.Credentials);

                // Both orders move to BillCanceled, so a repeated call finds no other order in the
                // Bill state and returns false.
                firstSplitOrder.OrderState = SpittedOrderState.BillCanceled;
                currentSplittedOrder.OrderState = SpittedOrderState.BillCanceled;
                UpdateOrderStateInCache(order);
                return true;
            }

            return false;
        }

        public static bool IsAllOrdersIsDeleted(IOrder order)
        {
            // Returns false when the order belongs to no group.
            return OrderIdBySplittedOrderInfo.Items?.FirstOrDefault(i => i.Orders.Any(o => o.OrderId.Equals(order.Id)))
                ?.Orders?.All(o => o.OrderState.Equals(SpittedOrderState.Deleted)) == true;
        }

        public static bool IsAllOrdersIsClosed(IOrder order)
        {
            return OrderIdBySplittedOrderInfo.Items?.FirstOrDefault(i => i.Orders.Any(o => o.OrderId.Equals(order.Id)))
                ?.Orders?.All(o => o.OrderState.Equals(SpittedOrderState.Closed)) == true;
        }

        public static bool IsAnyOrdersIsClosed(IOrder order)
        {
            return OrderIdBySplittedOrderInfo.Items?.FirstOrDefault(i => i.Orders.Any(o => o.OrderId.Equals(order.Id)))
                ?.Orders.Any(o => o.OrderState.Equals(SpittedOrderState.Closed)) == true;
        }

        public static bool IsSplittedOrder(IOrder order)
        {
            return OrderIdBySplittedOrderInfo?.Items?.Any(i =>
                i.Orders.Any(o => o.OrderId.Equals(order.Id))) == true;
        }

        public static void AddBonusExternalDataToSplittedOrder(IOperationService operationService,
            decimal bonusSum, IOrder order)
        {
            // Stored as text; CalculateSplittedOrdersBonusSum reads it back with
            // Convert.ToDecimal.
            operationService.AddOrderExternalData("AddedBonuses",
                bonusSum.ToString(), false, order, LoyaltyProvider.Credentials);
        }

        private static void UpdateOrderStateInCache(IOrder order)
        {
            // Stores the group under its master order id again so that the changed state goes
            // through the cache.
            var orderIdBySplittedOrderInfo = OrderIdBySplittedOrderInfo.KeyValuePair
                ?.FirstOrDefault(i => i.Value.Orders.Any(o => o.OrderId == order.Id));
            if (orderIdBySplittedOrderInfo != null)
                OrderIdBySplittedOrderInfo.AddOrUpdate(orderIdBySplittedOrderInfo.Value.Key,
                    orderIdBySplittedOrderInfo.Value.Value);
        }

        /// <summary>
        /// Exceptions are logged and not rethrown.
        /// </summary>
        public static void BeforeDeleteOrder((IOrder, IUser, IViewManager) obj)
        {
            try
            {
                var order = obj.Item1;
                if (!IsSplittedOrder(obj.Item1)) return;
                ChangeState(order, SpittedOrderState.Deleted);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Got {e.GetType()} in {nameof(BeforeDeleteOrder)}", e);
            }
        }
    }
}
