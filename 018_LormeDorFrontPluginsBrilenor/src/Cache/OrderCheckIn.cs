using LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto;

namespace LormeDor.Front.Plugins.Brilenor.Cache
{
    /// <summary>
    /// Класс для хранения информации по карте лояльности. 
    /// Используется, когда карта привязана к чуть не закрытому заказу.
    /// </summary>
    public class OrderCheckin
    {
        /// <summary>
        /// Stays null until a card is chosen; the cache logs ClientInfo.Id on load and on every
        /// change, so it must be set before storing.
        /// </summary>
        public InfoResponse ClientInfo { get; set; } = null;
        public int PointsToSpend { get; set; } //Сумма баллов к использованию.
    }
}
