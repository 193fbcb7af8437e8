/*
 * Order states: billed, bill cancelled, closed and deleted.
 */
namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.SplittedOrderLogic.Models
{
    public enum SpittedOrderState
    {
        Bill,
        BillCanceled,
        Closed,
        Deleted
    }
}
