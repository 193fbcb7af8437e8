namespace LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto
{
    /// <summary>
    /// Тип запрашиваемого заказа
    /// </summary>
    public enum ApiOrderType
    {
        /// <summary>
        /// Последний закрытый заказ
        /// </summary>
        LastOrder = 0,
        /// <summary>
        /// Корзина
        /// </summary>
        Cart = 1,
        /// <summary>
        /// Текущий заказ (оплачен)
        /// </summary>
        CurrentPaid = 2,
        /// <summary>
        /// Текущий заказ (не оплачен)
        /// </summary>
        CurrentNotPaid = 3
    }
}
