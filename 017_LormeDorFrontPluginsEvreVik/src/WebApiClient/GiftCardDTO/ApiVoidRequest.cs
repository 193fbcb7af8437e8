/*
 * Gift card void request naming the current merchant, terminal and cashier alongside the original
 * ones, plus transaction and reference numbers, reason and note.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.GiftCardDTO
{
    public class ApiVoidRequest
    {

        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }

        [JsonProperty("terminalId")]
        public string TerminalId { get; set; }

        [JsonProperty("cashierId")]
        public string CashierId { get; set; }

        [JsonProperty("originalMerchantId")]
        public string OriginalMerchantId { get; set; }

        [JsonProperty("originalTerminalId")]
        public string OriginalTerminalId { get; set; }

        [JsonProperty("originalCashierId")]
        public string OriginalCashierId { get; set; }

        /// <summary>
        /// Unlike the reversal request, this carries a referenceNumber and no originalTransNumber
        /// field.
        /// </summary>
        [JsonProperty("transactionNumber")]
        public string TransactionNumber { get; set; }

        [JsonProperty("referenceNumber")]
        public string ReferenceNumber { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

    }
}
