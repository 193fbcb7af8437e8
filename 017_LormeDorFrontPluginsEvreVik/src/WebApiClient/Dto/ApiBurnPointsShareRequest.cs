/*
 * Flat JSON body naming a member, order, location, cashier, terminal and device plus a points
 * amount; each C# property name is its JSON key under Newtonsoft defaults.
 */
using System;
using System.Net.Http;
using Resto.Front.Api;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto

{
    public class ApiBurnPointsShareRequest
    {
        public string h_member_id { get; set; }
        public DateTime h_bit_date { get; set; }
        public string h_bit_type { get; set; }
        public string h_location { get; set; }
        public string h_pos_cashier_id { get; set; }
        public string h_pos_terminal_id { get; set; }
        public string h_order_id { get; set; }
        /// <summary>
        /// Held as text, so the caller chooses its number format.
        /// </summary>
        public string h_points_burn { get; set; }
        public string device { get; set; }
    }
}
