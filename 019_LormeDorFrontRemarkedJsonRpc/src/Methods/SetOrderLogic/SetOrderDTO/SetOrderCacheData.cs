/*
 * Pairs a reserve id with an order status for the set-order cache, stored under the JSON names
 * reserveId and status.
 */
using System;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;

namespace LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic.SetOrderDTO
{
    [Serializable]
    internal class SetOrderCacheData
    {
        [JsonProperty("reserveId")]
        public Guid ReserveId { get; set; }
        
        [JsonProperty("status")]
        public OrderStatus Status { get; set; }
    }
}
