/*
 * Body of the order POST built in AzsApiClient.AddOrder. Id and PosCode go out as Oid and Pos, and
 * ReturnId goes out as ReturnRef. String and list fields marked to ignore nulls are left out of
 * the JSON when unset. Time, Amount and Total are always written.
 */
using System;
using System.Collections.Generic;
using LormeDor.Front.Plugins.AzsLoyalty.WebApiClient.Dto;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.AzsLoyalty.WebApiClient.Requests
{
    public class ApiOrderRequest
    {
        [JsonProperty("Oid")]
        public Guid Id { get; set; }

        [JsonProperty("Pos")]
        public string PosCode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Code { get; set; } = null;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ShiftCode { get; set; } = null;

        [JsonProperty("ReturnRef", NullValueHandling = NullValueHandling.Ignore)]
        public string ReturnId { get; set; } = null;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string BillNumber { get; set; } = null;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Customer { get; set; } = null;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Operator { get; set; } = null;

        public DateTime Time { get; set; }
        
        
        public decimal Amount { get; set; }
        
        /// <summary>
        /// Discount is a non-nullable decimal, so the null rule never applies and a zero discount
        /// is still sent.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal Discount { get; set; }
        
        public decimal Total { get; set; }
        

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<ApiOrderItem> Items { get; set; } = null;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<ApiPayment> Payments { get; set; } = null;
    }
}
