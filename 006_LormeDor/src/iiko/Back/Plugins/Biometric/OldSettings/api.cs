/*
 * A small HTTP client for the old server: GET requests go to relative paths under the address
 * given at construction, with a "token" header, and the JSON replies are read with Newtonsoft.
 * GetEmployees drops employees whose card TryParseCard rejects. GetFingerprints numbers
 * fingerprints by their position in the reply. Token posts the SettingsLoader login and password
 * to the token endpoint of SettingsLoader.ServerAddress, not to the old server.
 */
using LormeDor.Biometric.ApiClient.OldModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace LormeDor.iiko.Back.Plugins.Biometric.OldSettings
{
    class api
    {
        private readonly Uri _serverAddress;
        private readonly int _timeout;
        private readonly string _token;

        public delegate void _mesHandler(string message);

        public api(string serverAddress, string token = "123", int timeout = 10000)
        {
            _serverAddress = new Uri(serverAddress);
            _token = token;
            _timeout = timeout;
        }

        /// <summary>
        /// The parsed card number is thrown away; parsing only decides which employees are kept,
        /// and their Card strings are left unchanged.
        /// </summary>
        public List<EmployeeModel> GetEmployees()
        {
            var employeesRaw = GetRequest<List<EmployeeModel>>("user/all");
            var employees = employeesRaw.Where(e =>
                 {
                     int resultCard;
                     return TryParseCard(e.Card, out resultCard);
                 }
            ).ToList();

            return employees;
        }
        /// <summary>
        /// Copies every employee from GetEmployees unchanged into a new list of the same size.
        /// </summary>
        public List<EmployeeModel> GetEmployeesWithFingerprints()
        {
            var employees = GetEmployees();
            var employeesWithFingerprints = new List<EmployeeModel>(employees.Count);

            foreach (var employee in employees)
            {
                employeesWithFingerprints.Add(employee);
            }
            return employeesWithFingerprints;
        }

        // Получать токен
        public TokenObtainPair Token()
        {
            // The URL is built by string interpolation, so SettingsLoader.ServerAddress must end
            // with "/"; the timeout is fixed at 20 seconds instead of using _timeout.
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri($"{ SettingsLoader.ServerAddress }token/"));
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json";
            webRequest.Timeout = 20000;

            var user = new
            {
                username = SettingsLoader.Login,
                password = SettingsLoader.Pas
            };
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(user);
            Byte[] bytes1 = Encoding.UTF8.GetBytes(json);

            using (var stream = webRequest.GetRequestStream())
            {
                stream.Write(bytes1, 0, bytes1.Length);
            }

            // GetResponse throws a WebException on an error status, so failures reach the caller
            // without being wrapped.
            var response = (HttpWebResponse)webRequest.GetResponse();

            

            var str = new System.IO.StreamReader(response.GetResponseStream()).ReadToEnd();

            var tt = JsonConvert.DeserializeObject<TokenObtainPair>(str);

            return tt;

        }

        // Получать токен
        public TokenObtainPair TokenHardCode()
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri($"{ SettingsLoader.ServerAddress }token/"));
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json";
            webRequest.Timeout = 20000;

            var user = new
            {
                username = "demo_user",
                password = "<password>"
            };
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(user);
            Byte[] bytes1 = Encoding.UTF8.GetBytes(json);

            using (var stream = webRequest.GetRequestStream())
            {
                stream.Write(bytes1, 0, bytes1.Length);
            }

            using var response = (HttpWebResponse)webRequest.GetResponse();



            var str = new System.IO.StreamReader(response.GetResponseStream()).ReadToEnd();

            var tt = JsonConvert.DeserializeObject<TokenObtainPair>(str);

            return tt;

        }

        /// <summary>
        /// Copies each entry but sets Id to its position in the reply, so the third fingerprint
        /// gets Id 2 whatever id the server sent.
        /// </summary>
        public List<FingerprintModel> GetFingerprints()
        {
            var fingerprintsRaw = GetRequest<List<FingerprintModel>>("finger/all");
            var fingerprints = new List<FingerprintModel>(fingerprintsRaw.Count);

            int index = 0;
            foreach (var fingerInfo in fingerprintsRaw)
            {
                var fingerprint = new FingerprintModel();
                fingerprint.Fingerprint = fingerInfo.Fingerprint;
                fingerprint.Number = fingerInfo.Number;
                fingerprint.EmployeeId = fingerInfo.EmployeeId;

                fingerprint.Id = index;
                fingerprints.Add(fingerprint);

                ++index;
            }

            return fingerprints;
        }

        private T GetRequest<T>(string methodPath)
        {
            HttpWebRequest httpRequest = WebRequest.CreateHttp(new Uri(_serverAddress, methodPath));
            httpRequest.Method = "GET";
            httpRequest.Timeout = _timeout;
            // Sends the current Windows user's credentials if the server asks for authentication.
            httpRequest.Credentials = CredentialCache.DefaultCredentials;
            httpRequest.Headers.Add("token", _token);

            try
            {
                var responce = httpRequest.GetResponse();
                var message = new System.IO.StreamReader(responce.GetResponseStream()).ReadToEnd();
                responce.Close();
                return JsonConvert.DeserializeObject<T>(message);
            }
            catch (WebException ex)
            {
                throw ex;
            }
            finally
            {
            }
        }


        /// <summary>
        /// Tries three formats in order. Hex comes first, so "100" gives 256. Text that hex
        /// rejects, such as "+5", falls through to decimal. Hex text that yields a negative value,
        /// such as "FFFFFFFF" (-1), fails both numeric checks and goes to the pattern. "123,45678"
        /// packs to (123 &lt;&lt; 16) + 45678 = 8106606.
        /// </summary>
        private bool TryParseCard(string card, out int result)
        {
            if ((Int32.TryParse(card, System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.CurrentInfo, out result)) && result >= 0)
                return true;
            if (Int32.TryParse(card, out result) && result >= 0)
                return true;
            // A null card is replaced with "" so Regex gets a string; the anchors require the
            // whole card to be three digits, a comma and five digits.
            MatchCollection matches = Regex.Matches(card ?? "", @"^(\d{3}),(\d{5})$");
            if (matches.Count == 1 && matches[0].Groups.Count == 3)
            {
                int firstPart = Int32.Parse(matches[0].Groups[1].Value);
                int secondPart = Int32.Parse(matches[0].Groups[2].Value);
                // Keeps the first part within 8 bits and the second within 16 bits so the packed
                // parts never overlap; "123,70000" is rejected.
                if (firstPart >= 0 && firstPart <= 0xFF && secondPart >= 0 && secondPart <= 0xFFFF)
                {
                    result = (firstPart << 16) + secondPart;
                    return true;
                }
            }
            return false;
        }
    }
}
