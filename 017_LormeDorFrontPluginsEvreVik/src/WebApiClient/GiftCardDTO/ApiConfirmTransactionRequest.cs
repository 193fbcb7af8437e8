/*
 * Request confirming an earlier gift card transaction by reference number, sent with merchant,
 * terminal and cashier ids and a note under camelCase JSON keys.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.GiftCardDTO
{
    public class ApiConfirmTransactionRequest
    {

        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }

        [JsonProperty("terminalId")]
        public string TerminalId { get; set; }

        [JsonProperty("cashierId")]
        public string CashierId { get; set; }

        [JsonProperty("referenceNumber")]
        public string ReferenceNumber { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

    }
}
