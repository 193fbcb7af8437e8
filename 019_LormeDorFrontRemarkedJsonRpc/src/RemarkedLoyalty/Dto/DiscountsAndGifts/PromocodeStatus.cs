using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.DiscountsAndGifts
{
    /// <summary>
    /// Статус промокода.
    /// </summary>
    public class PromocodeStatus
    {
        /// <summary>
        /// Статус.
        /// </summary>
        [JsonProperty("status")]
        public PromocodeStatusResponse Status { get; set; }

        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        [JsonProperty("error")]
        public string Error { get; set; }

        /// <summary>
        /// Промокод.
        /// </summary>
        [JsonProperty("promo")]
        public string Promo { get; set; }

        /// <summary>
        /// Сообщение для отображения кассиру.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
