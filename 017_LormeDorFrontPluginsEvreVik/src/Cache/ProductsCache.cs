namespace LormeDor.Front.Plugins.EvreVik.Cache
{
    /// <summary>A product line of a cached order.</summary>
    public class ProductsCache
    {
        public decimal Amount { get; set; }
        public decimal Cost { get; set; }
        public string FastCode { get; set; }
    }
}
