/*
 * Sends employee attendance records to an iiko server through its resto/api endpoints, signing in
 * for a call and signing out afterwards. The constructor copies credentials and the base URL from
 * SettingsLoader into static fields, so every instance shares them and the single session token in
 * _token. OpenAttendance, CreateAttendanceFinal and CloseAttendance serialize an IikoAttendance to
 * XML and POST it. On a 409 Conflict with time control enabled, OpenAttendance hands off to
 * ConflictRequest. That method deletes today's still-running attendances and opens again.
 * CheckCache replays queued records from AttendanceToSendCache through the create and close calls.
 * CheckCanUserAuth probes arbitrary credentials without touching the shared token.
 */
using LormeDor.iiko.Back.Plugins.Biometric.Cache;
using LormeDor.iiko.Back.Plugins.Biometric.Utility;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using LormeDor.Biometric.External.ExternalModels;

namespace LormeDor.iiko.Back.Plugins.Biometric.iikoApi
{
	public class IikoApiClient
	{
		/// <summary>
		/// These are static, so each new client overwrites the credentials for all instances.
		/// _token holds the raw body of the last successful auth, and Logout sets it back to null.
		/// </summary>
		public static string _userName, _password, _chain, _token;

		private static AttendanceToSendCache _attendanceToSendCache;

		public IikoApiClient()
		{
			_userName = SettingsLoader.UserName;
			_password = SettingsLoader.Password;
			_chain = SettingsLoader.Chain;
			_attendanceToSendCache = AttendanceToSendCache.Instance;
		}

		/// <summary>
		/// Signs in and stores the response body as the session token. On a WebException it logs
		/// the status and body, and rethrows only when isThrowingExceptions is set. When swallowed,
		/// _token keeps whatever value it had before.
		/// </summary>
		public void Auth(bool isThrowingExceptions = false)
		{
			try
			{
				var _params = new Dictionary<string, object>
				{
					{ "login", _userName },
					{ "pass", _password },
				};

				// The pairs are joined as key=value with &. For example, login "u" and pass "p"
				// give "?login=u&pass=p".
				var query = _params.Count > 0 ? "?" + string.Join("&", _params.Select(prm => prm.Key + "=" + prm.Value?.ToString())) : "";

				NLogger.Log.Info($"URL: {_chain}resto/api/auth");

				HttpWebRequest _httpRequest = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/auth" + query));
				_httpRequest.Method = "POST";
				_httpRequest.Timeout = 10000;
				_httpRequest.ContentType = "application/x-www-form-urlencoded";

				NLogger.Log.Info("==============REQUEST INFO:=============");
				NLogger.Log.Info($"URL: {_chain}resto/api/auth");
				NLogger.Log.Info($"Method: {_httpRequest.Method}");
				NLogger.Log.Info($"Timeout: {_httpRequest.Timeout}");
				NLogger.Log.Info($"ContentType: {_httpRequest.ContentType}");
				NLogger.Log.Info("========================================");

				HttpWebResponse httpResponse = (HttpWebResponse)_httpRequest.GetResponse();
				// The whole response body is taken as the token, with no parsing.
				var token = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
				_token = token;
			}
            catch (WebException ex)
			{
				// ex.Response is null for timeouts and connection failures, so status and reason
				// are null and only the no-stream branch is logged.
				var status = (ex.Response as HttpWebResponse)?.StatusCode;

				var stream = ex.Response?.GetResponseStream();

				var reason = (ex.Response as HttpWebResponse)?.StatusDescription;

				if (stream != null)
				{
					var responseBody = new StreamReader(stream).ReadToEnd();

					NLogger.Log.Error($"iikoApiClient::Auth {status}, \n responseBody: {responseBody} \n reason: {reason}", ex);
				}
				else
				{
					NLogger.Log.Error($"iikoApiClient::Auth {status}, \n there is no response stream", ex);
				}

				if (isThrowingExceptions)
					throw ex;
			}
		}

