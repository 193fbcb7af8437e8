/*
 * JSON shape of a payment type, pairing its string id with a display name.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods
{
    public class PaymentTypesDto
    {
        [JsonProperty("guid")]
        public string PaymentTypeId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
