using LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto;

namespace LormeDor.Front.Plugins.EvreVik.Cache
{
    /// <summary>
    /// A Share member attached to an order (or a kiosk session): the member lookup, the card, whether the order
    /// earns or burns points, the points to burn and the order's snapshot.
    /// </summary>
    public class OrderCheckin
    {
        public ApiMemberLookupResponse ClientInfo { get; set; }
        public string CardInfo { get; set; }
        public PaymentProcessor.PayOption EarnOrBurn { get; set; }
        public decimal PointsToSpend { get; set; }
        public OrderCache Order { get; set; }
    }
}
