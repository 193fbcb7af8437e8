namespace LormeDor.Front.Plugins.QrCoffee.DTOs
{
    /// <summary>
    /// Maps a menu article (product number) to its PLU code.
    /// </summary>
    public class PluItem
    {
        public string OriginArticle { get; set; }
        public int PluCode { get; set; }
    }
}
