namespace LormeDor.Front.Plugins.Gmoji.ApiClient
{
    /// <summary>
    /// Купон (джипон) Gmoji на товар
    /// </summary>
    public class Jipon
    {
        public long Id { get; set; }

        public string Code { get; set; }

        public JiponProduct Product { get; set; }

        /// <summary>
        /// Состояние купона на сервере: active или spent
        /// </summary>
        public string State { get; set; }

        public bool IsActive()
        {
            return State == "active";
        }
    }

    /// <summary>
    /// Товар, на который выдан купон
    /// </summary>
    public class JiponProduct
    {
        public string Name { get; set; }

        public decimal Price { get; set; }
    }
}
