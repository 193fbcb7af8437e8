/*
 * Shared shapes for the points-earning exchange: Itemdata and PaymentDetails are the line lists
 * the earn request sends, and ApiEarnPointsShareResponse returns balances before and after, reward
 * totals, a Reward list with barcodes, and an Error object. Every amount and count arrives as a
 * string, so callers parse before doing arithmetic.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Resto.Front.Api;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto
{
    public class Itemdata
    {
        public string Itemcode { get; set; }
        public string ItemQty { get; set; }
        public string Base_Price { get; set; }
    }

    public class PaymentDetails
    {
        public string payment_method { get; set; }
        public string amount { get; set; }
    }

    public class ApiEarnPointsShareResponse
    {
        public string Status { get; set; }
        public string h_order_id { get; set; }
        public string ptv_number { get; set; }
        public string monetary_balance_before { get; set; }
        public string monetary_balance_after { get; set; }
        public string total_amount_of_monetary_rewards { get; set; }
        public string total_number_of_rewards { get; set; }
        /// <summary>
        /// Null when the reply omits the key, so check before iterating.
        /// </summary>
        public List<Reward> Reward { get; set; }
        public Error error { get; set; }
    }

    public class Reward
    {
        public string Reward_description { get; set; }
        public string Promotion_id { get; set; }
        public string Promotion_triggers_qty { get; set; }
        public string Monetary { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// One reward may carry several barcodes.
        /// </summary>
        public List<string> barcode { get; set; }
    }

    public class Error
    {
        public string code { get; set; }
        public string message { get; set; }
    }
}
