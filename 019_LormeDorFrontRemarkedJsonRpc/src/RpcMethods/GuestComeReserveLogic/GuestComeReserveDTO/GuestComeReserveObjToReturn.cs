/*
 * JSON shape of a reserve arrival result: id, date and coming time as DateTime values, status, and
 * the isBanquet flag as a string.
 */
using Newtonsoft.Json;
using System;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods.GuestComeReserveLogic.GuestComeReserveDTO
{
    internal class GuestComeReserveObjToReturn
    {
        [JsonProperty("guid")]
        public Guid Guid { get; set; }
        [JsonProperty("date")]
        public DateTime Date { get; set; }
        [JsonProperty("comingTime")]
        public DateTime ComingTime { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("isBanquet")]
        public string IsBanquet { get; set; }
    }
}
