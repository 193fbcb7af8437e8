/*
 * One guest wallet shown in the waiter app, with JSON keys Id, Name and Balance; the controller
 * puts the order id in Id.
 */
using System;
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.WaiterApi.Models
{
    public class UserWallet
    {
        [JsonProperty("Id")]
        public Guid Id { get; set; }
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("Balance")]
        public decimal Balance { get; set; }
    }
}
