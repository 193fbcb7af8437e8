/*
 * Internal request body for earning points on an order: header fields for member, order, date,
 * amount, location, terminal, cashier and device, plus item lines and payment lines built from the
 * types in the earn-response file.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Resto.Front.Api;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto
{
    class ApiEarnPointsShareRequest
    {
        public string h_member_id { get; set; }
        public string h_order_id { get; set; }
        public DateTime h_bit_date { get; set; }
        public string h_bit_type { get; set; }
        public string h_bit_amount { get; set; }
        public string h_location { get; set; }
        public string h_pos_terminal_id { get; set; }
        public string h_pos_cashier_id { get; set; }
        public string h_device { get; set; }
        /// <summary>
        /// Keys follow the C# names, so this one is sent capitalised.
        /// </summary>
        public List<Itemdata> Itemdata { get; set; }
        public List<PaymentDetails> payment_details { get; set; }
    }
}
