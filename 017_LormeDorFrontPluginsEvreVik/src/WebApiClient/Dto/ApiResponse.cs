/*
 * Generic reply envelope: meta holds an integer status code and message, data holds a basket id
 * and points earned as a string; either part stays null if absent.
 */
using System.Net.Http;
using Resto.Front.Api;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto
{
    public class ApiMeta
    {
        public int statusCode { get; set; }
        public string message { get; set; }
    }

    public class ApiData
    {
        public string basket_id { get; set; }
        public string points_earned { get; set; }
    }

    public class ApiResponse
    {
        public ApiMeta meta { get; set; }
        public ApiData data { get; set; }
    }
}
