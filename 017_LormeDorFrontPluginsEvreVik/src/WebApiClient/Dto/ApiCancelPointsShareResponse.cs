/*
 * Cancellation reply holding just a status string; other keys in the reply are ignored under
 * Newtonsoft's default settings.
 */
using System.Net.Http;
using Resto.Front.Api;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto
{
    public class ApiCancelPointsShareResponse
    {
        public string Status { get; set; }
    }
}
