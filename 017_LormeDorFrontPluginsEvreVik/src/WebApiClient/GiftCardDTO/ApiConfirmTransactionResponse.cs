/*
 * Reply to a confirmation: success flag, untyped error fields, reference, decimal balance, note,
 * pin code and an untyped point balance.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.GiftCardDTO
{
    public class ApiConfirmTransactionResponse
    {

        [JsonProperty("isSuccessful")]
        public bool IsSuccessful { get; set; }

        [JsonProperty("errorCode")]
        public object ErrorCode { get; set; }

        [JsonProperty("errorMessage")]
        public object ErrorMessage { get; set; }

        [JsonProperty("referenceNumber")]
        public string ReferenceNumber { get; set; }

        /// <summary>
        /// A plain decimal, so a JSON null here makes Newtonsoft throw while deserializing; an
        /// absent key leaves 0.
        /// </summary>
        [JsonProperty("balance")]
        public decimal Balance { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

        [JsonProperty("pinCode")]
        public string PinCode { get; set; }

        [JsonProperty("pointBalance")]
        public object PointBalance { get; set; }

    }
}
