/*
 * Wraps a JSON-over-HTTP service for employees, fingerprints and devices in blocking, synchronous
 * calls. Public methods rely on four private helpers for GET, POST, PUT and DELETE; each helper
 * resolves a path against the server address, adds the token header and uses Newtonsoft.Json to
 * serialize or deserialize. The GET helper returns the deserialized body and lets every
 * WebException escape. The other three helpers return the HTTP status: an HTTP error response
 * becomes a status, and only transport failures are rethrown. Employee update and delete first
 * fetch the full list to find the server-side id for a given employeeId.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using LormeDor.Biometric.ApiClient.Models;
using Newtonsoft.Json;

namespace LormeDor.Biometric.ApiClient
{
    public class ApiClient
    {
        private readonly Uri _serverAddress;
        /// <summary>
        /// Milliseconds, assigned to each HttpWebRequest, so the default 10000 is ten seconds per
        /// call.
        /// </summary>
        private readonly int _timeout;
        private readonly string _token;

        /// <summary>
        /// new Uri throws UriFormatException when serverAddress is not an absolute URI, so a bad
        /// address fails here rather than on the first request.
        /// </summary>
        public ApiClient(string serverAddress, string token = "123", int timeout = 10000)
        {
            _serverAddress = new Uri(serverAddress);
            _token = token;
            _timeout = timeout;
        }

        public List<EmployeeModel> GetEmployees()
        {
            var result = GetRequest<List<EmployeeModel>>("user/all");
            // Employees whose card TryParseCard rejects, including a null card, are dropped from
            // the result without any error.
            var filteredResult = result.Where(e => TryParseCard(e.card, out _)).ToList();
            return filteredResult;
        }

        public bool PostEmployee(EmployeeModel employee)
        {
            HttpStatusCode response;

            // An employee with at least one finger is sent wrapped in EmployeeWithFingersDTO; with
            // a null or empty fingers list the model itself is the body.
            if (employee.fingers != null && employee.fingers.Count > 0)
            {
                var employeeWithFingers = new EmployeeWithFingersDTO(employee);
                response = PostRequest<EmployeeWithFingersDTO>("user", employeeWithFingers);
            }
            else
                response = PostRequest("user", employee);

            if (response == HttpStatusCode.OK)
                return true;

            // A 500 response leads to deleting the employee with the same employeeId, and if that
            // delete returns 200 the whole post, fingers branch included, runs again.
            if (response == HttpStatusCode.InternalServerError)
            {
                if (DeleteEmployee(employee.employeeId))
                    return PostEmployee(employee);
            }

            return false;
        }

        public bool PutEmployee(EmployeeModel employee)
        {
            var result = GetEmployees();
            // The lookup goes through GetEmployees, so an employee with an unparsable card is not
            // found and false is returned.
            var sameEmployee = result.FirstOrDefault(x => x.employeeId.ToString().Equals(employee.employeeId.ToString()));
            if (sameEmployee == null)
                return false;
            // The query carries the server's own id from the matched record, not the employeeId,
            // because the PUT path is keyed by that id.
            var queryParams = new Dictionary<string, string> {{"id", sameEmployee.id.ToString()}};
            var response = PutRequest("user/", queryParams, employee);
            if (response == HttpStatusCode.OK)
                return true;

            return false;
        }

        public bool DeleteEmployee(Guid employeeId)
        {
            // This uses the unfiltered list rather than GetEmployees, so employees with unparsable
            // cards can still be deleted, unlike in PutEmployee.
            var result = GetRequest<List<EmployeeModel>>("user/all");
            var sameEmployee = result.FirstOrDefault(x => x.employeeId.ToString().Equals(employeeId.ToString()));
            if (sameEmployee == null)
                return false;
            var queryParams = new Dictionary<string, string> {{"id", sameEmployee.id.ToString()}};
            return DeleteRequest<string>("user/", queryParams) == HttpStatusCode.OK;
        }

        public List<FingerprintModel> GetFingerprints()
        {
            var fingerprints = GetRequest<List<FingerprintModel>>("finger/all");
            var res = new List<FingerprintModel>(fingerprints.Count);
            // Ids are renumbered 0, 1, 2, … in the order the server returned the fingerprints, so
            // any id in the response is not carried over.
            var id = 0;
            foreach (var item in fingerprints)
            {
                res.Add(new FingerprintModel
                {
                    fingerprint = item.fingerprint,
                    number = item.number,
                    employeeId = item.employeeId,
                    id = id
                });
                id++;
            }

            return res;
        }

        public List<EmployeeModel> GetEmployeesWithFingerprints()
        {
            var employees = GetEmployees();

            // The result is a new list holding the same EmployeeModel objects that GetEmployees
            // returned, with the same card filter applied.
            var res = new List<EmployeeModel>(employees.Count);
            foreach (var employee in employees)
            {
                res.Add(employee);
            }

            return res;
        }
        
        public List<DeviceModel> GetDevices()
        {
            var devices = GetRequest<List<DeviceModel>>("device/all");
            foreach (var dev in devices)
            {
                // Each device is changed in place, so a stored "NOT_NULL" or null password reaches
                // callers as an empty string.
                ChangePasswordForGet(dev);
            }
            return devices;
        }

        public bool PostDevice(DeviceModel device)
        {
            // This mutates the caller's device, so after the call its password field holds the
            // transformed value that was sent.
            ChangePasswordForSend(device);
            var response = PostRequest("device/", device);
            if (response == HttpStatusCode.OK)
                return true;

            return false;
        }

        public void ChangePasswordForSend(DeviceModel model)
        {
            // The two methods undo each other for an empty password: "" is sent as "NOT_NULL", and
            // "NOT_NULL" read back becomes "".
            if(model.password == null || model.password == "")
            {
                model.password = "NOT_NULL";//Ставлю NOT_NULL т.к. на стороне сервиса проверка на !null
            }
            else if(model.password == "NOT_NULL")
            {
                model.password = "";
            }
        }

        public void ChangePasswordForGet(DeviceModel model)
        {
            if(model.password == null || model.password == "NOT_NULL")
            {
                model.password = "";
            }
        }

        public bool PutDevice(DeviceModel device)
        {
            ChangePasswordForSend(device);
            var queryParams = new Dictionary<string, string> {{"id", device.id.ToString()}};
            var response = PutRequest("device/", queryParams, device);
            if (response == HttpStatusCode.OK)
                return true;

            return false;
        }

        public bool DeleteDevice(int deviceId)
        {
            var queryParams = new Dictionary<string, string> {{"id", deviceId.ToString()}};
            return DeleteRequest<string>("device/", queryParams) == HttpStatusCode.OK;
        }

        private T GetRequest<T>(string methodPath)
        {
            var request = WebRequest.CreateHttp(new Uri(_serverAddress, methodPath));
            request.Method = "GET";
            request.Timeout = _timeout;
            request.Credentials = CredentialCache.DefaultCredentials;
            // Every helper adds the same token header; only this GET also sets the process's
            // default credentials.
            request.Headers.Add("token",_token);
            try
            {
                var response = request.GetResponse();

                var resultString = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();

                return JsonConvert.DeserializeObject<T>(resultString);
            }
            catch (WebException e)
            {
                throw e;
            }
        }

        private HttpStatusCode DeleteRequest<T>(string methodPath, Dictionary<string, string> queryParams)
        {
            // Only the first value is appended directly to the path and the key is not sent, so
            // {"id","42"} with "user/" gives the path user/42.
            var queryString = string.Join("&", queryParams.Values.First());

            var request = WebRequest.CreateHttp(new Uri(_serverAddress, methodPath + queryString));
            request.Method = "DELETE";
            request.Timeout = _timeout;
            request.Headers.Add("token",_token);
            
            try
            {
                var response = request.GetResponse() as HttpWebResponse;

                var resultString = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                return response.StatusCode;
            }
            catch (WebException e)
            {
                // ProtocolError means the server answered with an HTTP error status, which is
                // returned so callers can compare it; timeouts and connection failures are
                // rethrown.
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    var status = (e.Response as HttpWebResponse).StatusCode;
                    e.Response.Close();
                    return status;
                }

                throw e;
            }
        }

        private HttpStatusCode PostRequest<T>(string methodPath, T body)
        {
            var uri = new Uri(_serverAddress, methodPath);
            var request = WebRequest.CreateHttp(uri);
            request.Method = "POST";
            request.Timeout = _timeout;
            request.ContentType = "application/json";
            request.Headers.Add("token",_token);

            var json = JsonConvert.SerializeObject(body);
            // The JSON is encoded as UTF-8.
            var data = Encoding.UTF8.GetBytes(json);
            // The body is written before GetResponse, so a failure to open the request stream
            // escapes this method instead of becoming a status.
            using (var stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            try
            {
                var response = request.GetResponse() as HttpWebResponse;

                var resultString = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                return response.StatusCode;
            }
            catch (WebException e)
            {
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    var status = (e.Response as HttpWebResponse).StatusCode;
                    e.Response.Close();
                    return status;
                }

                throw e;
            }
        }

        private HttpStatusCode PutRequest<T>(string methodPath, Dictionary<string, string> queryParams, T body)
        {
            // As in DeleteRequest, the id value is appended to the path, so "device/" with id 7
            // becomes device/7.
            var queryString = string.Join("&", queryParams.Values.First());
            var uri = new Uri(_serverAddress, methodPath + queryString);
            var request = WebRequest.CreateHttp(uri);
            request.Method = "PUT";
            request.Timeout = _timeout;
            request.ContentType = "application/json";
            request.Headers.Add("token",_token);

            var json = JsonConvert.SerializeObject(body);
            var data = Encoding.UTF8.GetBytes(json);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            try
            {
                var response = request.GetResponse() as HttpWebResponse;

                var resultString = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                return response.StatusCode;
            }
            catch (WebException e)
            {
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    var status = (e.Response as HttpWebResponse).StatusCode;
                    e.Response.Close();
                    return status;
                }

                throw e;
            }
        }


        private bool TryParseCard(string card, out int result)
        {
            // Hex is tried first, so a digit-only card such as "100" yields 256. The decimal parse
            // is reached only when hex parsing fails or gives a negative value; for example
            // "FFFFFFFF" parses as -1 and is rejected here.
            if (int.TryParse(card, NumberStyles.HexNumber, NumberFormatInfo.CurrentInfo, out result)
                && result >= 0)
                return true;

            if (int.TryParse(card, out result)
                && result >= 0)
                return true;

            // The anchored pattern accepts a three-digit facility code, a comma and a five-digit
            // number, such as "123,45678"; hex and decimal parsing both fail on the comma.
            var match = Regex.Matches(card ?? "", @"^(\d{3}),(\d{5})$");
            if (match.Count == 1 && match[0].Groups.Count == 3)
            {
                var proxCode = int.Parse(match[0].Groups[1].Value);
                var cardCode = int.Parse(match[0].Groups[2].Value);
                // Digits can't be negative, so the checks that bite are the upper bounds:
                // "300,00001" fails the 255 limit and "001,70000" fails the 0xFFFF limit.
                if (proxCode >= 0 && proxCode <= 255 && cardCode >= 0 && cardCode <= 0xFFFF)
                {
                    // The facility code goes in the upper 16 bits: for "123,45678", 123 << 16 is
                    // 8060928, and adding 45678 gives 8106606.
                    result = (proxCode << 16) + cardCode;
                    return true;
                }
            }

            return false;
        }
    }
}
