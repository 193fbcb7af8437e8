/*
 * Fetches every order as JSON from the configured server and keeps the ones dated within a given
 * range. The static constructor reads the address and timeout from FireBaseSettings once, before
 * the class is first used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using LormeDor.iiko.Back.Plugins.Biometric;
using Newtonsoft.Json;

namespace LormeDor.iiko.Back.Plugins.Biometric.FireBaseApiClient
{
    public class FireBaseClient
    {
        private static Uri _serverAddress;
        private static int _timeout;
        static FireBaseClient()
        {
            var config = FireBaseSettings.instance;
            _serverAddress = new Uri(config.firebaseAddress);
            _timeout = config.timeout;
        }

        /// <summary>
        /// Получить список заказов
        /// </summary>
        public static List<FireBaseOrder> GetOrders(DateTime from, DateTime to)
        {
            try
            {
                // Uri resolution rules apply here: a base address without a trailing slash loses
                // its last path segment.
                var uri = new Uri(_serverAddress, "orders.json");
                // request - create http, set method, timeout and type of content
                HttpWebRequest request = WebRequest.CreateHttp(uri);
                request.Method = "GET";
                // HttpWebRequest reads this value as milliseconds.
                request.Timeout = _timeout;
                request.ContentType = "application/json";
                // response - get a response and read all of it to string and deserialice object
                WebResponse response = request.GetResponse();
                string result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                var ordersById =
                    JsonConvert.DeserializeObject<Dictionary<Guid, FireBaseOrder>>(result);
                // Dates are parsed with the current culture. With from and to on the same day, an
                // order at 23:00 that day passes, and one at 00:00 the next day does not.
                List<FireBaseOrder> orders =
                    ordersById.Select(p => p.Value)
                        .Where(o => DateTime.Parse(o.Date).Date <= to.Date && DateTime.Parse(o.Date) >= from.Date)
                        .ToList();
                return orders;
            }
            catch (Exception)
            {
                // Any failure, such as a timeout or bad JSON, returns an empty list.
                return new List<FireBaseOrder>();
            }
        }
    }
}
