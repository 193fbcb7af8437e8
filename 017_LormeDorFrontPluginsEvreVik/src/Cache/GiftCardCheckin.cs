namespace LormeDor.Front.Plugins.EvreVik.Cache
{
    /// <summary>A gift card read for an order (or a kiosk session): card, gencode, transaction number, balance and the sum to redeem.</summary>
    public class GiftCardCheckin
    {
        public decimal Amount { get; set; }
        public decimal Balance { get; set; }
        public string TransactionNumber { get; set; }
        public string CardNumber { get; set; }
        public string GenCode { get; set; }
    }
}
