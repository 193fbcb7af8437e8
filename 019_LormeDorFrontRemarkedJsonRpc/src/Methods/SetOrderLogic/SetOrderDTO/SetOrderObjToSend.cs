/*
 * Defines the JSON shape of a SetOrder request: the order header with its tables, times, total and
 * guest, a list of Item lines, and a converter that lets an item's count, price and cost hold
 * either a decimal or a string. JsonProperty attributes fix the property names, so renaming a C#
 * property leaves the wire format unchanged.
 */
using System;
using System.Collections.Generic;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.DiscountsAndGifts;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;

namespace LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic.SetOrderDTO
{
    public class SetOrderObjToSend
    {
        [JsonProperty(PropertyName = "tablesGUIDs")]
        public List<string> TablesIds { get; set; }

        [JsonProperty(PropertyName = "guid")]
        public string OrderId { get; set; }

        [JsonProperty(PropertyName = "status")]
        public OrderStatus Status { get; set; }

        /// <summary>
        /// Nullable so that an order without a reserve sends null.
        /// </summary>
        [JsonProperty(PropertyName = "reserveGUID")]
        public Guid? ReserveId { get; set; }

        /// <summary>
        /// Date and the other times are preformatted strings rather than DateTime, so the caller's
        /// format reaches the JSON unchanged.
        /// </summary>
        [JsonProperty(PropertyName = "date")]
        public string Date { get; set; }
        
        [JsonProperty(PropertyName = "order_open_time")]
        public string OrderOpenTime { get; set; }

        [JsonProperty(PropertyName = "closeTime")]
        public string CloseTime { get; set; }

        [JsonProperty(PropertyName = "number")]
        public string Number { get; set; }

        [JsonProperty(PropertyName = "total")]
        public string Total { get; set; }

        [JsonProperty(PropertyName = "guest")]
        public Guest Guest { get; set; }

        [JsonProperty(PropertyName = "items")]
        public List<Item> Items { get; set; }
    }
    
    public class Item
    {
        [JsonProperty(PropertyName = "guid")]
        public string ItemId { get; set; }
        
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        
        /// <summary>
        /// Typed as object so the value can be a decimal or a string; the converter writes a
        /// decimal as a JSON number and a string as a JSON string.
        /// </summary>
        [JsonProperty(PropertyName = "count")]
        [JsonConverter(typeof(StringDecimalCustomConverter))]
        public object Count { get; set; }
        
        [JsonProperty(PropertyName = "price")]
        [JsonConverter(typeof(StringDecimalCustomConverter))]
        public object Price { get; set; }
        
        /// <summary>
        /// Properties marked NullValueHandling.Ignore are left out of the JSON entirely when null,
        /// rather than written as null.
        /// </summary>
        [JsonProperty(PropertyName = "discount", NullValueHandling = NullValueHandling.Ignore)]
        public string Discount { get; set; }
        
        [JsonProperty(PropertyName = "cost")]
        [JsonConverter(typeof(StringDecimalCustomConverter))]
        public object Cost { get; set; }
        
        [JsonProperty(PropertyName = "product_guid", NullValueHandling = NullValueHandling.Ignore)]
        public string ProductId { get; set; }

        [JsonProperty(PropertyName = "guest_rank", NullValueHandling = NullValueHandling.Ignore)]
        public int? GuestRank { get; set; }
        
        [JsonProperty(PropertyName = "course", NullValueHandling = NullValueHandling.Ignore)]
        public OrderItemCourse? Course { get; set; }
        
        [JsonProperty(PropertyName = "status", NullValueHandling = NullValueHandling.Ignore)]
        public OrderItemStatus? Status { get; set; }
        
        /// <summary>
        /// A structured list of Discount objects, separate from the Discount string above; both can
        /// be set at once.
        /// </summary>
        [JsonProperty(PropertyName = "discounts", NullValueHandling = NullValueHandling.Ignore)]
        public IList<Discount> Discounts { get; set; }
        
        [JsonProperty(PropertyName = "gift", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsGiftItem { get; set; }
    }
    
    /// <summary>
    /// Serializes the object-typed Count, Price and Cost of Item.
    /// </summary>
    public class StringDecimalCustomConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The switch handles decimal and string values only.
            switch (value)
            {
                case decimal decimalValue:
                    writer.WriteValue(decimalValue);
                    break;

                case string stringValue:
                    writer.WriteValue(stringValue);
                    break;
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Every arm yields reader.Value itself, so reading returns whatever type the reader
            // produced for the token.
            return reader.Value switch
            {
                decimal decimalValue => decimalValue,
                string stringValue => stringValue,
                _ => reader.Value
            };
        }

        /// <summary>
        /// Returning true has no effect where this converter is named through
        /// JsonConverterAttribute, because Newtonsoft applies it there without calling CanConvert.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
