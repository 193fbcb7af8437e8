/*
 * Builds the HttpWebRequest that each service below sends: method, JSON content type, an optional
 * AccessToken header and a serialized body already written to the request stream, so callers only
 * need GetResponse. Each step is written to the plugin log.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.IO;
using System.Net;

namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient
{
	public static class RequestConstructor
	{
        /// <summary>
        /// The trailing slash makes relative paths append: with port 9042 the base becomes
        /// host:9042/, and "api/v2/pay" resolves to host:9042/api/v2/pay.
        /// </summary>
        public static readonly Uri IikoPosUrl = new Uri(Properties.Settings.Default.IikoPosUrl + ":" + Properties.Settings.Default.IikoPosPort + "/" );

		public static HttpWebRequest RequestGeneration(Uri uriWithQuerry, string method, object parameters = null, string token = null)
		{
			var request = (HttpWebRequest)WebRequest.Create(uriWithQuerry);

			PluginContext.Log.Info("-----" + method + " REQUEST----");
			// GetLeftPart(Path) drops the query, so query parameters such as GetAccessToken's
			// credentials stay out of the log.
			PluginContext.Log.Info(string.Format("Uri: {0}", uriWithQuerry.GetLeftPart(UriPartial.Path)));

			request.Method = method;

			if (!string.IsNullOrEmpty(token))
			{
				request.Headers.Add("AccessToken", token ?? "");
				PluginContext.Log.Info("--------HEADERS------");
				foreach (var key in request.Headers.AllKeys)
				{
                    PluginContext.Log.Info(key + ": " + (key == "AccessToken" ? "***" : request.Headers.Get(key))); 
                }
				PluginContext.Log.Info("---------------------");
			}

			request.ContentType = "application/json";
			
			var data = JsonConvert.SerializeObject(parameters);
			// SerializeObject(null) yields "null", so a call without parameters sends no body.
			if (data != "null")
			{
				var byteArray = System.Text.Encoding.UTF8.GetBytes(data);
				
				PluginContext.Log.Info("---------BODY--------");
				PluginContext.Log.Info(data);
				
                using (var dataStream = request.GetRequestStream())
				{
					dataStream.Write(byteArray, 0, byteArray.Length);
				}
				PluginContext.Log.Info("---------------------");
			}

			return request;
		}
	}
}
