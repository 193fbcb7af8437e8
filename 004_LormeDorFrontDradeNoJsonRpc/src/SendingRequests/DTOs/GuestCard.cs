/*
 * Holds one card of a guest for the SetOrder message, under the JSON keys cardNumber and
 * cardTrack.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.DradeNo.JsonRpc.SendingRequests.DTOs
{
    public class GuestCard
    {
        [JsonProperty(PropertyName = "cardNumber")]
        public string CardNumber { get; set; }
        [JsonProperty(PropertyName = "cardTrack")]
        public string CardTrack { get; set; }
    }
}
