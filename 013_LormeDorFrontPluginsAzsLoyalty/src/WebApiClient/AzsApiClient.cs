/*
 * Sends closed orders to a loyalty web API and fetches customer records from it, using
 * HttpWebRequest with JSON bodies. AddOrder builds an ApiOrderRequest from the order and lets
 * Converter turn its items and payments into API lines. It then posts the request through
 * PostRequest. GetClientById builds a GET through GetRequest and deserializes the reply into
 * ApiClient. Both helpers build the URL from the configured endpoint, the method path and an
 * encoded query string, apply the shared timeout and log the request; callers then call
 * GetResponse and log the raw reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using LormeDor.Front.Plugins.AzsLoyalty.Cache;
using LormeDor.Front.Plugins.AzsLoyalty.WebApiClient.Dto;
using LormeDor.Front.Plugins.AzsLoyalty.WebApiClient.Helpers;
using Newtonsoft.Json;
using Resto.Front.Api.V6;
using Resto.Front.Api.V6.Data.Orders;
using Resto.Front.Api.V6.Data.Security;

namespace LormeDor.Front.Plugins.AzsLoyalty.WebApiClient
{
    public class AzsApiClient
    {
        private static readonly string _clientId = Properties.Settings.Default.ClientID;
        private static readonly Uri _host = new Uri(Properties.Settings.Default.ApiEndpoint);
        /// <summary>
        /// Settings hold seconds but HttpWebRequest.Timeout takes milliseconds, so 30 becomes
        /// 30000.
        /// </summary>
        private static readonly int _timeout = Properties.Settings.Default.TimeoutSeconds * 1000;

        /// <summary>
        /// A given cashier replaces the order's own cashier as Operator, and with no checkin
        /// Customer stays null and is left out of the JSON. Discount is FullSum minus ResultSum, so
        /// FullSum 500 and ResultSum 450 send Discount 50 and Total 450. BillNumber falls back to
        /// the order number when there is no fiscal cheque number.
        /// </summary>
        public static void AddOrder(IOrder order, OrderCheckin checkin = null, IUser cashier = null)
        {
            var request = new Requests.ApiOrderRequest
            {
                Id = order.Id,
                PosCode = _clientId,
                Customer = checkin?.ClientCode,
                Time = order.CloseTime ?? DateTime.Now,
                Code = order.Number.ToString(),
                BillNumber = order.FiscalChequeNumber?.ToString() ?? order.Number.ToString(),
                Operator = cashier != null ? cashier.Name : order.Cashier.Name,
                Amount = order.FullSum,
                Discount = order.FullSum - order.ResultSum,
                Total = order.ResultSum,
                Items = Converter.GetApiProducts(order.Items),
                Payments = Converter.GetApiPayments(order.Payments, checkin)
            };

            var querry = new Dictionary<string, object> { { "origin", "IKO" } };
            var httpWReq = PostRequest("order/", request, querry);

            // A non-success HTTP status surfaces here as a WebException; a successful reply is
            // only logged, not parsed.
            var response = (HttpWebResponse) httpWReq.GetResponse();
            var responseContent = new StreamReader(response.GetResponseStream()).ReadToEnd();

            PluginContext.Log.Info("-------RESPONSE------");
            PluginContext.Log.Info(responseContent);
            PluginContext.Log.Info("---------------------");
        }

        public static ApiClient GetClientById(string id)
        {
            var querry = new Dictionary<string, object> { { "origin", "IKO" }, { "id", id } };
            var httpWReq = GetRequest("customer/", querry);

            var response = (HttpWebResponse) httpWReq.GetResponse();
            var responseContent = new StreamReader(response.GetResponseStream()).ReadToEnd();

            // The reply is parsed as ApiClient, so its JSON names must match that class's
            // JsonProperty mappings.
            var deserializedObject = JsonConvert.DeserializeObject<ApiClient>(responseContent);

            PluginContext.Log.Info("---------RESPONSE--------");
            PluginContext.Log.Info(responseContent);
            PluginContext.Log.Info("---------------------");

            return deserializedObject;
        }

        private static HttpWebRequest GetRequest(string requestMethod, IDictionary<string, object> querry)
        {
            // Формируется URL в виде https://host.example/api/method?key=value&key2=value2
            var querryString = querry.Count > 0
                ? string.Join("&", querry.Select(prm => prm.Key + "=" + HttpUtility.UrlEncode(prm.Value.ToString())))
                : "";
            // The method path is appended to the endpoint text directly, so the join relies on the
            // endpoint ending with a slash. Only values are URL-encoded: origin=IKO and id "a b"
            // give "origin=IKO&id=a+b".
            var uri = new UriBuilder(_host + requestMethod) {Query = querryString}.Uri;

            var httpWReq = (HttpWebRequest) WebRequest.Create(uri);

            PluginContext.Log.Info("-----GET REQUEST-----");
            PluginContext.Log.Info($"Uri: {uri}");

            httpWReq.Method = "GET";
            httpWReq.Timeout = _timeout;

            return httpWReq;
        }

        private static HttpWebRequest PostRequest(string requestMethod, object body, IDictionary<string, object> querry)
        {
            // Формируется URL в виде https://host.example/api/method?key=value&key2=value2
            var querryString = querry.Count > 0
                ? string.Join("&", querry.Select(prm => prm.Key + "=" + HttpUtility.UrlEncode(prm.Value.ToString())))
                : "";
            var uri = new UriBuilder(_host + requestMethod) {Query = querryString}.Uri;

            var httpWReq = (HttpWebRequest) WebRequest.Create(uri);

            PluginContext.Log.Info("-----POST REQUEST----");
            PluginContext.Log.Info($"Uri: {uri}");

            // Method, content type and timeout are set before GetRequestStream, since
            // HttpWebRequest rejects these changes once the body stream is opened.
            httpWReq.Method = "POST";
            httpWReq.ContentType = "application/json";
            httpWReq.Timeout = _timeout;

            //все запросы тела дожны быть в формате JSON
            var serializedObj = JsonConvert.SerializeObject(body);
            var data = Encoding.UTF8.GetBytes(serializedObj);

            PluginContext.Log.Info("---------BODY--------");
            PluginContext.Log.Info(serializedObj);
            PluginContext.Log.Info("---------------------");

            // Disposing the stream completes the body; the reply is read only when the caller
            // calls GetResponse.
            using (var stream = httpWReq.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            return httpWReq;
        }
    }
}
