/*
 * Shape of card payment details stored as JSON in a payment's custom data. Every property is
 * Required.Always, so Newtonsoft.Json throws when any of the eleven is missing or null. That
 * strictness is what GetApiPaymentFromOrder relies on to recognise this shape, and it reads
 * MaskedCardNumber from it.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.Helpers
{
    public class MashreqPaymentInfo
    {
        [JsonProperty(Required = Required.Always)]
        public string MaskedCardNumber { get; set; }
        
        [JsonProperty(Required = Required.Always)]
        public string InvoceNumber { get; set; }
        
        [JsonProperty(Required = Required.Always)]
        public string CardScheme { get; set; }
        
        [JsonProperty(Required = Required.Always)]
        public string ReceiptDataCustomer { get; set; }
        
        [JsonProperty(Required = Required.Always)]
        public string RawEmvData { get; set; }
        
        [JsonProperty(Required = Required.Always)]
        public string Amount { get; set; }
        
        [JsonProperty(Required = Required.Always)]
        public string AuthCode { get; set; }
        
        [JsonProperty(Required = Required.Always)]
        public string MID { get; set; }
        
        [JsonProperty(Required = Required.Always)]
        public string TID { get; set; }
        
        [JsonProperty(Required = Required.Always)]
        public string RawEntryMode { get; set; }
        
        [JsonProperty(Required = Required.Always)]
        public string CardHolderName { get; set; }
    }
}