		/// <summary>
		/// Does nothing when no session is open. _token is cleared only after the server accepts
		/// the logout; on a WebException the token stays set, so a later Logout tries again.
		/// </summary>
		public void Logout(bool isThrowingExceptions = false)
		{
			try
			{
				if (_token == null) return;

				var queryParameters = new Dictionary<string, object>
				{
					{ "key", _token },
				};

				var query = queryParameters.Count > 0 ? "?" + string.Join("&", queryParameters.Select(prm => prm.Key + "=" + prm.Value?.ToString())) : "";

				HttpWebRequest _httpRequest = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/logout" + query));
				_httpRequest.Method = "POST";
				_httpRequest.Timeout = 10000;
				_httpRequest.ContentType = "application/x-www-form-urlencoded";

				NLogger.Log.Info("==============REQUEST INFO:=============");
				NLogger.Log.Info($"URL: {_chain}resto/api/logout");
				NLogger.Log.Info($"Method: {_httpRequest.Method}");
				NLogger.Log.Info($"Timeout: {_httpRequest.Timeout}");
				NLogger.Log.Info($"ContentType: {_httpRequest.ContentType}");
				NLogger.Log.Info("========================================");

				HttpWebResponse httpResponse = (HttpWebResponse)_httpRequest.GetResponse();
				var responseText = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
				NLogger.Log.Info(responseText ?? "");
				_token = null;
			}
			catch (WebException ex)
			{
				var status = (ex.Response as HttpWebResponse)?.StatusCode;

				NLogger.Log.Error(ex.Message);
				NLogger.Log.Error(ex.StackTrace);

				if (isThrowingExceptions)
					throw ex;
			}
		}

		/// <summary>
		/// Creates an attendance and returns true, with the server's copy (carrying its Id) in
		/// result. On failure, result is the input attendance unless the conflict path replaces it.
		/// </summary>
		public bool OpenAttendance(IikoAttendance attendance, out IikoAttendance result, bool auth)
		{
			try
			{
				NLogger.Log.Info($"Sending Attendance:EmployeeId {attendance.EmployeeId}, Department {attendance.DepartmentId}, From {attendance.DateFrom}");

				// Pass false when a session is already open, so the current token is reused.
				if (auth)
				{
					Auth();
				}

				// The token travels in the query string. It is not sent as a header or a cookie.
				HttpWebRequest _httpRequest = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/employees/attendance/create/?key="+_token));
				_httpRequest.Method = "POST";
				_httpRequest.ContentType = "application/xml";
				_httpRequest.Timeout = 10000;

				// One serializer is used both to write the request body and to read the response
				// back as an IikoAttendance.
				XmlSerializer serial = new XmlSerializer(typeof(IikoAttendance));

				string requestBody;
				// Utf8StringWriter makes the XML declaration say utf-8, matching the Encoding.UTF8
				// bytes written below. A plain StringWriter would declare utf-16.
				using (var stringWriter = new Utf8StringWriter())
				{
					serial.Serialize(stringWriter, attendance);
					requestBody = stringWriter.ToString();
				}

				var data = Encoding.UTF8.GetBytes(requestBody);
				using (var reqStream = _httpRequest.GetRequestStream())
				{
					reqStream.Write(data, 0, data.Length);
				}

				NLogger.Log.Info("==============REQUEST INFO:=============");
				NLogger.Log.Info($"URL: {_chain}resto/api/employees/attendance/create/");
				NLogger.Log.Info($"Method: {_httpRequest.Method}");
				NLogger.Log.Info($"Timeout: {_httpRequest.Timeout}");
				NLogger.Log.Info($"ContentType: {_httpRequest.ContentType}");
				NLogger.Log.Info($"Request body: {requestBody}");
				NLogger.Log.Info("========================================");

				HttpWebResponse httpResponse = (HttpWebResponse)_httpRequest.GetResponse();

				var stream = httpResponse.GetResponseStream();

				result = (IikoAttendance)serial.Deserialize(stream);
				NLogger.Log.Info("Got result: " + result.Id);

				// Ends the session, so _token is null when this method returns true.
				Logout(false);
				return true;
			}
			catch (WebException ex)
			{
				// The input is the default outcome for every failure branch below.
				result = attendance;
				var status = (ex.Response as HttpWebResponse)?.StatusCode;

				var stream = ex.Response?.GetResponseStream();

				var reason = (ex.Response as HttpWebResponse)?.StatusDescription;
				string responseBody = null;

				if (stream != null)
				{
					responseBody = new StreamReader(stream).ReadToEnd();

					NLogger.Log.Error($"iikoApiClient::OpenAttendance {status}, \n responseBody: {responseBody} \n reason: {reason}", ex);
				}
				else
				{
					NLogger.Log.Error($"iikoApiClient::OpenAttendance {status}, \n there is no response stream", ex);
				}

				// Logout is skipped on this branch, so ConflictRequest can still use the current
				// token to list and delete attendances.
				if (status == HttpStatusCode.Conflict && SettingsLoader.TimeControlCheck)
				{
					var res = ConflictRequest(attendance.EmployeeId, responseBody,attendance, out IikoAttendance res2);
					result = res2;
					return res;
				}
				else
				{
					Logout(false);
					return false;
				}
			}
		}

