/*
 * Sends JSON requests to a configured REST service and logs each request and response through the
 * plugin log. ApiRequest builds an HttpWebRequest for a full URI and writes any serialized body
 * before handing the request back. Public calls resolve a relative path against ApiEndpoint and
 * pass their parameters to ApiRequest. They then read and log the response. NotifyOnReadyRequest
 * posts an order-ready reminder and reports success only for HTTP 200.
 */
using LormeDor.Plugin.Front.SmartKiosk.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient
{
    public class RestApi
    {
        /// <summary>
        /// Read once, when the class is first used; relative paths are resolved against it by
        /// standard URI rules, so a base ending in "/api/" yields "/api/reminders/orderReady",
        /// while a base with no trailing slash loses its last segment.
        /// </summary>
        static readonly Uri ApiEndpoint = new Uri(Settings.Default.ApiEndPoint);

        #region private
        /// <summary>
        /// The body is already written to the request stream on return, so callers only need to
        /// call GetResponse.
        /// </summary>
        static HttpWebRequest ApiRequest(Uri uriWithQuerry, string method, object parameters = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(uriWithQuerry);

            PluginContext.Log.Info("-----" + method + " REQUEST----");
            PluginContext.Log.Info($"Uri: {uriWithQuerry}");

            request.Method = method;

            PluginContext.Log.Info("--------HEADERS------");
            foreach (string key in request.Headers.AllKeys)
            {
                PluginContext.Log.Info(key + ": " + request.Headers.Get(key));
            }
            PluginContext.Log.Info("---------------------");

            request.ContentType = "application/json";

            // Serializing a null parameters object gives the text "null", which the next check
            // uses to send no body at all.
            string body = JsonConvert.SerializeObject(parameters);

            if (body != "null")
            {
                byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
                PluginContext.Log.Info("---------BODY--------");
                PluginContext.Log.Info(body);

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bodyBytes, 0, bodyBytes.Length);
                }
                PluginContext.Log.Info("---------------------");
            }
            return request;
        }
        #endregion

        #region public
        internal static bool NotifyOnReadyRequest(string notifyId, Guid trnOrderId)
        {
            string uri = "reminders/orderReady";
            string method = "POST";

            PluginContext.Log.Info("Call Notify On Ready Request method");

            // Serialized as {"order_id": "<guid>", "phone": "<notifyId>"}; the Guid becomes a JSON
            // string.
            var @params = new Dictionary<string, object>
            {
                ["order_id"] = trnOrderId,
                ["phone"] = notifyId
            };

            try
            {
                var resp = (HttpWebResponse)ApiRequest(new Uri(ApiEndpoint, uri), method, @params).GetResponse();
                string respText = new StreamReader(resp.GetResponseStream()).ReadToEnd();

                PluginContext.Log.Info("-------RESPONSE------");

                PluginContext.Log.Info(respText);
                PluginContext.Log.Info("---------------------");

                // Any other success code, such as 201 or 204, returns false instead of throwing.
                return resp.StatusCode == HttpStatusCode.OK;
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    string respText = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                    PluginContext.Log.Info("-------EX RESPONSE------");
                    PluginContext.Log.Info(respText);
                    PluginContext.Log.Info("---------------------");
                }
                throw new WebException(ex.Message, ex);
            }
        }
        #endregion
    }
}
