/*
 * Body of the SetOrder message built by SetOrderLogic.SetOrder. The attributes fix its JSON keys,
 * including the snake_case order_open_time among otherwise camelCase names. Times travel as
 * preformatted strings, and number and total travel as text.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.DradeNo.JsonRpc.SendingRequests.DTOs
{
    public class SetOrder
    {
        [JsonProperty(PropertyName = "tablesGUIDs")]
        public List<string> TablesIds { get; set; }
        [JsonProperty(PropertyName = "guid")]
        public string OrderId { get; set; }
        [JsonProperty(PropertyName = "status")]
        public OrderStatus Status { get; set; }
        /// <summary>
        /// Null when the order has no reserve, because SetOrderLogic copies reserve?.Id.
        /// </summary>
        [JsonProperty(PropertyName = "reserveGUID")]
        public Guid? ReserveId { get; set; }
        [JsonProperty(PropertyName = "date")]
        public string Date { get; set; }
        [JsonProperty(PropertyName = "order_open_time")]
        public string OrderOpenTime { get; set; }
        /// <summary>
        /// Null while the order is still open; in that case Date carries the send time instead.
        /// </summary>
        [JsonProperty(PropertyName = "closeTime")]
        public string CloseTime { get; set; }
        [JsonProperty(PropertyName = "number")]
        public string Number { get; set; }
        [JsonProperty(PropertyName = "total")]
        public string Total { get; set; }
        [JsonProperty(PropertyName = "guest")]
        public OrderGuest Guest { get; set; }
        [JsonProperty(PropertyName = "items")]
        public List<OrderItem> Items { get; set; }
    }

}
