/*
 * JSON shapes for a dish line in a reservation, with each modifier given as an id and a count, and
 * the action sent as its enum name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods
{
    public class Modifier
    {
        [JsonProperty("guid")]
        public Guid ModifierId { get; set; }
        [JsonProperty("count")]
        public int Count { get; set; }
    }

    public class Dish
    {
        [JsonProperty("guid")]
        public Guid DishId { get; set; }
        /// <summary>
        /// ItemId and RemarkedItemId serialize as null when unset; DishId and Count always have a
        /// value, Guid.Empty and 0 by default.
        /// </summary>
        [JsonProperty("itemId")]
        public Guid? ItemId { get; set; }
        [JsonProperty("remarkedItemId")]
        public int? RemarkedItemId { get; set; }
        [JsonProperty("count")]
        public int Count { get; set; }
        [JsonProperty("modifiers")]
        public List<Modifier> Modifiers { get; set; }
        [JsonProperty("comment")]
        public string Comment { get; set; }
        [JsonProperty("action")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Actions Action { get; set; }
    }
}
