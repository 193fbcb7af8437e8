/*
 * Sends JSON POST and GET requests to a loyalty server through one shared HttpClient and logs each
 * request and response to the plugin log. PostRequestAsync chooses the target URI from plugin
 * settings or a configured default, serializes the body, adds a bearer token and a fresh
 * X-Request-Id, and passes the reply to ProcessResponseAsync. GetRequestAsync follows the same
 * steps but always uses the default address and token. ProcessResponseAsync either returns the
 * result or turns an error reply into an ApiResponseException. HandleExceptionHelper then turns
 * these exceptions into error popups or log entries.
 */
using LormeDor.Front.Remarked.JsonRpc.Properties;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    /// <summary>
    /// API client is singleton
    /// </summary>
    public class ApiClient : IDisposable
    {
        /// <summary>
        /// One client is created in the constructor and used by every request of this instance;
        /// Dispose releases it.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Created on the first read of Instance and returned on every later read.
        /// </summary>
        private static ApiClient _instance;
        public static ApiClient Instance => _instance ?? (_instance = new ApiClient());
        /// <summary>
        /// Fallback base address, read from application settings when the object is built;
        /// GetRequestAsync uses only this address.
        /// </summary>
        private readonly string _defaultRequestUri = Settings.Default.ConfigServerAddress;
        /// <summary>
        /// Bearer token used by every GET and by POSTs when plugin settings have no loyalty
        /// section.
        /// </summary>
        private readonly string _defaultToken = Settings.Default.ConfigToken;

        /// <summary>
        /// Private, so the only way to get an instance is through Instance.
        /// </summary>
        private ApiClient()
        {
            var httpClientHandler = new HttpClientHandler();
            // When the one-minute timeout runs out, SendAsync throws; in PostRequestAsync the
            // catch below rewraps that as an ApiResponseException.
            _httpClient = new HttpClient(httpClientHandler)
            {
                Timeout = TimeSpan.FromMinutes(1),
            };
        }

        /// <returns>Response if the server answered with a success code 200 and a valid response
        /// </returns>
        public async Task<TResponse> PostRequestAsync<TRequest, TResponse>(TRequest requestBody, string postfix, string context, bool isIikoDataRequest = false, bool isCustomWindowRequest = false, bool configureAwait = true,
            bool makeMessageForDesignerEnabled = false, bool useDelayIndicator = false)
        {
            var endpoint = postfix;
            var source = context;
            try
            {
                // The base address and postfix are joined with "/", so base ".../api" and postfix
                // "balance" give ".../api/balance"; a base ending in "/" produces a double slash.
                var uri = RemarkedPlugin.CurrentPluginSettings?.Loyalty?.Address != null
                    ? new Uri(string.Join("/", RemarkedPlugin.CurrentPluginSettings.Loyalty.Address, endpoint))
                    : new Uri(string.Join("/", _defaultRequestUri, endpoint));

                // Both URIs are built on every call, so a malformed address in either one throws
                // even when the other one is used; the catch below turns that into an
                // ApiResponseException.
                var loyaltyDataUri = RemarkedPlugin.CurrentPluginSettings?.Loyalty?.LoyaltyDataAddress != null
                    ? new Uri(string.Join("/", RemarkedPlugin.CurrentPluginSettings.Loyalty.LoyaltyDataAddress, endpoint))
                    : new Uri(string.Join("/", _defaultRequestUri, endpoint));

                // isCustomWindowRequest takes precedence, and the postfix must then be an absolute
                // URI by itself; otherwise isIikoDataRequest selects the data URI, and the main
                // URI is used in all other cases.
                var actualUri = isCustomWindowRequest ? new Uri(endpoint) : isIikoDataRequest ? loyaltyDataUri : uri;

                var json = JsonConvert.SerializeObject(requestBody);

                Resto.Front.Api.PluginContext.Log.Info($"==> POST REQUEST FROM SOURCE: [{source}] TO URL: {actualUri}");
                Resto.Front.Api.PluginContext.Log.Info($"=== BODY ===");
                Resto.Front.Api.PluginContext.Log.Info(json);
                Resto.Front.Api.PluginContext.Log.Info($"=== END OF BODY ===");

                // The body is sent as UTF-8 with a JSON media type.
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                using (var request = new HttpRequestMessage(HttpMethod.Post, actualUri))
                {
                    request.Content = content;
                    // The token comes from plugin settings; without a loyalty section the default
                    // token goes with the default server address.
                    var token = RemarkedPlugin.CurrentPluginSettings?.Loyalty == null && !isCustomWindowRequest
                        ? _defaultToken
                        : RemarkedPlugin.CurrentPluginSettings?.Loyalty?.Token;
                    // For a custom window request with no loyalty section, the token is null.
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

                    // A new GUID for each call is sent in the header and written to the log, so a
                    // log entry can be matched with this request.
                    var xRequestId = Guid.NewGuid().ToString();
                    request.Headers.Add("X-Request-Id", xRequestId);

                    Resto.Front.Api.PluginContext.Log.Info($"=== X-Request-Id: {xRequestId} ===");

                    // configureAwait affects only the send; the await on ProcessResponseAsync uses
                    // the default context. The response is disposed only after its body has been
                    // read.
                    using (var httpResponse = await _httpClient.SendAsync(request).ConfigureAwait(configureAwait))
                        return await ProcessResponseAsync<TResponse>(httpResponse, source);
                }
            }
            catch (Exception ex) when (ex is not ApiResponseException)
            {
                // The filter lets ApiResponseException from ProcessResponseAsync pass through
                // unchanged. Any other failure, such as a network error, timeout, bad URI or JSON
                // error, is logged and rethrown with only its message kept.
                Resto.Front.Api.PluginContext.Log.Error("Got exception in PostRequestAsync", ex);
                throw new ApiResponseException("Unexpected error while sending request " + ex.Message);
            }
        }

        /// <returns>Response if the server answered with a success code 200 and a valid response
        /// </returns>
        public async Task<TResponse> GetRequestAsync<TResponse>(string endpoint, string source)
        {
            // Plugin settings are not consulted, and there is no catch, so transport errors reach
            // the caller as they are.
            var requestUri = new Uri(string.Join("/", _defaultRequestUri, endpoint));

            Resto.Front.Api.PluginContext.Log.Info($"==> GET REQUEST FROM SOURCE: [{source}] TO URL: {requestUri}");

            using (var request = new HttpRequestMessage(HttpMethod.Get, requestUri))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _defaultToken);

                var xRequestId = Guid.NewGuid().ToString();
                request.Headers.Add("X-Request-Id", xRequestId);

                Resto.Front.Api.PluginContext.Log.Info($"=== X-Request-Id: {xRequestId} ===");

                using (var httpResponse = await _httpClient.SendAsync(request))
                    return await ProcessResponseAsync<TResponse>(httpResponse, source);
            }
        }

        /// <summary>
        /// Processes the server's response message
        /// </summary>
        private static async Task<TResponse> ProcessResponseAsync<TResponse>(
            HttpResponseMessage httpResponse, string source)
        {
            // The body is read before the status check so that success and error replies are both
            // logged.
            var response = await httpResponse.Content.ReadAsStringAsync();

            Resto.Front.Api.PluginContext.Log.Info($"<== RESPONSE FROM SOURCE: [{source}]: STATUS CODE {httpResponse.StatusCode} REASON: {httpResponse.ReasonPhrase}");
            Resto.Front.Api.PluginContext.Log.Info($"=== JSON RESPONSE === ");
            Resto.Front.Api.PluginContext.Log.Info(response);
            Resto.Front.Api.PluginContext.Log.Info($"=== END OF RESPONSE ==== ");

            if (httpResponse.IsSuccessStatusCode)
            {
                // When TResponse is string, the raw text is returned without deserialization; the
                // cast goes through object because a generic type cannot be cast to string
                // directly.
                if (typeof(TResponse) == typeof(string))
                    return (TResponse) (object) response;

                var deserializedResponse = JsonConvert.DeserializeObject<TResponse>(response);
                return deserializedResponse;
            }

            // A non-success body is read as UnsuccessfulResponse, and its Code and Message are
            // formatted into the thrown message.
            var errorResponse = JsonConvert.DeserializeObject<UnsuccessfulResponse>(response);
            throw new ApiResponseException(string.Format(Resource.ApiClientUnsuccessfullResponseError,
                errorResponse.Code, errorResponse.Message));
        }

        /// <summary>
        /// Releases the HttpClient shared by both request methods.
        /// </summary>
        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }

    /// <summary>
    /// Marks a failed call: either an error reply from the server or a wrapped POST failure; it
    /// carries only a message.
    /// </summary>
    [Serializable]
    public class ApiResponseException : Exception
    {
        public ApiResponseException(string message) : base(message)
        {
        }
    }

    public static class HandleExceptionHelper
    {
        /// <summary>
        /// An ApiResponseException that arrives without an AggregateException around it goes to the
        /// default branch, where it is logged and no popup is shown.
        /// </summary>
        public static void Handle(Exception ex, string exceptionCallerName, Resto.Front.Api.UI.IViewManager viewManager = null)
        {
            switch (ex)
            {
                case AggregateException aggregateException:
                    // Handle runs this predicate for each inner exception; a non-API inner
                    // exception is rethrown from inside it and leaves Handle, while every API
                    // exception is marked handled.
                    aggregateException.Handle(agEx =>
                    {
                        if (agEx is not ApiResponseException apiException)
                            throw agEx;

                        // Matching is a case-sensitive substring test on the formatted message,
                        // and guest-not-found is checked first; these two known cases show a popup
                        // but write no log entry.
                        if (apiException.Message.Contains("guest not found"))
                        {
                            viewManager?.ShowErrorPopup(Resource.RemarkedControllerGuestNotFrondError);
                            return true;
                        }

                        if (apiException.Message.Contains("Certificate not found"))
                        {
                            viewManager?.ShowErrorPopup(Resource.HandleExceptionHelperCertificateNotFoundError);
                            return true;
                        }

                        // When viewManager is null, every popup is skipped and the only trace left
                        // is this log entry.
                        viewManager?.ShowErrorPopup(apiException.Message);
                        Resto.Front.Api.PluginContext.Log.Error("Failed to get a successful response from the server!\n" + apiException.Message);

                        return true;
                    });

                    break;
                case Resto.Front.Api.Exceptions.EntityModifiedException:
                    // The error message is shown through the front operations under the plugin's
                    // name and the exception is logged with its caller name.
                    Resto.Front.Api.PluginContext.Operations.AddErrorMessage(
                        Resource.HandleExceptionHelperEntityModifiedError, nameof(RemarkedPlugin));
                    Resto.Front.Api.PluginContext.Log.Error(
                        "Got EntityModifiedException in " + exceptionCallerName, ex);
                    break;

                default:
                    Resto.Front.Api.PluginContext.Log.Error(
                        $"Got {ex.GetType()} in {exceptionCallerName}", ex);
                    break;
            }
        }
    }
}
