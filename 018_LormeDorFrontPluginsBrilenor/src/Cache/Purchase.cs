namespace LormeDor.Front.Plugins.Brilenor.Cache
{
    /// <summary>
    /// Класс для хранения информации по покупке с картой лояльности.
    /// </summary>
    public class Purchase
    {
        /// <summary>
        /// Card identifier, the same value that is sent to the loyalty server.
        /// </summary>
        public string ClientId { get; set; } //Идентификатор карты клиента.
        public int Points { get; set; } //Использовано баллов.
        /// <summary>
        /// Purchase total as a decimal, to avoid rounding the money amount.
        /// </summary>
        public decimal Price { get; set; } //Сумма покупки.
    }
}
