/*
 * Talks to the iiko server over HTTP for employee photos and attendance records. The token calls
 * share one static token: Auth signs in with the login and a SHA-1 of the password, GetImage and
 * SendAttendance sign in when the token is null, and Logout signs out and clears it. A 401 leads
 * to one fresh sign-in and a single retry per thread. GetImages lists photo ids through a separate
 * Basic-auth page, downloads each photo through GetImage and logs out afterwards; SendAttendance
 * posts one XML record and also logs out.
 */
using Resto.Front.Api.V4;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using LormeDor.iiko.Front.Biometric.Cache;
using System.Xml.Serialization;

namespace LormeDor.iiko.Front.Biometric.IIkoApiClient
{
    internal class IIkoClient
    {
        /// <summary>
        /// Null means not signed in; Logout and the 401 handling reset it so the next call signs in
        /// again.
        /// </summary>
        private static string _token = null;

        /// <summary>
        /// Set while a call is being retried after a 401, so that each call retries at most once.
        /// </summary>
        [ThreadStatic]
        private static bool _retryingImage;
        /// <summary>
        /// Per-thread guard for SendAttendance like the one above; ThreadStatic keeps a retry on
        /// one thread from blocking a retry on another.
        /// </summary>
        [ThreadStatic]
        private static bool _retryingAttendance;

        private static void Auth()
        {
            try
            {
                var parameters = new Dictionary<string, object>
                {
                    { "login", Properties.Settings.Default.IikoServerLogin },
                };

                // The password is hashed as ASCII bytes and written as lowercase hex without
                // separators, so BitConverter's "A1-B2-..." becomes "a1b2...".
                var plainBytes = Encoding.ASCII.GetBytes(Properties.Settings.Default.IikoServerPass.ToArray());
                var hash = new SHA1CryptoServiceProvider();
                var sha1Pass = BitConverter.ToString(hash.ComputeHash(plainBytes)).Replace("-", "").ToLower();

                parameters.Add("pass", sha1Pass);

                // Pairs are joined as key=value with &, e.g. {login=L, pass=h} gives
                // "?login=L&pass=h".
                var parameterString = parameters.Count > 0
                    ? "?" + string.Join("&", parameters.Select(prm => prm.Key + "=" + prm.Value))
                    : "";

                var url = new Uri(Properties.Settings.Default.IikoServerAddress + "resto/api/auth" + parameterString);
                var httpWebRequest =(HttpWebRequest) HttpWebRequest.Create(url);
                httpWebRequest.Method = "POST";
                httpWebRequest.Timeout = 10000;
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";

                // The body of a successful response is the token itself and is stored unchanged.
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                var tokenResponse = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();

                _token = tokenResponse;
            }
            catch (WebException e)
            {
                var response = (e.Response as HttpWebResponse)?.StatusCode;
                // A 403 is logged as a missing or busy license slot and rethrown to the caller;
                // any other web error is only logged, leaving _token unchanged.
                if (response == HttpStatusCode.Forbidden)
                {
                    PluginContext.Log.Error(
                        "Отсутствует лицензия или свободный слот лицензии, проверьте лицензию или попробуйте произвести синхронизацию позднее");
                    throw e;
                }
                else
                {
                    PluginContext.Log.Error(e.Message);
                    PluginContext.Log.Error(e.StackTrace);
                }
            }
        }

        public static void Logout()
        {
            try
            {
                // Nothing to sign out of without a token.
                if (_token == null) return;

                var parameters = new Dictionary<string, object>
                {
                    { "key", _token },
                };
                
                var parameterString = parameters.Count > 0
                    ? "?" + string.Join("&", parameters.Select(prm => prm.Key + "=" + prm.Value))
                    : "";

                var url = new Uri(Properties.Settings.Default.IikoServerAddress + "resto/api/logout" + parameterString);
                var httpWebRequest =(HttpWebRequest) HttpWebRequest.Create(url);
                httpWebRequest.Method = "POST";
                httpWebRequest.Timeout = 10000;
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";

                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                // Cleared only after the server accepted the logout; on a web error the token is
                // kept.
                _token = null;

            }
            catch (WebException e)
            {
                var response = (e.Response as HttpWebResponse)?.StatusCode;
                PluginContext.Log.Error(e.Message);
                PluginContext.Log.Error(e.StackTrace);
            }
        }

        private static string GetImage(Guid photoId)
        {
            try
            {
                // A null token means there was no sign-in yet, or the last GetImages or
                // SendAttendance call logged out.
                if (_token == null) Auth();

                var parameters = new Dictionary<string, object>
                {
                    { "key", _token },
                    { "imageId", photoId }
                };

                var parameterString = parameters.Count > 0? "?" + string.Join("&", parameters.Select(prm => prm.Key + "=" + prm.Value)) : "";

                var url = new Uri(Properties.Settings.Default.IikoServerAddress + "resto/api/v2/images/load" + parameterString);
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "GET";
                httpWebRequest.Timeout = 10000;
                httpWebRequest.ContentType = "application/json";

                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                var responseText = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();

                // The body is JSON whose response.data holds the image string that GetImages
                // stores as Base64.
                var photoResponse = JsonConvert.DeserializeObject<ApiImageResponse>(responseText);
                var photoData = photoResponse.response;
                var imageString = photoData.data;
                return imageString;

            }
            catch (WebException e)
            {
                var response = (e.Response as HttpWebResponse)?.StatusCode;
                // An expired token gives 401: sign in again and retry once.
                if (response == HttpStatusCode.Unauthorized && !_retryingImage)
                {
                    Auth();
                    // The flag is set after Auth and before the retry, so a second 401 inside the
                    // retry falls through to logging and null; finally clears it even if the retry
                    // throws.
                    _retryingImage = true;
                    try
                    {
                        return GetImage(photoId);
                    }
                    finally
                    {
                        _retryingImage = false;
                    }
                }
                PluginContext.Log.Error(e.Message);
                PluginContext.Log.Error(e.StackTrace);
            }

            // Null tells GetImages to stop; exceptions other than WebException, such as JSON
            // errors, propagate.
            return null;
        }

