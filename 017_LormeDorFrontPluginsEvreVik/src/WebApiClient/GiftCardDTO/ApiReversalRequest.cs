/*
 * Gift card reversal request: the current merchant, terminal, cashier and transaction number sit
 * beside the original merchant, terminal, cashier and transaction number, with reason, note,
 * track2 data and card number.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.GiftCardDTO
{
    public class ApiReversalRequest
    {

        /// <summary>
        /// All values are strings under camelCase keys.
        /// </summary>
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

        [JsonProperty("originalTransNumber")]
        public string OriginalTransNumber { get; set; }

        [JsonProperty("transactionNumber")]
        public string TransactionNumber { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

        [JsonProperty("track2Data")]
        public string Track2Data { get; set; }

        /// <summary>
        /// Key is cardNo here, whereas the redemption request uses cardNumber.
        /// </summary>
        [JsonProperty("cardNo")]
        public string CardNo { get; set; }

    }
}
