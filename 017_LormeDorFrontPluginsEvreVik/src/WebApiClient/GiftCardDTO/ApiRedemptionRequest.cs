/*
 * Gift card redemption request sent under camelCase JSON keys: merchant, terminal, cashier and
 * transaction number, card fields such as number, track2 data, pin and bin, and amount, basket,
 * points and payment fields. Every property is a string, so numbers and dates reach the JSON
 * already formatted as text.
 */
using Newtonsoft.Json;


namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.GiftCardDTO
{
    public class ApiRedemptionRequest
    {
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }

        [JsonProperty("terminalId")]
        public string TerminalId { get; set; }

        [JsonProperty("cashierId")]
        public string CashierId { get; set; }

        [JsonProperty("transactionNumber")]
        public string TransactionNumber { get; set; }

        [JsonProperty("gencode")]
        public string Gencode { get; set; }

        [JsonProperty("cardNumber")]
        public string CardNumber { get; set; }

        [JsonProperty("track2Data")]
        public string Track2Data { get; set; }

        /// <summary>
        /// Amount is text; the caller fixes its decimal format before sending.
        /// </summary>
        [JsonProperty("amount")]
        public string Amount { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        /// <summary>
        /// Date as text, with its format set by the caller.
        /// </summary>
        [JsonProperty("validityDate")]
        public string ValidityDate { get; set; }

        [JsonProperty("mobileNo")]
        public string MobileNo { get; set; }

        [JsonProperty("basketAmount")]
        public string BasketAmount { get; set; }

        [JsonProperty("basketCategories")]
        public string BasketCategories { get; set; }

        [JsonProperty("pinCode")]
        public string PinCode { get; set; }

        /// <summary>
        /// Key kept as upper-case EAN128, unlike the camelCase keys around it.
        /// </summary>
        [JsonProperty("EAN128")]
        public string EAN128 { get; set; }

        [JsonProperty("bin")]
        public string Bin { get; set; }

        [JsonProperty("pointToRedeem")]
        public string PointToRedeem { get; set; }

        [JsonProperty("paymentMean")]
        public string PaymentMean { get; set; }

        [JsonProperty("paymentAmount")]
        public string PaymentAmount { get; set; }

    }
}
