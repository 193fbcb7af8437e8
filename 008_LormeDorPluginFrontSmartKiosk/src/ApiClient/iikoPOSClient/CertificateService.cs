/*
 * Looks up a certificate by number. It POSTs the number with the caller's token to
 * api/v2/guests/getCertificateInfo, logs the raw reply and deserializes it into ICertificateInfo
 * (user data, card data and balance). When the server answers with an error status, that body is
 * logged before a new WebException wrapping the original is thrown. Other exceptions pass through
 * unchanged.
 */
using LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient.DTO;
using LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient.Interface;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.IO;
using System.Net;

namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient
{
	public class CertificateService : ICertificateService
	{
		public ICertificateInfo GetCertificateInfo(string number, string token)
		{
            var method = "api/v2/guests/getCertificateInfo";
            var httpMetod = "POST";

            PluginContext.Log.Info("Call GetCertificateInfo Request method");

            // RequestConstructor serializes this anonymous object to {"number":"<number>"}.
            var parameters = new
            {
                number = number
            };

            try
            {
                var request = RequestConstructor.RequestGeneration(new Uri(RequestConstructor.IikoPosUrl, method), httpMetod, parameters, token);

                var httpResponse = (HttpWebResponse)request.GetResponse();

                var responseString = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseString);
                PluginContext.Log.Info("---------------------");

                return JsonConvert.DeserializeObject<ICertificateInfo>(responseString);
            }
            catch (WebException ex)
            {
                // Response is null when no HTTP reply arrived, such as on a timeout or a refused
                // connection, and then there is no body to log.
                if (ex.Response != null)
                {
                    var responseString = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();

                    PluginContext.Log.Info("-------EX RESPONSE------");
                    PluginContext.Log.Info(responseString);
                    PluginContext.Log.Info("---------------------");

                }

                throw new WebException(ex.Message, ex);
            }
        }

    }
}
