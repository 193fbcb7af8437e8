/*
 * Describes the guest attached to a SetOrder message, using the camelCase JSON keys set by the
 * attributes. SetOrderLogic.GetGuestInfo fills it from the client of a reserve.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.DradeNo.JsonRpc.SendingRequests.DTOs
{
    public class OrderGuest
    {
        [JsonProperty(PropertyName = "guid")]
        public Guid? GuestId { get; set; }
        [JsonProperty(PropertyName = "surname")]
        public string Surname { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "middleName")]
        public string MiddleName { get; set; }
        [JsonProperty(PropertyName = "phones")]
        public List<string> Phones { get; set; }
        [JsonProperty(PropertyName = "emails")]
        public List<string> Emails { get; set; }
        [JsonProperty(PropertyName = "birthday")]
        public string Birthday { get; set; }
        [JsonProperty(PropertyName = "gender")]
        public string Gender { get; set; }
        [JsonProperty(PropertyName = "cards")]
        public List<GuestCard> Cards { get; set; }
    }
}
