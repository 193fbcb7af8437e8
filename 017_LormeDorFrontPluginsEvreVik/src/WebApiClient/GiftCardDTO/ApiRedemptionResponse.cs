/*
 * Gift card redemption reply: success flag and untyped error fields, reference, currency, amounts
 * and balances, card and mobile details, untyped points-style fields, a to-be-charged amount and a
 * RedeemShareDet list of shared amounts with their reload source.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.GiftCardDTO
{
    public class RedeemShareDet
    {

        [JsonProperty("sharedAmt")]
        public string SharedAmt { get; set; }

        [JsonProperty("reloadSource")]
        public string ReloadSource { get; set; }

    }


    public class ApiRedemptionResponse
    {
        [JsonProperty("isSuccessful")]
        public bool IsSuccessful { get; set; }

        [JsonProperty("errorCode")]
        public object ErrorCode { get; set; }

        [JsonProperty("errorMessage")]
        public object ErrorMessage { get; set; }

        [JsonProperty("referenceNumber")]
        public string ReferenceNumber { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        /// <summary>
        /// Amount and previousBalance come back as strings while balance is decimal?, so mixed
        /// arithmetic needs parsing first.
        /// </summary>
        [JsonProperty("amount")]
        public string Amount { get; set; }

        [JsonProperty("previousBalance")]
        public string PreviousBalance { get; set; }

        /// <summary>
        /// Nullable, so a JSON null or missing balance reads as null instead of throwing.
        /// </summary>
        [JsonProperty("balance")]
        public decimal? Balance { get; set; }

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
        /// These four keys and properties are spelled Postrings, and values bind only from JSON
        /// keys spelled that way.
        /// </summary>
        [JsonProperty("previousPostrings")]
        public object PreviousPostrings { get; set; }

        [JsonProperty("addedPostrings")]
        public object AddedPostrings { get; set; }

        [JsonProperty("redeemedPostrings")]
        public object RedeemedPostrings { get; set; }

        [JsonProperty("postringBalance")]
        public object PostringBalance { get; set; }

        [JsonProperty("bonusAmount")]
        public object BonusAmount { get; set; }

        [JsonProperty("initialBalance")]
        public string InitialBalance { get; set; }

        /// <summary>
        /// Untyped, so it may arrive as a number, string or object.
        /// </summary>
        [JsonProperty("toBeChargedAmt")]
        public object ToBeChargedAmt { get; set; }

        /// <summary>
        /// Null when the reply omits it.
        /// </summary>
        [JsonProperty("redeemShareDet")]
        public List<RedeemShareDet> RedeemShareDet { get; set; }

    }
}
