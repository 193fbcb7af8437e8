/*
 * JSON body of one payment for the loyalty API. Null optional fields are left out of the output,
 * and PaymentType is written as its EnumMember string, for example BankCard as BANK.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.AzsLoyalty.WebApiClient.Dto
{
    public class ApiPayment
    {
        [JsonProperty("Oid")]
        public System.Guid Id { get; set; }

        [JsonProperty("Ref", NullValueHandling = NullValueHandling.Ignore)]
        public string Referal { get; set; } = null;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public PaymentType? PaymentType { get; set; } = null;

        [JsonProperty("AccountRef", NullValueHandling = NullValueHandling.Ignore)]
        public string WalletId { get; set; } = null;

        public decimal Amount { get; set; }
    }
}
