/*
 * Result of holding a payment: the key of the payment system, the approved sum as an integer, and
 * a receipt.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.JsonRPC.DTO {
    public class PaymentHoldResult {
        [JsonProperty("paymentSystemKey")]
        public string PaymentSystemKey { get; set; }
        [JsonProperty("approvedSum")]
        public int ApprovedSum { get; set; }
        [JsonProperty("receipt")]
        public Receipt Receipt { get; set; }
    }
}
