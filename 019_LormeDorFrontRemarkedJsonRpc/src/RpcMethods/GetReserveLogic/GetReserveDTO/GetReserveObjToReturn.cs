/*
 * JSON shape of a reservation returned to the caller, where nearly every field, including the
 * date, duration, count, flags and the guest's GUID, is plain text.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods.GetReserveLogic.GetReserveDTO
{
    public class GetReserveObjToReturn
    {
        [JsonProperty("guid")]
        public string ReserveId { get; set; }
        [JsonProperty("date")]
        public string Date { get; set; }
        [JsonProperty("guest")]
        public Guest Guest { get; set; }
        [JsonProperty("duration")]
        public string Duration { get; set; }
        [JsonProperty("number")]
        public string Number { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        /// <summary>
        /// GuestCount and IsRemind are strings here, while ReserveObj uses int and bool? for the
        /// same JSON keys, so the two types are not interchangeable.
        /// </summary>
        [JsonProperty("guestCount")]
        public string GuestCount { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("comment")]
        public string Comment { get; set; }
        /// <summary>
        /// Table ids are kept as strings under the "tablesGUIDs" key.
        /// </summary>
        [JsonProperty("tablesGUIDs")]
        public List<string> TablesIds { get; set; }
        [JsonProperty("isRemind")]
        public string IsRemind { get; set; }
        [JsonProperty("cancelReason")]
        public string CancelReason { get; set; }
    }
}
