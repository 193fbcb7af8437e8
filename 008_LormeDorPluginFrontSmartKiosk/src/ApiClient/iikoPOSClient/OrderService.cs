/*
 * Links guests and certificates to an order through the iikoPOS API. Each method builds a JSON
 * body, sends it with the caller's token through RequestConstructor and logs the raw reply; only
 * BindGuestToOrder hands a parsed result back. A WebException has its reply body logged, when
 * there is one, and becomes a JsonRpcException with code -32000 and the original message as data.
 * Failures therefore reach the JSON-RPC caller as server errors, while other exceptions propagate
 * unchanged.
 */
using AustinHarris.JsonRpc;
using LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient.DTO;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.IO;
using System.Net;

namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient
{
    public class OrderService : IOrderService
    {
        /// <summary>
        /// Sends the certificate number and order id to api/v2/bindCertificate and returns nothing,
        /// so success is signalled only by returning without an exception.
        /// </summary>
        public void BindCertificateToOrder(string orderId, string certificateNumber, string token)
        {
            var method = "api/v2/bindCertificate";
            var httpMetod = "POST";

            PluginContext.Log.Info("Call BindCertificateToOrder Request method");

            var parameters = new
            {
                certificateNumber = certificateNumber,
                orderId = orderId
            };

            try
            {
                var request = RequestConstructor.RequestGeneration(new Uri(RequestConstructor.IikoPosUrl, method), httpMetod, parameters, token);

                var httpResponse = (HttpWebResponse)request.GetResponse();

                var responseString = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseString);
                PluginContext.Log.Info("---------------------");

                var result = JsonConvert.DeserializeObject<IUserData>(responseString);
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    var responseString = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();

                    PluginContext.Log.Info("-------EX RESPONSE------");
                    PluginContext.Log.Info(responseString);
                    PluginContext.Log.Info("---------------------");

                }

                // -32000 lies in JSON-RPC's server-error range. ex.Message goes into the data
                // field, while the HTTP status and the reply body reach only the log.
                throw new JsonRpcException(-32000, "Excepion on bind certificate to order", ex.Message);
            }
        }

        /// <summary>
        /// Authorizes a guest for the order: credential and searchScope identify the guest, orderId
        /// names the order, and the server's reply is returned as that guest's IUserData.
        /// </summary>
        public IUserData BindGuestToOrder(string credential, IdentifierType searchScope, string orderId, string token)
        {
            var method = "api/v2/authorize";
            var httpMetod = "POST";

            PluginContext.Log.Info("Call BindGuestToOrder Request method");

            // This serializes as {"credential":...,"searchScope":...,"orderId":...}; the anonymous
            // property names are the API's field names.
            var parameters = new
            {
                credential = credential,
                searchScope = searchScope,
                orderId = orderId
            };

            try
            {
                var request = RequestConstructor.RequestGeneration(new Uri(RequestConstructor.IikoPosUrl, method), httpMetod, parameters, token);

                var httpResponse = (HttpWebResponse)request.GetResponse();

                var responseString = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseString);
                PluginContext.Log.Info("---------------------");

                return JsonConvert.DeserializeObject<IUserData>(responseString);
            }
            catch (WebException ex)
            {
                // Without a Response, as on a timeout or a refused connection, only ex.Message
                // carries into the JsonRpcException.
                if (ex.Response != null)
                {
                    var responseString = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();

                    PluginContext.Log.Info("-------EX RESPONSE------");
                    PluginContext.Log.Info(responseString);
                    PluginContext.Log.Info("---------------------");

                }

                // All three methods share code -32000, so callers can tell which step failed only
                // by this message text.
                throw new JsonRpcException(-32000, "Excepion on bind guest", ex.Message);
            }
        }

        /// <summary>
        /// Posts only the orderId to api/v2/unbindGuestFromOrder, with no guest identifier; the
        /// reply is logged without parsing.
        /// </summary>
        public void UnbindGuestFromOrder( string orderId, string token)
        {
            var method = "api/v2/unbindGuestFromOrder";
            var httpMetod = "POST";

            PluginContext.Log.Info("Call UnbindGuestFromOrder Request method");

            var parameters = new
            {
                orderId = orderId
            };
            try
            {
                var request = RequestConstructor.RequestGeneration(new Uri(RequestConstructor.IikoPosUrl, method), httpMetod, parameters, token);

                var httpResponse = (HttpWebResponse)request.GetResponse();

                var responseString = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseString);
                PluginContext.Log.Info("---------------------");
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    var responseString = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();

                    PluginContext.Log.Info("-------EX RESPONSE------");
                    PluginContext.Log.Info(responseString);
                    PluginContext.Log.Info("---------------------");

                }

                // Uses the same error mapping as the bind methods and differs only in the message.
                throw new JsonRpcException(-32000, "Excepion on unbind guest", ex.Message);
            }
        }
    }
}
