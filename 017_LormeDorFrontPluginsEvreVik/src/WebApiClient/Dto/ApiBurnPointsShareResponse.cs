/*
 * Response shape for a points spend; the class is internal, and every field, including the status
 * code and the returned id, is read as a string.
 */
using System.Net.Http;
using Resto.Front.Api;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto
{
    class ApiBurnPointsShareResponse
    {
        public string Status { get; set; }
        public string Res { get; set; }
        public string StatusCode { get; set; }
        public string Burn_Bit_id { get; set; }
    }
}
