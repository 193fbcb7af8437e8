using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.GetGuest
{
    /// <summary>
    /// Запрос деталей о госте
    /// </summary>
    public class GetGuestRequest
    {
        /// <summary>
        /// Номер карты лояльности
        /// </summary>
        [JsonProperty("card")]
        public string CardNumber { get; set; }

        /// <summary>
        /// Номер телефона
        /// </summary>
        [JsonProperty("phone")]
        public string Phone { get; set; }
    }
}
