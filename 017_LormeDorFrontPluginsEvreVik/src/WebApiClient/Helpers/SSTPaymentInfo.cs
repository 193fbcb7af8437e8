/*
 * Kiosk payment details stored as JSON in a payment's custom data. Required.Always makes
 * deserialisation throw when any of the four properties is missing or null, which is how Converter
 * tells this shape apart from the others.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.Helpers
{
    public class SSTPaymentInfo
    { 
        [JsonProperty(Required = Required.Always)]
        public Dictionary<string, object> TransactionData { get; set; }
        
        [JsonProperty(Required = Required.Always)]
        public string SSTCode { get; set; }
        
        [JsonProperty(Required = Required.Always)]
        public string ReceiptDeliveryMethod { get; set; }
        
        [JsonProperty(Required = Required.Always)]
        public string GuestId { get; set; }
        
    }
}
