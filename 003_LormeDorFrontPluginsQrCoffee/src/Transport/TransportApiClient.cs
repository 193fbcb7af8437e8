using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using LormeDor.Front.Plugins.QrCoffee.Transport.Responses;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace LormeDor.Front.Plugins.QrCoffee.Transport
{
    /// <summary>
    /// Reads the external menu from the transport API at the TransportApiUrl setting: a bearer
    /// token for TransportApiKey from "access_token", then the menu ExternalMenuId from "menu/by_id".
    /// </summary>
    public class TransportApiClient : IDisposable
    {
        private readonly HttpClient _httpClient;
        private string _token;

        public TransportApiClient()
        {
            // The URL is read once, here, so a changed setting needs a new client. Relative paths
            // such as "access_token" resolve against BaseAddress; without a trailing slash, its
            // last segment is dropped.
            _httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromMinutes(1),
                BaseAddress = new Uri(QrCoffeePlugin.PluginConfigService.Get(s => s.TransportApiUrl))
            };
        }

        private static StringContent RequestToJsonStringContent<T>(T requestBody) =>
            new StringContent(JsonConvert.SerializeObject(requestBody), Encoding.UTF8, "application/json");

        private async Task GetToken()
        {
            var response = await _httpClient.PostAsync("access_token",
                RequestToJsonStringContent(new { apiLogin = QrCoffeePlugin.PluginConfigService.Get(s => s.TransportApiKey) }));
            response.EnsureSuccessStatusCode();
            // Null when the body has no token. The header then carries no token, and the next
            // ExternalMenuById asks for one again.
            _token = JsonConvert.DeserializeObject<TokenResponse>(await response.Content.ReadAsStringAsync())?.Token;
            // Set on the shared client, so every later request sends it.
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _token);
            PluginContext.Log.Info("Got transport API token");
        }

        public async Task<ExternalMenuResponse> ExternalMenuById()
        {
            // The token is fetched only on the first call; later calls reuse it.
            if (_token == null)
            {
                await GetToken();
            }

            var response = await _httpClient.PostAsync("menu/by_id",
                RequestToJsonStringContent(new { externalMenuId = QrCoffeePlugin.PluginConfigService.Get(s => s.ExternalMenuId) }));
            response.EnsureSuccessStatusCode();
            // A body of "null" yields null here.
            return JsonConvert.DeserializeObject<ExternalMenuResponse>(await response.Content.ReadAsStringAsync());
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
