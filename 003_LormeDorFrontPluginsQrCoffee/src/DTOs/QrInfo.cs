namespace LormeDor.Front.Plugins.QrCoffee.DTOs
{
    /// <summary>
    /// One code of an order: a product group with its signed packet and the text printed with it.
    /// </summary>
    public class QrInfo
    {
        public string Name { get; set; }
        public string Size { get; set; }
        public string Code { get; set; }
        public string Amount { get; set; }
        public string PrintDateTime { get; set; }
        public string ShopName { get; set; }
    }
}
