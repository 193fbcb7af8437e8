/*
 * One order line in the SetOrder message. Every field is a string, including count, price and
 * cost, so these values reach the JSON as quoted text rather than as numbers.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.DradeNo.JsonRpc.SendingRequests.DTOs
{
    public class OrderItem
    {
        [JsonProperty(PropertyName = "guid")]
        public string ItemId { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "count")]
        public string Count { get; set; }
        [JsonProperty(PropertyName = "price")]
        public string Price { get; set; }
        [JsonProperty(PropertyName = "discount")]
        public string Discount { get; set; }
        [JsonProperty(PropertyName = "cost")]
        public string Cost { get; set; }
    }
}
