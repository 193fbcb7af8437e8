using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.JsonRPC.DTO
{
    /// <summary>
    /// Result of an authorization hold at an outside payment system: the guest's points and their money equivalent.
    /// </summary>
    public class AuthHoldResult
    {
        [JsonProperty("paymentSystemKey")]
        public string PaymentSystemKey { get; set; }
        [JsonProperty("points")]
        public int Points { get; set; }
        [JsonProperty("pointsEquiv")]
        public int PointsEquiv { get; set; }
        [JsonProperty("extPaymentvalidate")]
        public string ExtPaymentvalidate { get; set; }
    }

    /// <summary>
    /// A receipt the kiosk prints: the template's name and the values put into it.
    /// </summary>
    public class Receipt
    {
        [JsonProperty("template")]
        public string Template { get; set; }
        [JsonProperty("arguments")]
        public System.Collections.Generic.Dictionary<string, string> Arguments { get; set; }
    }
}