        public static List<ApiImage> GetImages()
        {
            var result = new List<ApiImage>();
            try
            {
                // This page uses Basic authentication with the plain login and password instead of
                // the token.
                var url = new Uri(Properties.Settings.Default.IikoServerAddress + "resto/service/edit/empPhotos.jsp");
                var httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);

                var login = Properties.Settings.Default.IikoServerLogin;
                var pass = Properties.Settings.Default.IikoServerPass;
                var userdata = login + ":" + pass;
                userdata = Convert.ToBase64String(Encoding.Default.GetBytes(userdata));
                // The explicit header sends the credentials with the first request instead of
                // waiting for a challenge; Encoding.Default is the system's ANSI code page.
                httpWebRequest.Headers.Add("Authorization", "Basic " + userdata);

                httpWebRequest.Credentials = new NetworkCredential(login, pass);
                httpWebRequest.Method = "GET";
                httpWebRequest.AllowAutoRedirect = true;
                httpWebRequest.Proxy = null;

                var data = new NetworkCredential(login, pass);

                httpWebRequest.Method = "GET";
                httpWebRequest.Timeout = 10000;
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";

                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                var response = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                PluginContext.Log.Info(response);
                // The JSON maps each user id to that user's photo id.
                var photoDictionary = JsonConvert.DeserializeObject<Dictionary<Guid, Guid>>(response);
                // Names come from the front's user list; a user id missing there gives a null
                // UserName.
                var userList = PluginContext.Operations.GetUsers();
                foreach (var pair in photoDictionary)
                {
                    var imageBase64String = GetImage(pair.Value);
                    if (imageBase64String == null)
                    {
                        // The first failed download stops the loop, but the images collected so
                        // far are still returned: with three photos and a failure on the second,
                        // the list holds one.
                        break;
                    }

                    var user = userList.FirstOrDefault(u => u.Id == pair.Key);
                    result.Add(new ApiImage
                    {
                        UserId = pair.Key,
                        UserName = user?.Name,
                        Base64 = imageBase64String
                    });
                }
                // Logging out clears the token GetImage obtained, so the next token call signs in
                // again.
                Logout();

                return result;
            }
            catch (WebException e)
            {
                var response = (e.Response as HttpWebResponse)?.StatusCode;
                PluginContext.Log.Error(e.Message);
                PluginContext.Log.Error(e.StackTrace);
                Logout();
                // Null, unlike a partial list, makes UpdateList keep the cached images.
                return null;
            }
        }

        /// <summary>
        /// StringWriter reports UTF-16, so XmlSerializer would declare encoding="utf-16"; this
        /// makes the declaration say UTF-8, matching the UTF8 bytes posted.
        /// </summary>
        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }

        public static bool SendAttendance(attendance attendance)
        {
            try
            {
                PluginContext.Log.Info("Sending Attendance:EmployeeId " + attendance.employeeId + ", Department " +
                                       attendance.departmentId + ", From " + attendance.dateFrom + ", To " +
                                       attendance.dateTo);
                if (_token == null) Auth();
                var parameters = new Dictionary<string, object>
                {
                    {"login", Properties.Settings.Default.IikoServerLogin},
                };

                var plainBytes = Encoding.ASCII.GetBytes(Properties.Settings.Default.IikoServerPass.ToArray());
                var hash = new SHA1CryptoServiceProvider();
                var sha1Pass = BitConverter.ToString(hash.ComputeHash(plainBytes)).Replace("-", "").ToLower();

                parameters.Add("pass", sha1Pass);
                
                // The token goes in the key query parameter; the body is the attendance object
                // serialized as XML.
                var url =
                    new Uri(Properties.Settings.Default.IikoServerAddress + "resto/api/employees/attendance/create/?key=" +
                            _token);
                var httpWebRequest = (HttpWebRequest) HttpWebRequest.Create(url);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/xml";
                httpWebRequest.Timeout = 10000;

                var xmlSerializer = new XmlSerializer(typeof(attendance));
                string xmlSerializedAttendance;
                using (var writer = new Utf8StringWriter())
                {
                    xmlSerializer.Serialize(writer, attendance);
                    xmlSerializedAttendance = writer.ToString();
                }
                
                PluginContext.Log.Info(xmlSerializedAttendance);
                var byteArray = Encoding.UTF8.GetBytes(xmlSerializedAttendance);

                using (var dataStream = httpWebRequest.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }

                // GetResponse throws a WebException for error statuses, so reaching the next lines
                // means the server accepted the record.
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                var response = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                // Logging out after each send means the next call signs in afresh.
                Logout();
                return true;
            }
            catch (WebException e)
            {
                var response = (e.Response as HttpWebResponse)?.StatusCode;
                // On 401 sign in again and retry once; the sign-in happens inside the retried call.
                if (response == HttpStatusCode.Unauthorized && !_retryingAttendance)
                {
                    // If the retry also gets 401, the flag sends it to the else branch, which
                    // logs, logs out and returns false, and that false is returned here.
                    _token = null;
                    _retryingAttendance = true;
                    try
                    {
                        return SendAttendance(attendance);
                    }
                    finally
                    {
                        _retryingAttendance = false;
                    }
                }
                else
                {
                    // Failures are logged at Info level, and a logout is attempted before
                    // returning false.
                    PluginContext.Log.Info(e.Message);

                    Logout();
                    return false;
                }
            }
        }
    }
}
