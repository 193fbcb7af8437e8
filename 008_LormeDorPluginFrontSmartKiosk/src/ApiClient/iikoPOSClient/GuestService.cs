/*
 * Fetches a guest's profile and wallets. It POSTs the credential and its search scope with the
 * caller's token to api/v2/guests/userWallets, logs the raw reply and deserializes it into
 * IUserInfo. When the server answers with an error status, its body is logged, and then a new
 * WebException wrapping the original is thrown. Callers therefore see a WebException for both
 * transport and status failures.
 */
using LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient.DTO;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.IO;
using System.Net;

namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient
{
    public class GuestService : IGuestService
    {
        public IUserInfo GetUserWallets(string credential, IdentifierType searchScope, string token)
        {
            var method = "api/v2/guests/userWallets";
            var httpMetod = "POST";

            PluginContext.Log.Info("Call GetUserWallets Request method");

            // This serializes as {"credential":...,"searchScope":...}; the property names here
            // become the JSON keys, so renaming them changes the request.
            var parameters = new
            {
                credential = credential,
                searchScope = searchScope
            };

            try
            {
                var request = RequestConstructor.RequestGeneration(new Uri(RequestConstructor.IikoPosUrl, method), httpMetod, parameters, token);

                var httpResponse = (HttpWebResponse)request.GetResponse();

                var responseString = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseString);
                PluginContext.Log.Info("---------------------");

                return JsonConvert.DeserializeObject<IUserInfo>(responseString);
            }
            catch (WebException ex)
            {
                // A missing Response means the request never got an HTTP reply, so only the
                // exception message is kept.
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
