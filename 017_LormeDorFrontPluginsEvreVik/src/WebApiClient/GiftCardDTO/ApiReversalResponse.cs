/*
 * Reversal reply with success flag, untyped error fields, an integer handling fee, previous and
 * current decimal balances and a note.
 */
using Newtonsoft.Json;


namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.GiftCardDTO
{
    public class ApiReversalResponse
    {

        [JsonProperty("isSuccessful")]
        public bool IsSuccessful { get; set; }

        [JsonProperty("errorCode")]
        public object ErrorCode { get; set; }

        [JsonProperty("errorMessage")]
        public object ErrorMessage { get; set; }

        /// <summary>
        /// Value-typed fee and balances default to 0 when absent, and a JSON null in any of them
        /// makes Newtonsoft throw.
        /// </summary>
        [JsonProperty("handlingFee")]
        public int HandlingFee { get; set; }

        [JsonProperty("previousBalance")]
        public decimal PreviousBalance { get; set; }

        [JsonProperty("balance")]
        public decimal Balance { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

    }
}
