/*
 * Search key kind for a customer. The type-level StringEnumConverter together with EnumMember
 * makes it serialize as "phone" or "cardNumber".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.TransportApi
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CustomerSearchType
    {
        [JsonProperty("phone")]
        [EnumMember(Value = "phone")]
        Phone,

        [JsonProperty("cardNumber")]
        [EnumMember(Value = "cardNumber")]
        CardNumber,
    }
}
