/*
 * Uploads one order to the Firebase REST endpoint set in FireBaseAddress and reports whether it
 * was accepted; FirebaseCache deletes the order only when this returns true.
 */
using LormeDor.iiko.Front.Biometric.Properties;
using Newtonsoft.Json;
using Resto.Front.Api.V4;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace LormeDor.iiko.Front.Biometric.FirebaseApiClient
{
    public class FireBaseClient
    {
        public static bool SendOrder(FireBaseOrder order)
        {
            try
            {
                var uri = new Uri(Properties.Settings.Default.FireBaseAddress);
                // The relative path replaces the base's last segment unless the address ends with
                // a slash; a PUT to orders/{Id}.json writes under the order's own key, so
                // resending overwrites it.
                var sendUri = new Uri(uri, $"orders/{order.Id}.json");
                var request = WebRequest.CreateHttp(sendUri); 
                var data = JsonConvert.SerializeObject(order);
                var encData = Encoding.UTF8.GetBytes(data);
                request.Method = "PUT";
                request.ContentType = "application/json";
                using (var newStream = request.GetRequestStream())
                {
                    newStream.Write(encData, 0, encData.Length);
                }
                var response = request.GetResponse() as HttpWebResponse;
                var responseData = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                // Only 200 counts as success; error statuses make GetResponse throw, which the
                // catch logs and turns into false.
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Couldn`t send order to firebase", e);
                return false;
            }
        }
    }
}
