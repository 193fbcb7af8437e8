/*
 * Looks up loyalty card data on a remote HTTP API by card number and turns the JSON reply into
 * CardResponceDto with a nested Guest. One shared client instance holds one HttpClient with a
 * one-minute timeout. GetCardInfo blocks until the reply arrives, logs any exception and returns
 * null in that case.
 */
using LormeDor.Front.Remarked.JsonRpc.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Net;
using System.Net.Http;

namespace LormeDor.Front.Remarked.JsonRpc.ApiClient
{ 
    public class ApiClient
    {
        private readonly HttpClient _httpClient;

        private static ApiClient _instance;

        /// <summary>
        /// The getter creates the client on first access. Setting the property to null makes the
        /// next get build a new client.
        /// </summary>
        public static ApiClient Instance
        {
            get { return _instance ?? (_instance = new ApiClient()); }
            set { _instance = value; }
        }

        /// <summary>
        /// The constructor is private, so instances come only through Instance. A request that runs
        /// past one minute throws, lands in the general catch, and GetCardInfo returns null.
        /// </summary>
        private ApiClient()
        {
            var _httpClientHandler = new HttpClientHandler();
            _httpClient = new HttpClient(_httpClientHandler)
            {
                Timeout = TimeSpan.FromMinutes(1)
            };
        }

        /* <summary>
         * Метод получения данных карты
         * Получение данных в результате обращения к API карты лояльности
         * </summary>
         * 
         * <return>
         * Информация о карте лояльности
         * </return>
         */
        public CardResponceDto GetCardInfo(string cardNumber)
        {
            try
            {
                var cardInfo = new CardResponceDto();
                // The configured GuestCheckinToken and the card number go into the request path.
                // .Result blocks the calling thread until the response comes back.
                var response = _httpClient.GetAsync($"https://app.remarked.ru/api/uniqnumqr/v1/{LormeDor.Front.Remarked.JsonRpc.Properties.Settings1.Default.GuestCheckinToken}/{cardNumber}").Result;
                var codeRupci = response.Content.ReadAsStringAsync().Result;

                if (response != null)
                {
                    // JSON fields that are missing stay null in the DTO. A body that is not JSON
                    // makes the deserializer throw, and the general catch handles it.
                    cardInfo = JsonConvert.DeserializeObject<CardResponceDto>(codeRupci);
                }

                return cardInfo;
            }
            catch (WebException exception)
            {
                PluginContext.Log.Error($"Web request error in {nameof(GetCardInfo)}\n{exception}");
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error($"Error in {nameof(GetCardInfo)}\n{exception}");
            }
            // Execution reaches this line only after an exception was logged, so callers must
            // handle a null result.
            return null;
        }
    }

    public class Guest 
        {
            [JsonProperty("phone")]
            public string Phone { get; set; }
            [JsonProperty("card_number")]
            public string CardNumber { get; set; }
        }

    /// <summary>
    /// Guest is null when the reply carries no guest object.
    /// </summary>
    public class CardResponceDto
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("guest")]
        public Guest Guest { get; set; }
    }
}
