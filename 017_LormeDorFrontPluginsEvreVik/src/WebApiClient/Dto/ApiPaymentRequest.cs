/*
 * Payment request JSON: ApiPaymentRequest carries header strings for account, store, card, basket,
 * total, terminal and operator, plus optional lists of ApiItem lines and ApiPayment entries. Every
 * string defaults to empty, so unset fields serialize as "" instead of null.
 */
using System.Collections.Generic;
using System.Net.Http;
using Resto.Front.Api;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto
{
    public class ApiPayment
    {
        public string payment_id { get; set; } = "";
        public string payment_reference { get; set; } = "";
        public string payment_status { get; set; } = "";
        public string paidby { get; set; } = "";
        public string payment_source { get; set; } = "";
        public string payment_type { get; set; } = "";
        public string payment_amount { get; set; } = "";
    }

    public class ApiPaymentRequest
    {
        public string username { get; set; } = "";
        public string store_key { get; set; } = "";
        public string card_key { get; set; } = "";
        public string basket_id { get; set; } = "";
        public string total_trx_sal_amt_wtax { get; set; } = "";
        public string terminal_id { get; set; } = "";
        public string trx_source { get; set; } = "";
        public string operator_id { get; set; } = "";
        public string go_green { get; set; } = "";
        /// <summary>
        /// When the list is null the key is left out of the JSON entirely instead of being written
        /// as null; an empty list still writes [].
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<ApiItem> item { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<ApiPayment> payment { get; set; }
    }
}
