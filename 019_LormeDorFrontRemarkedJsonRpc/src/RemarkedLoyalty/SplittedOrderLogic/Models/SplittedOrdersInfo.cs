/*
 * Plain data holders: one pairs a split order's Guid with its state, the other groups a list of
 * those under one master order number. Both constructors only store the values given.
 */
namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.SplittedOrderLogic.Models;

using System.Collections.Generic;

public class SplittedOrder
{
	public SplittedOrder(SpittedOrderState orderState, System.Guid orderId)
	{
		this.OrderId = orderId;
		this.OrderState = orderState;
	}

	public System.Guid OrderId { get; set; }
	public SpittedOrderState OrderState { get; set; }
}
public class SplittedOrdersInfo
{
	public SplittedOrdersInfo(List<SplittedOrder> orders, int masterOrderNumber)
	{
		this.Orders = orders;
		this.MasterOrderNumber = masterOrderNumber;
	}

	public int MasterOrderNumber { get; set; }
	public List<SplittedOrder> Orders { get; set; }
}
