/*
 * JSON shape of one deposit in a reservation: item, payment type, sum and action.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods
{
    public class Deposits
    {
        [JsonProperty("guid")]
        public Guid? ItemId { get; set; }
        [JsonProperty("paymentTypeId")]
        public Guid PaymentTypeId { get; set; }
        [JsonProperty("remarkedItemId")]
        public int? RemarkedItemId { get; set; }
        [JsonProperty("sum")]
        public decimal Sum { get; set; }
        /// <summary>
        /// StringEnumConverter writes the action as its enum member name rather than as a number.
        /// </summary>
        [JsonProperty("action")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Actions Action { get; set; }
    }
}
