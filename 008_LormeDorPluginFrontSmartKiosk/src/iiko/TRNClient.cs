using System;
using System.Net.Http;
using System.Text;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using LormeDor.Plugin.Front.SmartKiosk.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace LormeDor.Plugin.Front.SmartKiosk.iiko
{
    /// <summary>
    /// Client of the TRN cloud API (address: setting TRNApiUrl; joined from 015 JsonRPC/iiko/TRNClient.cs): takes an
    /// access token for the API key, then asks for the nomenclature and for the combos of the organization TRNOrgId.
    /// A failed request is logged and gives null.
    /// </summary>
    public class TRNClient
    {
        private readonly string _apiKey;
        private readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public TRNClient(string apiKey)
        {
            _apiKey = apiKey;
            _http.BaseAddress = new Uri(Settings.Default.TRNApiUrl);
        }

        public TRNNomenclatureInfo RequestNomenclatureInfo() =>
            Post<TRNNomenclatureInfo>("api/1/nomenclature", new { organizationId = Settings.Default.TRNOrgId }, Token());

        public TRNPackageInfo RequestPackageInfo() =>
            Post<TRNPackageInfo>("api/1/combo", new { organizationId = Settings.Default.TRNOrgId }, Token());

        private string Token() => Post<TokenResponse>("api/1/access_token", new { apiLogin = _apiKey }, null)?.Token;

        private T Post<T>(string path, object body, string token) where T : class
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, path)
                {
                    Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
                };
                if (token != null)
                    request.Headers.Add("Authorization", "Bearer " + token);
                var response = _http.SendAsync(request).Result;
                var text = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                {
                    PluginContext.Log.Error($"TRN {path} failed ({(int)response.StatusCode}): {JsonConvert.DeserializeObject<TRNErr>(text)?.Err}");
                    return null;
                }
                return JsonConvert.DeserializeObject<T>(text);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"TRN {path} failed", e);
                return null;
            }
        }
    }
}
