/*
 * Gift card balance reply mapped by explicit JsonProperty keys: success flag, error details,
 * reference, currency, amounts, card and mobile identifiers, expiry and points figures.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.GiftCardDTO
{
    public class ApiBalanceResponse

    {

        [JsonProperty("isSuccessful")]
        public bool IsSuccessful { get; set; }

        /// <summary>
        /// Typed object so Newtonsoft accepts any JSON type here: a string stays a string, a whole
        /// number becomes long, a nested object becomes JObject; callers must check the runtime
        /// type.
        /// </summary>
        [JsonProperty("errorCode")]
        public object ErrorCode { get; set; }

        [JsonProperty("errorMessage")]
        public object ErrorMessage { get; set; }

        [JsonProperty("referenceNumber")]
        public string ReferenceNumber { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        /// <summary>
        /// Nullable decimals take JSON null without error, unlike a plain decimal.
        /// </summary>
        [JsonProperty("amount")]
        public decimal? Amount { get; set; }

        [JsonProperty("previousBalance")]
        public decimal? PreviousBalance { get; set; }

        /// <summary>
        /// Balance is text here although amount and previousBalance are decimal?, so parse it
        /// before comparing.
        /// </summary>
        [JsonProperty("balance")]
        public string Balance { get; set; }

        [JsonProperty("expireDate")]
        public string ExpireDate { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

        [JsonProperty("mobileNo")]
        public string MobileNo { get; set; }

        [JsonProperty("cardNumber")]
        public string CardNumber { get; set; }

        [JsonProperty("pinCode")]
        public string PinCode { get; set; }

        [JsonProperty("cardType")]
        public string CardType { get; set; }

        /// <summary>
        /// Points fields are untyped like ErrorCode.
        /// </summary>
        [JsonProperty("previousPoints")]
        public object PreviousPoints { get; set; }

        [JsonProperty("addedPoints")]
        public object AddedPoints { get; set; }

        [JsonProperty("redeemedPoints")]
        public object RedeemedPoints { get; set; }

        [JsonProperty("pointBalance")]
        public object PointBalance { get; set; }

        [JsonProperty("bonusAmount")]
        public object BonusAmount { get; set; }

        [JsonProperty("initialBalance")]
        public decimal? InitialBalance { get; set; }

        [JsonProperty("maxReloadAmount")]
        public decimal? MaxReloadAmount { get; set; }

    }
}
