/*
 * Requests an access token with a GET whose query carries the configured user name and password,
 * and returns the raw response body as the token string. The other services take a token parameter
 * that RequestConstructor sends as the AccessToken header. When the server answers with an error
 * status, its body is logged before the exception is rethrown.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.IO;
using System.Net;

namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient
{
	public class AuthorizationService : IAuthorizationService
	{
        public string GetAccessToken()
        {
            // EscapeDataString stops characters such as & or = in the credentials from splitting
            // the query, and null settings become empty values.
            var method = string.Format("api/v1/getAccessToken?userName={0}&password={1}", Uri.EscapeDataString(IikoPosUserName ?? ""), Uri.EscapeDataString(IikoPosPassword ?? ""));
            var httpMetod = "GET";

            PluginContext.Log.Info("Call GetAccessToken Request method");
            try
            {
                var request = RequestConstructor.RequestGeneration(new Uri(RequestConstructor.IikoPosUrl, method), httpMetod);

                var httpResponse = (HttpWebResponse)request.GetResponse();

                var responseString = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info("Access token received");
                PluginContext.Log.Info("---------------------");
                // The body is returned unparsed and is kept out of the log.
                return responseString;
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

                // The original exception is kept as the inner exception.
                throw new WebException(ex.Message, ex);
            }
        }

        public readonly string IikoPosUserName = Properties.Settings.Default.IikoPosUser;
        public readonly string IikoPosPassword = Properties.Settings.Default.IikoPosSecret;
    }
}
