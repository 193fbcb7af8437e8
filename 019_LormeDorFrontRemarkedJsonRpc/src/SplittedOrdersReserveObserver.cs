/*
 * Links orders made by a split back to the reserve of the order they came from. OnOrderSplitted
 * records which orders each source order was split into. HandleOrder runs on an order change and
 * finds the split group that holds the changed order. It looks up that group's reserve by the
 * source order's id and drops cached reserve data once the group is closed or deleted. It then
 * passes the group on to Order.SetOrderForSplittedOrders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.SplittedOrderLogic;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.SplittedOrderLogic.Models;
using LormeDor.Front.Remarked.JsonRpc.Methods.UpdateReserveLogic;
using LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;

namespace LormeDor.Front.Remarked.JsonRpc
{
	public class SplittedOrdersReserveObserver
	{
		/// <summary>
		/// Keyed by order id: the time and status of the last accepted event for that order, read
		/// and replaced by IsRepeatedRequest.
		/// </summary>
		private static readonly Dictionary<Guid, (DateTime CreationTime, OrderStatus Status)> RepeatedRequests = new Dictionary<Guid, (DateTime, OrderStatus)>();
		
		/// <summary>
		/// Item1 is the source order and Item2 the ids it was split into; each id is resolved to an
		/// order and registered under the source order's id and number.
		/// </summary>
		public static void OnOrderSplitted((IOrder, Guid[], IUser) obj)
		{
			var guids = obj.Item2
				.Select(id => PluginContext.Operations.GetOrderById(id)).ToList();
			SplittedOrdersBehavior.AddSplittedOrderInfoToDictionary(obj.Item1.Id, obj.Item1.Number, guids);
		}
		
		public static void HandleOrder(IOrder order)
		{
			if (IsRepeatedRequest(order))
			{
				return;
			}
			
			// The key of the matching entry is the source order's id. When no group contains the
			// order, FirstOrDefault yields a default pair whose Value is null.
			var splittedOrdersInfoBySplittedOrderGuid = SplittedOrdersBehavior.OrderIdBySplittedOrderInfo
				.KeyValuePair?.FirstOrDefault(i =>
					i.Value.Orders.Any(o => o.OrderId.Equals(order.Id)));
			
			// Covers both a missing dictionary (null from ?.) and no matching group (null Value).
			if(!splittedOrdersInfoBySplittedOrderGuid.HasValue || splittedOrdersInfoBySplittedOrderGuid.Value.Value == null)
				return;
			
			var orderId = splittedOrdersInfoBySplittedOrderGuid.Value.Key;
			// Reserves are cached under the source order's id, not under a split order's id.
			var reserve = RemarkedPlugin.ReservesCache.TryGetReserveByOrderId(orderId);
			
			if (SplittedOrdersBehavior.IsAllOrdersIsClosed(order) && reserve != null)
			{
				// The cache entry is removed by the source order's id, the one it was looked up by.
				RemarkedPlugin.ReservesCache.DeleteReserve(orderId);
			}
			
			if (SplittedOrdersBehavior.IsAllOrdersIsDeleted(order) && reserve != null)
			{
				Reserves.Update(reserve, "cancel", DateTime.Now); // тут вместо кансел должно быть deleted, но его нет в remarked
				
				if (RemarkedPlugin.ReservesObjectCache.Contains(reserve.Id))
				{
					RemarkedPlugin.ReservesObjectCache.Delete(reserve.Id);
				}
			}
			
			// The reserve variable still holds the reserve even if its cache entry was just
			// deleted above.
			if (reserve != null)
				Order.SetOrderForSplittedOrders(
					(splittedOrdersInfoBySplittedOrderGuid.Value.Key, splittedOrdersInfoBySplittedOrderGuid.Value.Value),
					reserve);
			else
				Order.SetOrderForSplittedOrders(
					(splittedOrdersInfoBySplittedOrderGuid.Value.Key, splittedOrdersInfoBySplittedOrderGuid.Value.Value),
					null);	
		}

		private static bool IsRepeatedRequest(IOrder order)
		{
			var success = RepeatedRequests.TryGetValue(order.Id, out var lastRequestInfo);
			if (success)
			{
				// Example: two events with the same status at 12:00:00 and 12:00:01 give true for
				// the second. A third at 12:00:03, or one with a new status, is accepted. A
				// dropped event does not refresh the timestamp.
				if (lastRequestInfo.CreationTime.AddSeconds(2) > DateTime.Now 
				    && lastRequestInfo.Status == order.Status)
				{
					return true;
				}
				
				RepeatedRequests.Remove(order.Id);
			}
			
			RepeatedRequests.Add(order.Id, (DateTime.Now, order.Status));
			return false;
		}
	}
}
