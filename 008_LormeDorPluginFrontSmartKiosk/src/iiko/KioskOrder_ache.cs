/*
 * Data shapes for kiosk orders, payments and refunds, mapped to JSON through Newtonsoft
 * attributes. KioskOrderСache nests one KioskRefundData, which carries a list of Position items,
 * so one object graph serializes to one nested JSON document. KioskPaymentInfo has no attributes
 * and keeps its property names as JSON keys.
 */
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Extensions;

using System;
using System.Collections.Generic;

namespace LormeDor.Plugin.Front.SmartKiosk.iiko
{
    public class KioskPaymentInfo
    {
        public Dictionary<string, object> TransactionData { get; set; }
        public string SSTCode { get; set; } 
        public string ReceiptDeliveryMethod { get; set; }

        public string GuestId { get; set; }
    }


    public class KioskOrderСache
    {
		[JsonProperty("kioskRefundData")]
		public KioskRefundData KioskRefundData { get; set; }

		[JsonProperty("notifyForRefund")]
        public bool NotifyForRefund { get; set; }

        [JsonProperty("tid")]
        public Guid Tid { get; set; }
    }


    public class KioskRefundData
    {
        [JsonProperty("payments")]
        public Dictionary<string, int> Payments { get; set; }                       //коды платежей, которые нужно сделать возвратом

        [JsonProperty("code")]
        public string Code { get; set; }               
        
        [JsonProperty("orderId")]
        public string OrderId { get; set; }         
        
        [JsonProperty("positions")]
        public List<Position> Positions { get; set; }                               //перечень блюд

        /// <summary>
        /// Serialized output uses this PascalCase key, while the other keys of this type are
        /// camelCase.
        /// </summary>
        [JsonProperty("TransactionData")]
        public Dictionary<string, object> TransactionData { get; set; }        
    }

    public class Position
    {
        public Position(string name = "", decimal resultSum = 0, decimal amount = 0, decimal? tax = 0, bool isSubPosition = false)
        {
            Name = name;
            ResultSum = resultSum;
            Amount = amount;
            // Every parameter has a default, so new Position() gives an empty name and zero
            // values. Passing null for tax throws InvalidOperationException, because .Value is
            // read without a check.
            Tax = tax.Value;
            IsSubPosition = isSubPosition;
        }

        [JsonProperty("tax")]
        public decimal Tax { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("quantity")]
        public Decimal Amount { get; set; }

        [JsonProperty("price")]
        public decimal ResultSum { get; set; }
        
        [JsonProperty("isSubPosition")]
        public bool IsSubPosition { get; set; }
    }
}