		/// <summary>
		/// Lists the employee's attendances for today and deletes each whose DateTo is later than
		/// now. If at least one delete succeeded, it calls OpenAttendance again with a fresh
		/// sign-in. It returns false with a null result when the list is empty, when nothing was
		/// deleted, or on any exception.
		/// </summary>
		private bool ConflictRequest(string employeeId, string responseBody, IikoAttendance attendance, out IikoAttendance resultOpening)
		{
			try
			{

				string result = null;
				// Captured once so every DateTo is compared against the same moment. For example,
				// at 14:00 a 09:00–18:00 record is deleted and an 08:00–12:00 one is kept.
				DateTime currentDayTime = DateTime.Now;
				bool anyDeleted = false;

				// Cookies are disabled, so the request authenticates only through the key in the
				// URL.
				using (var handler = new System.Net.Http.HttpClientHandler { UseCookies = false })
				using (var client = new System.Net.Http.HttpClient(handler))
				using (var request = new System.Net.Http.HttpRequestMessage())
				{
				
					request.Method = System.Net.Http.HttpMethod.Get;
					// from and to are both today's date in yyyy-MM-dd format. _token is still the
					// one OpenAttendance used, because the conflict branch did not log out.
					request.RequestUri = new Uri(_chain + "resto/api/employees/attendance/byEmployee/" + employeeId + "/?from=" + DateTime.Now.ToString("yyyy-MM-dd")+"&to="+DateTime.Now.ToString("yyyy-MM-dd")+ "&key=" + _token);
					NLogger.Log.Info($"{request.RequestUri.GetLeftPart(UriPartial.Path)}");

					// .Result blocks until the request completes. Failures surface as
					// AggregateException or HttpRequestException and fall into the general catch,
					// which returns false.
					using (var response = client.SendAsync(request).Result)
					{
						response.EnsureSuccessStatusCode();
						result = response.Content.ReadAsStringAsync().Result;
						NLogger.Log.Info(result);
					}
				}

				XmlSerializer ser = new XmlSerializer(typeof(Attendances));
				Attendances AttendancesResult = new Attendances();
				using (StringReader reader = new StringReader(result))
				{
					AttendancesResult = (Attendances)ser.Deserialize(reader);
				}

				// With no attendances there is nothing to clear, so no retry is made.
				if (AttendancesResult.Attendance.Count != 0)
				{
					foreach (Attendance attend in AttendancesResult.Attendance)
					{
						if (attend.DateTo > currentDayTime)
						{
							IikoAttendance attendanceElem = new IikoAttendance()
							{
								Id = attend.Id.ToString(),
								EmployeeId = attend.EmployeeId,
								DepartmentId = attend.DepartmentId,
								DateFrom = attend.DateFrom,
								DateTo = attend.DateTo,
							};
							var deleted = DeleteAttendance(attendanceElem);
							// The |= means a single successful delete is enough to allow the
							// retry.
							anyDeleted |= deleted;
						}
					}

					// Returning here when nothing was deleted stops a retry that would hit the
					// same conflict again.
					if (!anyDeleted)
					{
						resultOpening = null;
						return false;
					}

					// The retry signs in again, because each delete logged out and cleared _token.
					var res = OpenAttendance(attendance, out IikoAttendance resOpening, true);

					resultOpening = resOpening;
					return res;
				}
				else
				{
					resultOpening = null;
					return false;
				}


			}
			catch (Exception xe)
			{
				NLogger.Log.Error(xe.Message);
				resultOpening = null;
				return false;
			}
		}

