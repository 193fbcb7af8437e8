using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using LormeDor.Biometric.DeviceClient.Models;
using Newtonsoft.Json;

namespace LormeDor.Biometric.DeviceClient
{
    /// <summary>
    /// The rest of the face scanner's ISAPI client: time, attendance setup, ping, cards and access events.
    /// Same Digest-authenticated, blocking calls as the other part.
    /// </summary>
    public partial class Client
    {
        /// <summary>Sets the scanner's clock to this computer's local time.</summary>
        public HttpStatusCode SyncTime()
        {
            var now = DateTimeOffset.Now;
            var time = new { Time = new { timeMode = "manual", localTime = now.ToString("yyyy-MM-ddTHH:mm:sszzz") } };
            return Send("PUT", "/ISAPI/System/time?format=json", JsonConvert.SerializeObject(time)).StatusCode;
        }

        /// <summary>The scanner asks each person whether it is an entry or an exit (the check-in/check-out buttons).</summary>
        public HttpStatusCode ScanerSettings()
        {
            var mode = new { AttendanceMode = new { mode = "manual" } };
            return Send("PUT", "/ISAPI/AccessControl/AttendanceMode?format=json", JsonConvert.SerializeObject(mode)).StatusCode;
        }

        /// <summary>Enables and labels one attendance button ("checkIn" or "checkOut").</summary>
        public HttpStatusCode CheckInConfiguration(SetAttendanceStatus status)
        {
            return Send("PUT", "/ISAPI/AccessControl/AttendanceStatus?format=json", JsonConvert.SerializeObject(status)).StatusCode;
        }

        /// <summary>True when the scanner answers its device information.</summary>
        public bool PingScanner()
        {
            try
            {
                return Send("GET", "/ISAPI/System/deviceInfo", null).IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public HttpStatusCode SendEmployeeCard(PostCard card)
        {
            return Send("POST", "/ISAPI/AccessControl/CardInfo/Record?format=json", JsonConvert.SerializeObject(card)).StatusCode;
        }

        /// <summary>The scanner's access events that match the condition (recognised faces, with their attendance status).</summary>
        public AcsEventResult GetAcsEvents(AcsEventSearch search)
        {
            var response = Send("POST", "/ISAPI/AccessControl/AcsEvent?format=json", JsonConvert.SerializeObject(search));
            return JsonConvert.DeserializeObject<AcsEventResult>(response.Content.ReadAsStringAsync().Result);
        }

        private HttpResponseMessage Send(string method, string path, string json)
        {
            var myCache = new CredentialCache
            {
                {new Uri("http://" + _ip + "/"), "Digest", new NetworkCredential(_login, _pas)}
            };
            using (var httpClientHandler = new HttpClientHandler { Credentials = myCache, PreAuthenticate = true })
            using (var httpClient = new HttpClient(httpClientHandler) { Timeout = TimeSpan.FromSeconds(10) })
            using (var request = new HttpRequestMessage(new HttpMethod(method), "http://" + _ip + path))
            {
                if (json != null)
                {
                    request.Content = new StringContent(json);
                    request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                }
                var response = httpClient.SendAsync(request).Result;
                response.Content.LoadIntoBufferAsync().Wait();
                return response;
            }
        }
    }
}
