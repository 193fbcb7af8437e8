/*
 * Void reply: success flag, untyped error fields, note, a decimal balance, and handling fee and
 * previous balance as strings.
 */
using Newtonsoft.Json;


namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.GiftCardDTO
{
    public class ApiVoidResponse
    {

        [JsonProperty("isSuccessful")]
        public bool IsSuccessful { get; set; }

        [JsonProperty("errorCode")]
        public object ErrorCode { get; set; }

        [JsonProperty("errorMessage")]
        public object ErrorMessage { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

        /// <summary>
        /// Non-nullable, so an absent key reads 0 and a JSON null throws during deserialization.
        /// </summary>
        [JsonProperty("balance")]
        public decimal Balance { get; set; }

        [JsonProperty("handlingFee")]
        public string HandlingFee { get; set; }

        [JsonProperty("previousBalance")]
        public string PreviousBalance { get; set; }

    }
}
