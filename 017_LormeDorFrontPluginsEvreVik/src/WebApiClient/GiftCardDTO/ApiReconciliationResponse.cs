/*
 * Reconciliation reply; IsSuccessful is read from the JSON key isSuccess, not isSuccessful as in
 * the other gift card replies, and stays false when that key is absent.
 */
using Newtonsoft.Json;


namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.GiftCardDTO
{
    public class ApiReconciliationResponse
    {
        [JsonProperty("isSuccess")]
        public bool IsSuccessful { get; set; }

        [JsonProperty("errorCode")]
        public object ErrorCode { get; set; }

        [JsonProperty("errorMessage")]
        public object ErrorMessage { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

    }
}