		/// <summary>
		/// Signs in only when no token is held. The finally block always logs out, so each delete
		/// in ConflictRequest's loop ends the session and the next one signs in again. Success
		/// means no WebException was thrown; the response body is not read. Exceptions other than
		/// WebException propagate, but the logout in finally still runs.
		/// </summary>
		public bool DeleteAttendance(IikoAttendance attendance)
		{
			try
			{
				NLogger.Log.Info("Deleting Attendance: Id " + attendance.Id);

				if (_token == null)
					Auth();

				HttpWebRequest _httpRequest = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/employees/attendance/byId/" + attendance.Id + "?key="+_token));
				_httpRequest.Method = "DELETE";
				_httpRequest.ContentType = "application/xml";
				_httpRequest.Timeout = 10000;

				XmlSerializer serial = new XmlSerializer(typeof(IikoAttendance));

				NLogger.Log.Info("==============REQUEST INFO:=============");
				NLogger.Log.Info($"URL: {_chain}resto/api/employees/attendance/byId/" + attendance.Id);
				NLogger.Log.Info($"Method: {_httpRequest.Method}");
				NLogger.Log.Info($"Timeout: {_httpRequest.Timeout}");
				NLogger.Log.Info($"ContentType: {_httpRequest.ContentType}");
				NLogger.Log.Info("========================================");

				HttpWebResponse httpResponse = (HttpWebResponse)_httpRequest.GetResponse();

				var stream = httpResponse.GetResponseStream();

				return true;
			}
			catch (WebException ex)
			{
				var status = (ex.Response as HttpWebResponse)?.StatusCode;

				var stream = ex.Response?.GetResponseStream();

				var reason = (ex.Response as HttpWebResponse)?.StatusDescription;

				if (stream != null)
				{
					var responseBody = new StreamReader(stream).ReadToEnd();

					NLogger.Log.Error($"iikoApiClient::DeleteAttendance {status}, \n responseBody: {responseBody} \n reason: {reason}", ex);
				}
				else
				{
					NLogger.Log.Error($"iikoApiClient::DeleteAttendance {status}, \n there is no response stream", ex);
				}

				return false;

			}
			finally
			{
				Logout(false);
			}

		}

		/// <summary>
		/// Always signs in first, then POSTs the attendance to the create endpoint. Logout runs on
		/// success and again in finally; the second call returns at once when the first has cleared
		/// _token, and retries when the first failed.
		/// </summary>
		public bool CreateAttendanceFinal(IikoAttendance attendance, bool checkCache)
		{
			try
			{
				NLogger.Log.Info($"Sending Attendance:EmployeeId {attendance.EmployeeId}, Department {attendance.DepartmentId}, From {attendance.DateFrom}, To {attendance.DateTo}");

				Auth();

				HttpWebRequest _httpRequest = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/employees/attendance/create/?key="+_token));
				_httpRequest.Method = "POST";
				_httpRequest.ContentType = "application/xml";
				_httpRequest.Timeout = 10000;

				XmlSerializer serial = new XmlSerializer(typeof(IikoAttendance));

				string requestBody;
				using (var stringWriter = new Utf8StringWriter())
				{
					serial.Serialize(stringWriter, attendance);
					requestBody = stringWriter.ToString();
				}

				var data = Encoding.UTF8.GetBytes(requestBody);
				using (var reqStream = _httpRequest.GetRequestStream())
				{
					reqStream.Write(data, 0, data.Length);
				}
				NLogger.Log.Info("==============REQUEST INFO:=============");
				NLogger.Log.Info($"URL: {_chain}resto/api/employees/attendance/create/");
				NLogger.Log.Info($"Method: {_httpRequest.Method}");
				NLogger.Log.Info($"Timeout: {_httpRequest.Timeout}");
				NLogger.Log.Info($"ContentType: {_httpRequest.ContentType}");
				NLogger.Log.Info($"RequestBody: {requestBody}");
				NLogger.Log.Info("========================================");

				HttpWebResponse httpResponse = (HttpWebResponse)_httpRequest.GetResponse();

				// The body is read but not parsed. Any status that does not raise a WebException
				// counts as success.
				var myResponseString = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();

				Logout(false);
				return true;
			}
			catch (WebException ex)
			{
				var status = (ex.Response as HttpWebResponse)?.StatusCode;

				var stream = ex.Response?.GetResponseStream();

				var reason = (ex.Response as HttpWebResponse)?.StatusDescription;

				if (stream != null)
				{
					var responseBody = new StreamReader(stream).ReadToEnd();

					NLogger.Log.Error($"iikoApiClient::CreateAttendanceFinal {status}, \n responseBody: {responseBody} \n reason: {reason}", ex);
				}
				else
				{
					NLogger.Log.Error($"iikoApiClient::CreateAttendanceFinal {status}, \n there is no response stream", ex);
				}
				return false;
			}
			finally { Logout(false); }
		}

