/*
 * Promo code outcome with fixed values, 0 for Ok and 1 for Error.
 */
namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.DiscountsAndGifts
{
    public enum PromocodeStatusResponse
    {
        Ok = 0,
        Error = 1
    }
}
