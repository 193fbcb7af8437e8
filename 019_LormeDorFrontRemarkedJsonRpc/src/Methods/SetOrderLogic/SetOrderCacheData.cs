/*
 * Holds a reserve id and an order status, which Json.NET serializes under the keys reserveId and
 * status.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using System;

namespace LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic
{
    [Serializable]
    class SetOrderCacheData
    {
        [JsonProperty("reserveId")]
        public Guid ReserveId { set; get; }

        [JsonProperty("status")]
        public OrderStatus Status { set; get; }
    }
}