		/// <summary>
		/// Posts the attendance to the update endpoint with the same sign-in, serialize and logout
		/// pattern as CreateAttendanceFinal. On success with checkCache set, it replays the queued
		/// records before logging out.
		/// </summary>
		public bool CloseAttendance(IikoAttendance attendance, bool checkCache)
		{
			try
			{
				NLogger.Log.Info($"Sending Attendance:EmployeeId {attendance.EmployeeId}, Department {attendance.DepartmentId}, From {attendance.DateFrom}, To {attendance.DateTo}");

				Auth();

				HttpWebRequest _httpRequest = (HttpWebRequest)WebRequest.Create(new Uri(_chain + "resto/api/employees/attendance/update/?key="+_token));
				_httpRequest.Method = "POST";
				_httpRequest.ContentType = "application/xml";
				_httpRequest.Timeout = 10000;

				XmlSerializer serial = new XmlSerializer(typeof(IikoAttendance));

				string requestBody;
				using (var stringWriter = new Utf8StringWriter())
				{
					serial.Serialize(stringWriter, attendance);
					requestBody = stringWriter.ToString();
				}

				var data = Encoding.UTF8.GetBytes(requestBody);
				using (var reqStream = _httpRequest.GetRequestStream())
				{
					reqStream.Write(data, 0, data.Length);
				}
			
				NLogger.Log.Info("==============REQUEST INFO:=============");
				NLogger.Log.Info($"URL: {_chain}resto/api/employees/attendance/update/");
				NLogger.Log.Info($"Method: {_httpRequest.Method}");
				NLogger.Log.Info($"Timeout: {_httpRequest.Timeout}");
				NLogger.Log.Info($"ContentType: {_httpRequest.ContentType}");
				NLogger.Log.Info($"RequestBody: {requestBody}");
				NLogger.Log.Info("========================================");

				HttpWebResponse httpResponse = (HttpWebResponse)_httpRequest.GetResponse();

				var myResponseString = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();

				// CheckCache calls this method with checkCache false, which keeps the replay from
				// recursing into itself.
				if(checkCache)
					CheckCache();
				Logout(false);
				return true;
			}
			catch (WebException ex)
			{
				var status = (ex.Response as HttpWebResponse)?.StatusCode;

				var stream = ex.Response?.GetResponseStream();

				var reason = (ex.Response as HttpWebResponse)?.StatusDescription;

				if (stream != null)
				{
					var responseBody = new StreamReader(stream).ReadToEnd();

					NLogger.Log.Error($"iikoApiClient::CloseAttendance {status}, \n responseBody: {responseBody} \n reason: {reason}", ex);
				}
				else
				{
					NLogger.Log.Error($"iikoApiClient::CloseAttendance {status}, \n there is no response stream", ex);
				}
				return false;
			}
			finally { Logout(false); }
		}

		/// <summary>
		/// For each queued pair, resends Item1 as a close when Item2 is true, or as a create when
		/// it is false. Each record gets up to 10 attempts. An entry is removed only on success, so
		/// failed ones stay queued for the next call.
		/// </summary>
		public void CheckCache()
		{
			NLogger.Log.Info("Отправка кэш файла для привязок карт(прошло 12 часов).");
			NLogger.Log.Info($"Start of calling AttendanceToSendCache line 71 , CheckCache method");
			foreach (var attendance in _attendanceToSendCache.Cache.List)
			{
				var isPatchResponseSucceed = false;
				// The loop stops at the first success. For example, two failures followed by a
				// success make three calls, and ten failures leave the entry in the pool.
				for (var i = 0; i < 10 && !isPatchResponseSucceed; i++)
				{
					if (attendance.Item2)
					{
						isPatchResponseSucceed = CloseAttendance(attendance.Item1, false);
					}
					else
					{
						isPatchResponseSucceed = CreateAttendanceFinal(attendance.Item1, false);
					}
				}
				NLogger.Log.Info($"Start of calling AttendanceToSendCache line 86 , CheckCache method (nested construction)");
				if (isPatchResponseSucceed)
					_attendanceToSendCache.Cache.Remove(attendance);
				NLogger.Log.Info($"Start of calling AttendanceToSendCache line 88 , CheckCache method (nested construction)");
			}
			NLogger.Log.Info($"End of calling AttendanceToSendCache line 90 , CheckCache method");
		}

