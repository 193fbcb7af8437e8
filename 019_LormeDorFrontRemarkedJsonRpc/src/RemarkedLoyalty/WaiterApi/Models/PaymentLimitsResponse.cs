/*
 * Tells the waiter app how much bonus a guest may spend on an order; DepositSum is always zero.
 */
namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.WaiterApi.Models
{
    public class PaymentLimitsResponse
    {
        public PaymentLimitsResponse(decimal bonusSum)
        {
            BonusSum = bonusSum;
        }

        public decimal BonusSum { get; set; }
        public decimal DepositSum => decimal.Zero;
    }
}
