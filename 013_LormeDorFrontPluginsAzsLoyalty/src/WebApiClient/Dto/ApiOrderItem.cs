/*
 * One sold line sent to the API, built by Converter from products, modifiers and compound halves;
 * JSON names are Oid, Ware and WName.
 */
using System;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.AzsLoyalty.WebApiClient.Dto
{
    public class ApiOrderItem
    {
        [JsonProperty("Oid")]
        public Guid Id { get; set; }
        
        [JsonProperty("Ware")]
        public string Code { get; set; }
        
        [JsonProperty("WName")]
        public string Name { get; set; }
        
        public decimal Quantity { get; set; }
        
        public decimal Price { get; set; }

        /// <summary>
        /// Left out of the JSON when null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Discount { get; set; } = null;

        public decimal Amount { get; set; }
    }
}
