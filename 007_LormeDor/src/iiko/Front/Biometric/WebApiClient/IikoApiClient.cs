/*
 * Wraps the restaurant back-office REST API for biometric attendance. It logs in, reads employees
 * and departments, opens, creates, updates and deletes attendance shifts, and writes card numbers.
 * One instance is created eagerly, and its constructor subscribes to the settings loader, so the
 * addresses and credentials stay null until settings are published. Every operation shares one
 * static token: it calls Auth when the token is null and Logout in its finally block, so each
 * request runs in its own short session. Pending cache entries are replayed by CheckCache, which
 * CloseAttendance starts after a successful update when asked to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.IO;
using System.Security.Cryptography;
using LormeDor.Biometric.External;
using LormeDor.Biometric.External.ExternalModels;
using LormeDor.iiko.Front.Biometric.Cache;
using LormeDor.iiko.Front.Biometric.Settings;
using Resto.Front.Api;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace LormeDor.iiko.Front.Biometric.WebApiClient
{
    /// <summary>
    /// All state is static, so the singleton and every method read and write the same credentials,
    /// addresses and token. Nothing here serializes calls, so overlapping operations work on the
    /// same _token.
    /// </summary>
    public class IikoApiClient : IDisposable
    {
        /// <summary>
        /// Set only by InitIIkoApiClient from SettingsData and sent as the login query parameter of
        /// the auth call.
        /// </summary>
        private static string _userName;

        private static string _password;

        /// <summary>
        /// Base address for most calls. It is joined to paths such as "resto/api/auth" by plain
        /// string concatenation, so it needs a trailing '/' to form a valid URL.
        /// </summary>
        private static string _chain;

        /// <summary>
        /// Base address used only when Auth or Logout get false, and by NewCard. It is joined the
        /// same way as _chain, so it also needs a trailing '/'.
        /// </summary>
        private static string _server;

        /// <summary>
        /// Session key taken verbatim from the auth response body and passed as the key query
        /// parameter. Null means no session is open: each operation authenticates when it sees
        /// null, and Logout sets it back to null.
        /// </summary>
        private static string _token;

        /// <summary>
        /// Holds attendances waiting to be resent. Item1 is the attendance, and Item2 chooses
        /// between an update (true) and a create (false) in CheckCache.
        /// </summary>
        private static AttendanceToSendCache _attendanceToSendCache;

        /// <summary>
        /// Created during static initialization, so the constructor and its event subscription run
        /// the first time the class is used, before Instance returns.
        /// </summary>
        private static readonly IikoApiClient _instance = new IikoApiClient();

        public delegate void OnApiClientInit();

        public static IikoApiClient Instance => _instance;

        /// <summary>
        /// Private so that only the static instance exists. The subscription is the only path that
        /// fills the credentials, so no request has an address or login until GotSettings fires.
        /// </summary>
        private IikoApiClient()
        {
            SettingsLoader.GotSettings += InitIIkoApiClient;
            _attendanceToSendCache = AttendanceToSendCache.Instance;
        }

        /// <summary>
        /// Handler for GotSettings. It copies the four settings values and then checks them with a
        /// login followed by an immediate logout.
        /// </summary>
        private void InitIIkoApiClient(SettingsData data)
        {
            PluginContext.Log.Info("InitIIkoApiClient");

            try
            {
                _userName = data.UserName;
                _password = data.Password;
                _chain = data.Chain;
                _server = data.IikoServerAddress;
                // Auth catches WebException itself, so a rejected login is only logged there. The
                // catch below sees other failures, such as the Uri constructor rejecting a
                // malformed address, and shows those to the user.
                Auth(true);
                Logout(true, null);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("[IikoApiClient]: loaded settings might be incorrect"+ $"{ex}");
                PluginContext.Operations.AddErrorMessage("Settings might be incorrect!", "Biometric");
            }
        }

        /// <summary>
        /// Logs in and stores the response body in _token. True targets _chain and false targets
        /// _server; otherwise both branches send the same request.
        /// </summary>
        public void Auth(bool chainOrServer)
        {
            try
            {
                var args = new Dictionary<string, object>
                {
                    { "login", _userName },
                    { "pass", _password },
                };

                // The dictionary always has two entries, so the query string always starts with
                // '?'. Values are percent-escaped: login "admin" with pass "p&ss" gives
                // "?login=admin&pass=p%26ss". A null value becomes an empty string.
                var parameters = args.Count > 0 ? "?" + string.Join("&", args.Select(prm => prm.Key + "=" + Uri.EscapeDataString(prm.Value?.ToString() ?? string.Empty))) : "";

                if (chainOrServer)
                {
                    var request = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/auth" + parameters));
                    request.Method = "POST";
                    // 10000 ms, the same timeout every HttpWebRequest in this class uses. A
                    // timeout surfaces as a WebException with no HTTP response.
                    request.Timeout = 10000;
                    request.ContentType = "application/x-www-form-urlencoded";

                    PluginContext.Log.Info("==============REQUEST INFO:=============");
                    PluginContext.Log.Info("URL: " + _chain + "resto/api/auth");
                    PluginContext.Log.Info("Method: " + request.Method);
                    PluginContext.Log.Info($"Timeout: {request.Timeout}");
                    PluginContext.Log.Info("ContentType: " + request.ContentType);
                    PluginContext.Log.Info("========================================");

                    using var response = (HttpWebResponse)request.GetResponse();
                    var result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                    // The whole body becomes the token, with no trimming or parsing.
                    _token = result;
                }
                else
                {
                    PluginContext.Log.Info("URL: " + _server + "resto/api/auth");
                    var req = (HttpWebRequest)WebRequest.Create(new Uri(_server + "resto/api/auth" + parameters));
                    req.Method = "POST";
                    req.Timeout = 10000;
                    req.ContentType = "application/x-www-form-urlencoded";

                    PluginContext.Log.Info("==============REQUEST INFO:=============");
                    PluginContext.Log.Info("URL: " + _server + "resto/api/auth");
                    PluginContext.Log.Info("Method: " + req.Method);
                    PluginContext.Log.Info($"Timeout: {req.Timeout}");
                    PluginContext.Log.Info("ContentType: " + req.ContentType);
                    PluginContext.Log.Info("========================================");
                    using var resp = (HttpWebResponse)req.GetResponse();
                    var res = new StreamReader(resp.GetResponseStream()).ReadToEnd();
                    _token = res;
                }
            }
            catch (WebException ex)
            {
                // Only WebException is caught, and _token then keeps its previous value.
                // StatusCode and StatusDescription are null when no HTTP response arrived, for
                // example on a timeout or a connection failure.
                var errorCode = (ex.Response as HttpWebResponse)?.StatusCode;
                var streamReader = ex.Response?.GetResponseStream();
                var description = (ex.Response as HttpWebResponse)?.StatusDescription;
                if (streamReader != null)
                {
                    string responseBody = new StreamReader(streamReader).ReadToEnd();
                    PluginContext.Log.Error($"iikoApiClient::Auth {errorCode}, \n responseBody: {responseBody} \n reason: {description}", ex);
                }
                else
                {
                    PluginContext.Log.Error($"iikoApiClient::Auth {errorCode}, \n there is no response stream", ex);
                }
            }
        }

        /// <summary>
        /// Ends the session named by _token on the chosen address. A non-null token argument
        /// replaces _token first, so a caller can end a key it holds itself.
        /// </summary>
        public void Logout(bool chainOrServer, string token = null)
        {
            try
            {
                if (token != null) _token = token;
                // No open session, so no request is sent. Because of this, extra Logout calls
                // after the first are harmless.
                if (_token == null) return;

                var args = new Dictionary<string, object>
                {
                    { "key",_token },
                };
                // Same query building as Auth. The key is escaped, so characters in the token
                // cannot break the URL.
                var parameters = args.Count > 0 ? "?" + string.Join("&", args.Select(prm => prm.Key + "=" + Uri.EscapeDataString(prm.Value?.ToString() ?? string.Empty))) : "";

                if (chainOrServer)
                {
                    var request = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/logout" + parameters));
                    request.Method = "POST";
                    request.Timeout = 10000;
                    request.ContentType = "application/x-www-form-urlencoded";

                    PluginContext.Log.Info("==============REQUEST INFO:=============");
                    PluginContext.Log.Info("URL: " + _chain + "resto/api/logout");
                    PluginContext.Log.Info("Method: " + request.Method);
                    PluginContext.Log.Info($"Timeout: {request.Timeout}");
                    PluginContext.Log.Info("ContentType: " + request.ContentType);
                    PluginContext.Log.Info("========================================");

                    using var response = (HttpWebResponse)request.GetResponse();
                    var result = new StreamReader(response.GetResponseStream()).ReadToEnd();

                    PluginContext.Log.Info(result ?? "");

                    // Cleared only after the server answered with success, so a later operation
                    // authenticates again.
                    _token = null;
                }
                else
                {
                    var req = (HttpWebRequest)WebRequest.Create(new Uri(_server + "resto/api/logout" + parameters));
                    req.Method = "POST";
                    req.Timeout = 10000;
                    req.ContentType = "application/x-www-form-urlencoded";

                    PluginContext.Log.Info("==============REQUEST INFO:=============");
                    PluginContext.Log.Info("URL: " + _server + "resto/api/logout");
                    PluginContext.Log.Info("Method: " + req.Method);
                    PluginContext.Log.Info($"Timeout: {req.Timeout}");
                    PluginContext.Log.Info("ContentType: " + req.ContentType);
                    PluginContext.Log.Info("========================================");

                    using var resp = (HttpWebResponse)req.GetResponse();
                    var res = new StreamReader(resp.GetResponseStream()).ReadToEnd();

                    PluginContext.Log.Info(res ?? "");

                    _token = null;

                }
            }
            catch (WebException ex)
            {
                var errorCode = (ex.Response as HttpWebResponse)?.StatusCode;
                PluginContext.Log.Error(ex.Message);
                PluginContext.Log.Error(ex.StackTrace);
                // Also cleared on failure, so the next operation calls Auth for a new key instead
                // of reusing this one.
                _token = null;
            }
        }

        /// <summary>
        /// Reads the employee list from _chain and returns it as MainXml. Returns null on an HTTP
        /// failure; parse errors reach the caller after the finally block logs out.
        /// </summary>
        public MainXml GetEmployees()
        {
            try
            {
                // Authenticates only when no key is held. If Auth fails, the request goes out with
                // whatever _token holds.
                if (_token == null) Auth(true);

                var request = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/employees/?key=" + _token));
                request.Method = "GET";
                request.ContentType = "application/xml";
                request.Timeout = 10000;

                XmlSerializer ser = new XmlSerializer(typeof(Employees));

                PluginContext.Log.Info("==============REQUEST INFO:=============");
                PluginContext.Log.Info("URL: " + _chain + "resto/api/employees/");
                PluginContext.Log.Info("Method: " + request.Method);
                PluginContext.Log.Info($"Timeout: {request.Timeout}");
                PluginContext.Log.Info("ContentType: " + request.ContentType);
                PluginContext.Log.Info("========================================");

                using var response = request.GetResponse();
                var stream = response.GetResponseStream();
                var sr = new StreamReader(stream, System.Text.Encoding.UTF8);
                string responseText = sr.ReadToEnd();

                XmlDocument Xdoc = new XmlDocument();
                // With a null resolver, loading does not fetch DTDs or external entities named in
                // the response.
                Xdoc.XmlResolver = null;
                Xdoc.LoadXml(responseText);
                // The XML is converted to JSON and then to MainXml, so MainXml must match
                // Newtonsoft's XML-to-JSON mapping. In that mapping elements become properties,
                // attributes get an '@' prefix, and repeated sibling elements become arrays.
                string jsonText = JsonConvert.SerializeXmlNode(Xdoc);
                MainXml product = JsonConvert.DeserializeObject<MainXml>(jsonText);

                return product;
            }
            catch (WebException ex)
            {
                var errorCode = (ex.Response as HttpWebResponse)?.StatusCode;
                var streamReader = ex.Response?.GetResponseStream();
                var description = (ex.Response as HttpWebResponse)?.StatusDescription;
                if (streamReader != null)
                {
                    string responseBody = new StreamReader(streamReader).ReadToEnd();
                    PluginContext.Log.Error($"iikoApiClient::GetEmployees {errorCode}, \n responseBody: {responseBody} \n reason: {description}", ex);
                }
                else
                {
                    PluginContext.Log.Error($"iikoApiClient::GetEmployees {errorCode}, \n there is no response stream", ex);
                }
                return null;
            }
            finally
            {
                // Runs on success, on the caught WebException and on any other exception, so no
                // session stays open after the call.
                Logout(true);
            }
        }

        /// <summary>
        /// Same request, logging and logout pattern as GetEmployees. The XML is deserialized
        /// straight into CorporateItemDtoes with XmlSerializer, so that type's XML attributes must
        /// match the response's element names.
        /// </summary>
        public CorporateItemDtoes GetDepartments()
        {
            try
            {
                if (_token == null) Auth(true);

                var request = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/corporation/departments?key=" + _token));
                request.Method = "GET";
                request.ContentType = "application/xml";
                request.Timeout = 10000;

                XmlSerializer ser = new XmlSerializer(typeof(CorporateItemDtoes));

                PluginContext.Log.Info("==============REQUEST INFO:=============");
                PluginContext.Log.Info("URL: " + _chain + "resto/api/corporation/departments");
                PluginContext.Log.Info("Method: " + request.Method);
                PluginContext.Log.Info($"Timeout: {request.Timeout}");
                PluginContext.Log.Info("ContentType: " + request.ContentType);
                PluginContext.Log.Info("========================================");

                using var response = request.GetResponse();
                var stream = response.GetResponseStream();
                var sr = new StreamReader(stream, System.Text.Encoding.UTF8);
                string responseText = sr.ReadToEnd();
                CorporateItemDtoes deps;

                using (StringReader reader = new StringReader(responseText))
                {
                    deps = (CorporateItemDtoes)ser.Deserialize(reader);
                }

                return deps;
            }
            catch (WebException ex)
            {
                var errorCode = (ex.Response as HttpWebResponse)?.StatusCode;
                var streamReader = ex.Response?.GetResponseStream();
                var description = (ex.Response as HttpWebResponse)?.StatusDescription;
                if (streamReader != null)
                {
                    string responseBody = new StreamReader(streamReader).ReadToEnd();
                    PluginContext.Log.Error($"iikoApiClient::GetDepartments {errorCode}, \n responseBody: {responseBody} \n reason: {description}", ex);
                }
                else
                {
                    PluginContext.Log.Error($"iikoApiClient::GetDepartments {errorCode}, \n there is no response stream", ex);
                }
                return null;
            }
            finally
            {
                Logout(true);
            }
        }

        /// <summary>
        /// Replays each cached attendance and removes the entries that succeed. Entries that still
        /// fail after all attempts stay in the cache for the next call.
        /// </summary>
        public void CheckCache()
        {
            PluginContext.Log.Info("Start of calling AttendanceToSendCache");

            foreach (var attendance in _attendanceToSendCache.Cache.List)
            {
                bool result = false;
                // Up to 10 attempts per entry, stopping at the first success. The
                // non-short-circuit '&' still evaluates both conditions each time, and the count
                // ends the loop at 10.
                for (int i = 0; i < 10 & result == false; i++)
                {

                    if (attendance.Item2)
                    {
                        // Passing false keeps CloseAttendance from calling CheckCache again while
                        // this loop runs.
                        result = CloseAttendance(attendance.Item1, false);
                    }
                    else
                    {
                        result = CreateAttendanceFinal(attendance.Item1, false);
                    }
                }

                if (result) _attendanceToSendCache.Cache.Remove(attendance);
            }

            PluginContext.Log.Info("End of calling AttendanceToSendCache");
        }

        /// <summary>
        /// Sends a new shift to the create endpoint and returns the server's copy through result.
        /// On a 409 Conflict with TimeControlCheck enabled, it hands off to ConflictRequest, which
        /// removes the employee's overlapping open shifts and tries again.
        /// </summary>
        public bool OpenAttendance(IikoAttendance attendance, out IikoAttendance result)
        {

            try
            {
                PluginContext.Log.Info($"Sending Attendance:EmployeeId {attendance.EmployeeId}, Department {attendance.DepartmentId}, From {attendance.DateFrom}");

                if (_token == null) Auth(true);

                var request = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/employees/attendance/create/?key=" + _token));
                request.Method = "POST";
                request.ContentType = "application/xml";
                request.Timeout = 10000;

                XmlSerializer ser = new XmlSerializer(typeof(IikoAttendance));

                string reqBodyText;
                using (var writer = new Utf8StringWriter())
                {
                    ser.Serialize(writer, attendance);
                    reqBodyText = writer.ToString();
                }

                // The body must be fully written and its stream closed before GetResponse is
                // called. Until then HttpWebRequest does not send the request.
                var strdata = System.Text.Encoding.UTF8.GetBytes(reqBodyText);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(strdata, 0, strdata.Length);
                }

                PluginContext.Log.Info("==============REQUEST INFO:=============");
                PluginContext.Log.Info("URL: " + _chain + "resto/api/employees/attendance/create/");
                PluginContext.Log.Info("Method: " + request.Method);
                PluginContext.Log.Info($"Timeout: {request.Timeout}");
                PluginContext.Log.Info("ContentType: " + request.ContentType);
                PluginContext.Log.Info("Request body: " + reqBodyText);
                PluginContext.Log.Info("========================================");

                using var response = (HttpWebResponse)request.GetResponse();
                var dataStream = response.GetResponseStream();

                // Deserialized with the same serializer as the request, so the returned object
                // carries fields the server filled in, such as Id.
                result = (IikoAttendance)ser.Deserialize(dataStream);

                PluginContext.Log.Info("Got result: " + result.Id);
                return true;
            }
            catch (WebException ex)
            {
                // On failure, result falls back to the input so the out parameter is set.
                // ConflictRequest may replace it below.
                result = attendance;
                var errorCode = (ex.Response as HttpWebResponse)?.StatusCode;
                var streamReader = ex.Response?.GetResponseStream();
                var description = (ex.Response as HttpWebResponse)?.StatusDescription;
                string responseBody = null;
                if (streamReader != null)
                {
                    responseBody = new StreamReader(streamReader).ReadToEnd();
                    PluginContext.Log.Error($"iikoApiClient::OpenAttendance {errorCode}, \n responseBody: {responseBody} \n reason: {description}", ex);
                }
                else
                {
                    PluginContext.Log.Error($"iikoApiClient::OpenAttendance {errorCode}, \n there is no response stream", ex);
                }
                // errorCode is null when no HTTP response arrived, so only a real 409 leads to
                // conflict handling.
                if (errorCode == HttpStatusCode.Conflict && SettingsLoader.TimeControlCheck)
                {
                    // Runs inside the catch, before the finally's Logout, so _token still holds
                    // this call's key when ConflictRequest uses it without calling Auth.
                    return ConflictRequest(attendance.EmployeeId, responseBody, attendance, out result);
                }
                return false;
            }
            finally
            {
                // Once ConflictRequest has run, its nested calls may already have cleared _token.
                // In that case this Logout returns without sending anything.
                Logout(true);
            }
        }

        /// <summary>
        /// Handles a 409 from OpenAttendance. It fetches the employee's shifts for today, deletes
        /// those whose DateTo is after the current time, and calls OpenAttendance again only if a
        /// delete succeeded. Any exception, including a failed fetch, gives false with a null
        /// resultOpening.
        /// </summary>
        private bool ConflictRequest(string employeeId, string responseBody, IikoAttendance attendance, out IikoAttendance resultOpening)
        {
            try
            {
                string response = null;
                // Taken once, so every shift in the loop is compared with the same moment.
                var now = DateTime.Now;
                bool anyDeleted = false;
                // Cookies are off and the key travels only in the query string.
                var handler = new HttpClientHandler() { UseCookies = false };
                var httpClient = new HttpClient(handler);

                HttpRequestMessage message = new HttpRequestMessage();
                message.Method = HttpMethod.Get;
                // from and to are both today's local date in yyyy-MM-dd form, so the query covers
                // a single day. A shift that started yesterday and is still open is not returned.
                message.RequestUri = new Uri(_chain + "resto/api/employees/attendance/byEmployee/" + employeeId + "/?from=" + DateTime.Now.ToString("yyyy-MM-dd") + "&to=" + DateTime.Now.ToString("yyyy-MM-dd") + "&key=" + _token);

                PluginContext.Log.Info($"{message.RequestUri.GetLeftPart(UriPartial.Path)}");
                using (var bodyResponseMessage = httpClient.SendAsync(message).Result)
                {
                    // A non-success status throws here, and the catch below turns it into false.
                    bodyResponseMessage.EnsureSuccessStatusCode();
                    response = bodyResponseMessage.Content.ReadAsStringAsync().Result;
                    PluginContext.Log.Info(response);
                }

                XmlSerializer ser = new XmlSerializer(typeof(Attendances));
                Attendances attendances = new Attendances();
                using (StringReader reader = new StringReader(response))
                {
                    attendances = (Attendances)ser.Deserialize(reader);
                }

                // An empty list ends with false and a null resultOpening, not the original
                // attendance.
                if (attendances.Attendance.Count != 0)
                {
                    foreach (var iikoattendance in attendances.Attendance)
                    {
                        // Only shifts that end after the captured time are deleted; shifts that
                        // have already ended stay.
                        if (iikoattendance.DateTo > now)
                        {
                            // A new IikoAttendance is built because DeleteAttendance needs the Id
                            // as a string to put into its URL.
                            IikoAttendance att = new IikoAttendance
                            {
                                Id = iikoattendance.Id.ToString(),
                                EmployeeId = iikoattendance.EmployeeId,
                                DepartmentId = iikoattendance.DepartmentId,
                                DateFrom = iikoattendance.DateFrom,
                                DateTo = iikoattendance.DateTo,
                            };

                            // The retry below runs if at least one delete succeeded.
                            bool result = DeleteAttendance(att);
                            anyDeleted |= result;

                        }
                    }

                    // Nothing was deleted, so retrying would meet the same conflict.
                    if (!anyDeleted)
                    {
                        resultOpening = null;
                        return false;
                    }

                    // This retry goes back through OpenAttendance. Another 409 can lead here
                    // again only while each pass deletes a shift.
                    bool opened = OpenAttendance(attendance, out IikoAttendance attOpening);
                    resultOpening = attOpening;
                    return opened;
                }
                resultOpening = null;
                return false;
            }
            catch (Exception ex)
            {
                // Only the message is logged. The stack trace and the status of the failed call
                // are not.
                PluginContext.Log.Error(ex.Message);
                resultOpening = null;
                return false;
            }
        }

        /// <summary>
        /// Deletes one attendance by Id and returns true on a success status and false on a
        /// WebException. Its finally block logs out, so a caller that calls it in a loop
        /// authenticates again on each pass.
        /// </summary>
        public bool DeleteAttendance(IikoAttendance attendance)
        {
            try
            {
                PluginContext.Log.Info("Deleting Attendance: Id " + attendance.Id);

                if (_token == null) Auth(true);

                var request = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/employees/attendance/byId/" + attendance.Id + "?key=" + _token));
                request.Method = "DELETE";
                request.ContentType = "application/xml";
                request.Timeout = 10000;

                XmlSerializer ser = new XmlSerializer(typeof(IikoAttendance));

                PluginContext.Log.Info("==============REQUEST INFO:=============");
                PluginContext.Log.Info("URL: " + _chain + "resto/api/employees/attendance/byId/" + attendance.Id);
                PluginContext.Log.Info("Method: " + request.Method);
                PluginContext.Log.Info($"Timeout: {request.Timeout}");
                PluginContext.Log.Info("ContentType: " + request.ContentType);
                PluginContext.Log.Info("========================================");

                // GetResponse throws WebException for error status codes, so reaching this line
                // means the delete succeeded. The response body is not read.
                using var response = (HttpWebResponse)request.GetResponse();
                var dataStream = response.GetResponseStream();

                return true;
            }
            catch (WebException ex)
            {
                var errorCode = (ex.Response as HttpWebResponse)?.StatusCode;
                var streamReader = ex.Response?.GetResponseStream();
                var description = (ex.Response as HttpWebResponse)?.StatusDescription;
                if (streamReader != null)
                {
                    string responseBody = new StreamReader(streamReader).ReadToEnd();
                    PluginContext.Log.Error($"iikoApiClient::DeleteAttendance {errorCode}, \n responseBody: {responseBody} \n reason: {description}", ex);
                }
                else
                {
                    PluginContext.Log.Error($"iikoApiClient::DeleteAttendance {errorCode}, \n there is no response stream", ex);
                }
                return false;
            }
            finally
            {
                Logout(true);
            }
        }

        /// <summary>
        /// Posts a complete shift, usually with DateTo set, to the same create endpoint as
        /// OpenAttendance. Unlike OpenAttendance, it has no 409 handling and discards the response,
        /// returning only whether the call succeeded. CheckCache uses it for cached entries whose
        /// Item2 is false.
        /// </summary>
        public bool CreateAttendanceFinal(IikoAttendance attendance, bool checkCache)
        {

            try
            {
                PluginContext.Log.Info($"Sending Attendance:EmployeeId {attendance.EmployeeId}, Department {attendance.DepartmentId}, From {attendance.DateFrom}, To {attendance.DateTo}");

                if (_token == null) Auth(true);

                var request = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/employees/attendance/create/?key=" + _token));
                request.Method = "POST";
                request.ContentType = "application/xml";
                request.Timeout = 10000;

                XmlSerializer ser = new XmlSerializer(typeof(IikoAttendance));

                string reqBodyText;
                using (var writer = new Utf8StringWriter())
                {
                    ser.Serialize(writer, attendance);
                    reqBodyText = writer.ToString();
                }

                var strdata = System.Text.Encoding.UTF8.GetBytes(reqBodyText);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(strdata, 0, strdata.Length);
                }

                PluginContext.Log.Info("==============REQUEST INFO:=============");
                PluginContext.Log.Info("URL: " + _chain + "resto/api/employees/attendance/create/");
                PluginContext.Log.Info("Method: " + request.Method);
                PluginContext.Log.Info($"Timeout: {request.Timeout}");
                PluginContext.Log.Info("ContentType: " + request.ContentType);
                PluginContext.Log.Info("RequestBody: " + reqBodyText);
                PluginContext.Log.Info("========================================");

                using var response = (HttpWebResponse)request.GetResponse();
                // The body is read to the end and then dropped; only the success status matters.
                var result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                return true;
            }
            catch (WebException ex)
            {
                var errorCode = (ex.Response as HttpWebResponse)?.StatusCode;
                var streamReader = ex.Response?.GetResponseStream();
                var description = (ex.Response as HttpWebResponse)?.StatusDescription;
                if (streamReader != null)
                {
                    string responseBody = new StreamReader(streamReader).ReadToEnd();
                    PluginContext.Log.Error($"iikoApiClient::CreateAttendanceFinal {errorCode}, \n responseBody: {responseBody} \n reason: {description}", ex);
                }
                else
                {
                    PluginContext.Log.Error($"iikoApiClient::CreateAttendanceFinal {errorCode}, \n there is no response stream", ex);
                }
                return false;
            }
            finally
            {
                Logout(true);
            }
        }

        /// <summary>
        /// Sends the attendance to the update endpoint to record its end. CheckCache uses it for
        /// cached entries whose Item2 is true.
        /// </summary>
        public bool CloseAttendance(IikoAttendance attendance, bool checkCache)
        {
            try
            {
                PluginContext.Log.Info($"Sending Attendance:EmployeeId {attendance.EmployeeId}, Department {attendance.DepartmentId}, From {attendance.DateFrom}, To {attendance.DateTo}");

                if (_token == null) Auth(true);

                var request = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/employees/attendance/update/?key=" + _token));
                request.Method = "POST";
                request.ContentType = "application/xml";
                request.Timeout = 10000;

                XmlSerializer ser = new XmlSerializer(typeof(IikoAttendance));

                string reqBodyText;
                using (var writer = new Utf8StringWriter())
                {
                    ser.Serialize(writer, attendance);
                    reqBodyText = writer.ToString();
                }

                var strdata = System.Text.Encoding.UTF8.GetBytes(reqBodyText);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(strdata, 0, strdata.Length);
                }

                PluginContext.Log.Info("==============REQUEST INFO:=============");
                PluginContext.Log.Info("URL: " + _chain + "resto/api/employees/attendance/update/");
                PluginContext.Log.Info("Method: " + request.Method);
                PluginContext.Log.Info($"Timeout: {request.Timeout}");
                PluginContext.Log.Info("ContentType: " + request.ContentType);
                PluginContext.Log.Info("RequestBody: " + reqBodyText);
                PluginContext.Log.Info("========================================");

                using var response = (HttpWebResponse)request.GetResponse();
                var result = new StreamReader(response.GetResponseStream()).ReadToEnd();

                // Replays the cache only after a successful update and only when asked. It runs
                // inside the try, so the cache replay happens before this call's finally logs out.
                if (checkCache) CheckCache();
                return true;
            }
            catch (WebException ex)
            {
                var errorCode = (ex.Response as HttpWebResponse)?.StatusCode;
                var streamReader = ex.Response?.GetResponseStream();
                var description = (ex.Response as HttpWebResponse)?.StatusDescription;
                if (streamReader != null)
                {
                    string responseBody = new StreamReader(streamReader).ReadToEnd();
                    PluginContext.Log.Error($"iikoApiClient::CloseAttendance {errorCode}, \n responseBody: {responseBody} \n reason: {description}", ex);
                }
                else
                {
                    PluginContext.Log.Error($"iikoApiClient::CloseAttendance {errorCode}, \n there is no response stream", ex);
                }
                return false;
            }
            finally
            {
                Logout(true);
            }
        }

        /// <summary>
        /// Writes a random card number to an employee through _server, sending the key both in the
        /// query string and as a Cookie header. Returns false on any exception or any non-success
        /// status.
        /// </summary>
        public bool NewCard(string employeeId)
        {
            try
            {
                // Auth(false) logs in to _server. If a key is already held, no login is made and
                // that key is used.
                if (_token == null) Auth(false);
                byte[] randomBytes = new byte[4]; // 4 bytes for Int32
                using (var rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(randomBytes);
                }
                // Four random bytes read as an Int32, made non-negative with Math.Abs. Bytes that
                // decode to -5 give "5". If they decode to int.MinValue, Math.Abs throws
                // OverflowException, and the catch turns that into false.
                int value = Math.Abs(BitConverter.ToInt32(randomBytes, 0));
                string csn = value.ToString();

                PluginContext.Log.Info("Send card");

                var handler = new HttpClientHandler();
                // With UseCookies off, the handler does not manage cookies itself, so the Cookie
                // header written below is sent as given.
                handler.UseCookies = false;
                using (var httpClient = new HttpClient(handler))
                {
                    using (var message = new HttpRequestMessage(new HttpMethod("POST"), _server + "resto/api/employees/byId/" + employeeId + "/?key=" + _token))
                    {
                        PluginContext.Log.Info(message.RequestUri.GetLeftPart(UriPartial.Path) ?? "");

                        message.Headers.TryAddWithoutValidation("Cookie", "key=" + _token);
                        // The value is not escaped because it is only digits, at most 2147483647.
                        message.Content = new StringContent("cardNumber=" + csn);
                        message.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/x-www-form-urlencoded");

                        PluginContext.Log.Info($"{message.Content}");

                        // SendAsync does not throw on an error status, so failures show up only
                        // through IsSuccessStatusCode.
                        var response = httpClient.SendAsync(message).Result;

                        PluginContext.Log.Info($"{response.RequestMessage.Method} {response.RequestMessage.RequestUri.GetLeftPart(UriPartial.Path)}: {response.StatusCode}");

                        // Logs out before returning. The finally's Logout then finds _token null
                        // and returns without a request.
                        Logout(false);
                        return response.IsSuccessStatusCode;
                    }
                }
            }
            catch (Exception)
            {
                // Every exception ends as false, including network errors wrapped in
                // AggregateException by .Result. Nothing is logged here.
                return false;
            }
            finally
            {
                Logout(false);
            }
        }

        /// <summary>
        /// Ends any session still open on _chain. The static fields stay set, so the singleton can
        /// keep working after this call.
        /// </summary>
        public void Dispose()
        {
            if (_token != null)
            {
                Logout(true);
            }

            PluginContext.Log.Info("[IikoApiClient] Disposed");
        }
    }

}
