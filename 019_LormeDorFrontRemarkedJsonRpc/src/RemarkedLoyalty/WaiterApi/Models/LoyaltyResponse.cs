using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.WaiterApi.Models
{
    public class LoyaltyResponse
    {
        [JsonProperty("ProductSKUs", NullValueHandling = NullValueHandling.Ignore)]
        public IList<string> ProductSKUs { get; set; }
        /// <summary>
        /// Strange way to manage this is, but iiko wiater android developers made it on their way, so we should do the same...
        /// </summary>
        [JsonProperty("WaiterMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string WaiterMessage { get; set; }
        /// <summary>
        /// UserWallets has no null-ignore setting either, so it is written even when null. The
        /// controller always starts it as an empty list.
        /// </summary>
        [JsonProperty("UserWallets")]
        public IList<UserWallet> UserWallets { get; set; }
    }
}
