/*
 * Wraps an authorized HTTP connection to the transport API as a process-wide singleton. The
 * private constructor builds one HttpClient with the configured base address, blocks on GetToken
 * to fetch a bearer token, and puts that token in the client's default Authorization header so
 * every later request carries it. GetGuestInfo posts a customer lookup and, on a 401, calls
 * GetToken again, re-applies the header and retries once. Failures in construction and token
 * retrieval are logged and rethrown, while lookup failures are logged and turned into null.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Resto.Front.Api;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.TransportApi;
using LormeDor.Front.Remarked.JsonRpc.Properties;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    public class TransportApiClient : IDisposable
    {
        /// <summary>
        /// Last token read by GetToken; it only takes effect once copied into the client's default
        /// Authorization header.
        /// </summary>
        private string _token;
        private const string Sourse = "[RemarkedLoyalty.TransportApiClient]:";
        /// <summary>
        /// One client shared by every request, so the Authorization header set on it applies to all
        /// of them.
        /// </summary>
        private readonly HttpClient _httpClient;
        private TransportApiClient()
        {
            try
            {
                var httpClientHandler = new HttpClientHandler
                {
                };
                _httpClient = new HttpClient(httpClientHandler)
                {
                    Timeout = TimeSpan.FromMinutes(1),
                    BaseAddress = new Uri(Settings.Default.TransportApiAddress)
                };

                // Constructors cannot await, so the token fetch blocks here; the header on the
                // next line depends on _token being filled first.
                GetToken().GetAwaiter().GetResult();
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _token);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                throw;
            }
        }

        /// <summary>
        /// Built by the static initializer on the type's first use; if the constructor throws, that
        /// access fails with a TypeInitializationException instead of yielding an instance.
        /// </summary>
        private static readonly TransportApiClient _instance = new TransportApiClient();
        public static TransportApiClient GetInstance => _instance;

        private static StringContent RequestToJsonStringContent<T>(T requestBody) =>
            new StringContent(JsonConvert.SerializeObject(requestBody), Encoding.UTF8, "application/json");

        private async Task GetToken()
        {
            try
            {
                // The API key from the current plugin settings is sent to the access_token
                // endpoint, and the reply is read back as the same DTO type.
                var accessTokenRequestDto = new AuthorizationDto(RemarkedPlugin.CurrentPluginSettings.TransportSettings.ApiKey);
                var tokenResponse = await _httpClient.PostAsync("access_token", RequestToJsonStringContent(accessTokenRequestDto));
                var token = JsonConvert.DeserializeObject<AuthorizationDto>(await tokenResponse.Content.ReadAsStringAsync());

                // A 401 without an error description is retried once; a second such 401 throws.
                if (tokenResponse.StatusCode == HttpStatusCode.Unauthorized && string.IsNullOrEmpty(token.ErrorDescription))
                {
                    // A fresh JSON body is built for the repeat request rather than reusing the
                    // first content object.
                    tokenResponse = await _httpClient.PostAsync("access_token", RequestToJsonStringContent(accessTokenRequestDto));
                    token = JsonConvert.DeserializeObject<AuthorizationDto>(await tokenResponse.Content.ReadAsStringAsync());
                    if (tokenResponse.StatusCode == HttpStatusCode.Unauthorized && string.IsNullOrEmpty(token.ErrorDescription))
                    {
                        throw new ApplicationException(Resource.TransportApiClintIncorrectTokenError);
                    }
                }
                // Any error description, from the first reply or from the retry, aborts with that
                // text placed before the resource message.
                if (!string.IsNullOrEmpty(token.ErrorDescription))
                {
                    throw new ApplicationException($"{token.ErrorDescription}{Resource.TransportApiClintIncorrectTokenError}");
                }
                if (token != null)
                {
                    PluginContext.Log.Info($"{Sourse}Get token from iiko transport success");
                    // Only _token changes here; callers copy it into the Authorization header
                    // themselves.
                    _token = token.Token;
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{Sourse}Got exception in GetToken", ex);
                throw;
            }
        }

        public async Task<TransportCustomerInfoResponse> GetGuestInfo(string guestSearchData, CustomerSearchType requestSearchType)
        {
            try
            {
                var guestInfoRequestDto = new CustomerInfoRequest(requestSearchType, guestSearchData);
                var getGuestInfoResponseData = await _httpClient.PostAsync("loyalty/iiko/customer/info", RequestToJsonStringContent(guestInfoRequestDto));
                var guestInfoResponse = JsonConvert.DeserializeObject<TransportCustomerInfoResponse>(await getGuestInfoResponseData.Content.ReadAsStringAsync());

                if (getGuestInfoResponseData.IsSuccessStatusCode)
                {
                    PluginContext.Log.Info($"{Sourse}Get info about guest {guestSearchData}:\n{JsonConvert.SerializeObject(guestInfoResponse)}");
                    return guestInfoResponse;
                }
                else if (getGuestInfoResponseData.StatusCode == HttpStatusCode.Unauthorized)
                {
                    await GetToken();
                    // Re-applied because GetToken only updates _token, not the header the retry
                    // will send.
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _token);
                    getGuestInfoResponseData = await _httpClient.PostAsync("loyalty/iiko/customer/info", RequestToJsonStringContent(guestInfoRequestDto));
                    guestInfoResponse = JsonConvert.DeserializeObject<TransportCustomerInfoResponse>(await getGuestInfoResponseData.Content.ReadAsStringAsync());
                    if (getGuestInfoResponseData.IsSuccessStatusCode)
                    {
                        PluginContext.Log.Info($"{Sourse}Get info about guest {guestSearchData}:\n{JsonConvert.SerializeObject(guestInfoResponse)}");
                        return guestInfoResponse;
                    }
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{Sourse}Got exception in GetGuestInfo", ex);
            }
            // Null means no guest data: a non-success reply, a second failure after the token
            // refresh, or a caught exception.
            return null;
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
