/*
 * Request body naming a member, a date and the id of an earlier points entry to cancel.
 */
using System;
using System.Net.Http;
using Resto.Front.Api;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto
{
    public class ApiCancelPointsShareRequest
    {
        public string h_member_id { get; set; }
        public DateTime h_bit_date { get; set; }
        public string cancel_bit_id { get; set; }
    }
}