		/// <summary>
		/// Tries to sign in at the given url with the given login and password, and returns the
		/// HTTP status. It falls back to BadRequest when no response arrived at all. It uses a
		/// local token only, so the shared session in _token is untouched.
		/// </summary>
		public HttpStatusCode CheckCanUserAuth(string url , string login,string password)
		{

			HttpStatusCode result;

			string responseAuth = string.Empty;

			try
			{
				var _params = new Dictionary<string, object>
				{
					{ "login", login },
					{ "pass", password },
				};

				var query = _params.Count > 0 ? "?" + string.Join("&", _params.Select(prm => prm.Key + "=" + prm.Value?.ToString())) : "";

				HttpWebRequest _httpRequest = (HttpWebRequest)WebRequest.Create(new Uri(url + "resto/api/auth" + query));
				_httpRequest.Method = "POST";
				_httpRequest.Timeout = 10000;
				_httpRequest.ContentType = "application/x-www-form-urlencoded";

				NLogger.Log.Info("==============REQUEST INFO:=============");
				NLogger.Log.Info($"URL: {_chain}resto/api/auth");
				NLogger.Log.Info($"Method: {_httpRequest.Method}");
				NLogger.Log.Info($"Timeout: {_httpRequest.Timeout}");
				NLogger.Log.Info($"ContentType: {_httpRequest.ContentType}");
				NLogger.Log.Info("========================================");

				HttpWebResponse httpResponse = (HttpWebResponse)_httpRequest.GetResponse();

				responseAuth = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                // Reached only when GetResponse did not throw, so this is the success status.
                result = httpResponse.StatusCode;

                NLogger.Log.Info("==============RESPONSE INFO:=============");
                NLogger.Log.Info($"StatusCode: {httpResponse.StatusCode}");
                NLogger.Log.Info($"ContentType: {httpResponse.ContentType}");
                NLogger.Log.Info("========================================");
            }
			catch (WebException ex)
			{
				// ex.Response is null when the server never answered, which is why the null check
				// below picks BadRequest.
				var exResponse = (HttpWebResponse)ex.Response;

                if (exResponse != null)
					result = exResponse.StatusCode;
				else
					result = HttpStatusCode.BadRequest;

                NLogger.Log.Info("==============RESPONSE INFO:=============");
                NLogger.Log.Info($"StatusCode: {exResponse?.StatusCode}");
                NLogger.Log.Info($"ContentType: {exResponse?.ContentType}");
                NLogger.Log.Info($"Body: {responseAuth}");
                NLogger.Log.Info("========================================");
            }
            finally
			{
                //выходим из сервиса

                var _params = new Dictionary<string, object>
                {
                    { "key", responseAuth },
                };

                var query = _params.Count > 0 ? "?" + string.Join("&", _params.Select(prm => prm.Key + "=" + prm.Value?.ToString())) : "";

                // The logout runs even after a failed sign-in. In that case responseAuth is still
                // empty, and the key is sent blank.
                HttpWebRequest _httpRequest = (HttpWebRequest)WebRequest.Create(new Uri(url + "resto/api/logout"+ query));
                _httpRequest.Method = "POST";
                _httpRequest.Timeout = 10000;
                _httpRequest.ContentType = "application/x-www-form-urlencoded";

                NLogger.Log.Info("==============REQUEST INFO:=============");
                NLogger.Log.Info($"URL: {_chain}resto/api/logout");
                NLogger.Log.Info($"Method: {_httpRequest.Method}");
                NLogger.Log.Info($"Timeout: {_httpRequest.Timeout}");
                NLogger.Log.Info($"ContentType: {_httpRequest.ContentType}");
                NLogger.Log.Info("========================================");

                // A failed logout is only logged, so the auth status is still returned.
                try
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)_httpRequest.GetResponse();
                    var myResponseString = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();

                    NLogger.Log.Info("==============RESPONSE INFO:=============");
                    NLogger.Log.Info($"StatusCode: {httpResponse.StatusCode}");
                    NLogger.Log.Info($"ContentType: {httpResponse.ContentType}");
                    NLogger.Log.Info($"Body: {myResponseString}");
                    NLogger.Log.Info("========================================");
                }
                catch (WebException ex)
                {
                    NLogger.Log.Error(ex.Message);
                }

            }

			return result;
		}

		/// <summary>
		/// Overrides Encoding because StringWriter reports UTF-16 by default, and XmlSerializer
		/// writes that value into the XML declaration.
		/// </summary>
		private sealed class Utf8StringWriter : StringWriter
		{
			public override Encoding Encoding { get { return Encoding.UTF8; } }
		}

    }
}
