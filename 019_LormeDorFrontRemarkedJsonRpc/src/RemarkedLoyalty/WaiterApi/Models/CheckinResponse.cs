using System;
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.WaiterApi.Models
{
    public class CheckinResponse
    {
        /// <summary>
        /// Strange way to manage this is, but iiko waiter adroid developers made it on their way, so we should to do the same...
        /// </summary>
        [JsonProperty("WaiterMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string WaiterMessage { get; set; }
        /// <summary>
        /// Client has no null-ignore setting, so it is always written, as null when unset, while
        /// WaiterMessage is left out when null.
        /// </summary>
        [JsonProperty("Client")]
        public Client Client { get; set; }
    }

    public class Client
    {
        [JsonProperty("Id")]
        public Guid Id { get; set; }
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("Comment")]
        public string Comment { get; set; }
    }
}
