/*
 * Moves money between guest wallets and an order through the iikoPOS API: paying with wallet
 * amounts, cancelling the payment and refunding amounts. Each method builds an anonymous JSON
 * body, sends it with the caller's token through RequestConstructor and only logs the reply.
 * Success is signalled by returning without an exception. A WebException has its reply body
 * logged, when there is one, and becomes a JsonRpcException with code -32000 and the original
 * message as data; other exceptions propagate as they are.
 */
using AustinHarris.JsonRpc;
using LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient.DTO;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient
{
	public class PaymentService : IPaymentService
	{
		/// <summary>
		/// Sends the whole list in one request. For example, entries {walletId: A, sum: 100} and
		/// {walletId: B, sum: 50} go out as a two-element walletPayments array totalling 150. An
		/// empty or null list is sent as [] or null, because there is no local check.
		/// </summary>
		public void PayByWallets(string orderId, List<WalletPayment> walletPayment, string token)
		{
            var method = "api/v2/pay";
            var httpMetod = "POST";

            PluginContext.Log.Info("Call PayByWallets Request method");

            // orderId is sent twice with the same value, once under orderId and once under
            // orderId_1.
            var parameters = new
            {
                walletPayments = walletPayment,
                orderId = orderId,
                orderId_1 = orderId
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

                // The message names the operation; the code -32000 is shared by every method here.
                throw new JsonRpcException(-32000, "Excepion on pay by wallet", ex.Message);
            }
        }

        /// <summary>
        /// Posts to api/v2/cancelPay with no wallet list or amounts; the request is keyed by the
        /// order id alone.
        /// </summary>
        public void CancelPayment(string orderId, string token)
        {
            var method = "api/v2/cancelPay";
            var httpMetod = "POST";

            PluginContext.Log.Info("Call CancelPayment Request method");

            var parameters = new
            {
                walletId = orderId,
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

                throw new JsonRpcException(-32000, "Excepion on cancel wallet payment", ex.Message);
            }
        }

        /// <summary>
        /// Refunds the listed wallet amounts for the order; unlike PayByWallets, the list is nested
        /// inside a refundInfo object.
        /// </summary>
        public void RefundPayments(string orderId, List<WalletPayment> walletPayments, string token)
        {
            var method = "api/v2/refund";
            var httpMetod = "POST";

            PluginContext.Log.Info("Call RefundPayments Request method");

            // For one refund of 50 this produces
            // {"refundInfo":{"walletPayments":[{"walletId":"<guid>","sum":50.0}]},"orderId":"<id>","orderId_1":"<id>"}.
            // WalletPayment's JsonProperty attributes fix the inner keys.
            var parameters = new
            {
                refundInfo = new
                {
                    walletPayments = walletPayments
                },
                orderId = orderId,
                orderId_1 = orderId,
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
                // A refused connection or a timeout leaves Response null, so nothing beyond the
                // message is logged.
                if (ex.Response != null)
                {
                    var responseString = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();

                    PluginContext.Log.Info("-------EX RESPONSE------");
                    PluginContext.Log.Info(responseString);
                    PluginContext.Log.Info("---------------------");
                }

                throw new JsonRpcException(-32000, "Excepion on refund payments", ex.Message);
            }
        }
    }
}
