/*
 * Wraps a JSON REST service for employee, fingerprint, controller, organization, server, org-unit,
 * zone and time-sheet records in synchronous HttpWebRequest calls. Most public methods build a
 * relative path and pass it to one of the generic helpers (GetRequest, PostRequest,
 * PostRequestBody, PutRequest, PatchRequest, DeleteRequest). Those helpers resolve the path
 * against ServerAddress, add a Bearer header from the constructor token, serialize with
 * Newtonsoft.Json, and report a text log of each exchange through the static MessageNotify event.
 * The write helpers turn an HTTP error status into a returned code, and the wrappers map only 200
 * OK to true. The token methods post credentials or a refresh value without an Authorization
 * header and return the parsed reply; since _token is readonly, such a token reaches the helpers
 * only through a new client instance.
 */
using LormeDor.Biometric.ApiClient;
using LormeDor.Biometric.ApiClient.NewDTOs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace LormeDor.Biometric.NewApiClient
{
    /// <summary>
    /// Each instance holds one base address, one token and one write timeout. The event is static,
    /// so a handler attached once receives the logs of every instance.
    /// </summary>
    public class NewApiClient
    {

        /// <summary>
        /// Receives the multi-line log of one request, marked Error when a WebException was caught
        /// and Information otherwise.
        /// </summary>
        public delegate void _mesHandler(string message, LogMessageType logMessageType);
        /// <summary>
        /// Raised from the finally block of each logging helper and of PostGeo, so it fires on
        /// success, on a returned error status and on a rethrown exception alike. With no
        /// subscriber, the null-conditional call does nothing.
        /// </summary>
        public static event _mesHandler MessageNotify;
        /// <summary>
        /// Milliseconds assigned to HttpWebRequest.Timeout for POST, PUT, PATCH, DELETE, PostGeo
        /// and PostСreateUser. GET and the token calls use fixed values instead.
        /// </summary>
        private readonly Int32 _timeout;
        /// <summary>
        /// Sent as "Bearer &lt;token&gt;" by every generic helper. Being readonly, it keeps the
        /// constructor value even if the Tokens property is changed later.
        /// </summary>
        private readonly String _token;
        /// <summary>
        /// Token() reads these two credentials as the username and password fields of its request
        /// body.
        /// </summary>
        private readonly String _login;
        private readonly String _pas;
        /// <summary>
        /// The constructor does not set Login, Pas or Tokens, so they start null, and none of the
        /// request code reads them.
        /// </summary>
        public String Login {get;set;}
        public String Pas { get; set; }
        public String Tokens { get; set; }
        public Uri ServerAddress { get; set; }


        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="serverAddress">Адрес вида: "http://192.168.1.2:8080"</param>
        /// <param name="Tokens">Токен сервера по верификации клиента</param>
        /// <param name="timeout">Время ожидания ответа от сервера: На запрос от сервера синхронизации/обновления: рекомендуемое - 1000; На запрос от контроллера: рекомендуемое - 1</param>
        public NewApiClient(Uri serverAddress, string Tokens ,int timeout, string Login,string Pas)
        {
            _login = Login;
            _pas = Pas;
            _token = Tokens;
            // The timeout is not checked here. A negative value other than -1 makes the
            // HttpWebRequest.Timeout setter throw ArgumentOutOfRangeException when a helper
            // assigns it; zero is accepted.
            _timeout = timeout;
            ServerAddress = serverAddress;
        }


        /// <summary>
        /// Accepts a card in three forms, tried in order, and returns true only with a non-negative
        /// value: hexadecimal, then decimal, then "ddd,ddddd" packed as (first &lt;&lt; 16) +
        /// second. Because hex comes first, plain digits are read as hex: "123" gives 0x123 = 291,
        /// not 123.
        /// </summary>
        private bool TryParseCard(string card, out int result)
        {
            // Null is rejected up front, since Regex.Matches would throw ArgumentNullException on
            // it.
            if (card == null)
            {
                result = 0;
                return false;
            }

            // HexNumber allows surrounding white space but no sign or "0x" prefix. Eight hex
            // digits above 7FFFFFFF wrap to a negative int, which the >= 0 check rejects, so
            // "99999999" falls through and is read as decimal 99999999.
            if (int.TryParse(card, NumberStyles.HexNumber, NumberFormatInfo.CurrentInfo, out result) && result >= 0)
                return true;

            // Reached only when hex parsing failed or gave a negative value. A negative decimal
            // such as "-5" fails here too and goes on to the pattern, which it does not match.
            if (int.TryParse(card, out result)) if (result >= 0) return true;

            // The anchored pattern allows at most one match: exactly three digits, a comma, then
            // exactly five digits.
            var hexMatch = Regex.Matches(
                card,
                @"^(\d{3}),(\d{5})$");

            // 2 группы, каждая из которых содержит нужную подстроку
            if (hexMatch.Count == 1 && hexMatch[0].Groups.Count == 3)
            {
                // Group 0 is the whole match, so the two digit runs are groups 1 and 2.
                int card1 = int.Parse(hexMatch[0].Groups[1].Value);
                int card2 = int.Parse(hexMatch[0].Groups[2].Value);
                // Three digits allow up to 999 and five up to 99999, so these bounds narrow them
                // to one byte and sixteen bits.
                if (card1 >= 0 && card1 <= 255 && card2 >= 0 && card2 <= 65535)
                {
                    // Example: "123,45678" gives 123 * 65536 + 45678 = 8060928 + 45678 = 8106606.
                    // The range checks keep the shifted part and the low part from overlapping.
                    result = (card1 << 16) + card2;
                    return true;
                }
            }
            // On failure, result keeps whatever the last TryParse left in it, such as -5 for "-5",
            // so callers may rely only on the return value.
            return false;
        }

        /// <summary>
        /// Returns only employees whose Card passes TryParseCard, dropping those with a null or
        /// unreadable card. A WebException from GetRequest reaches the caller.
        /// </summary>
        public List<Employee> GetEmployee() {
            var response = GetRequest<List<Employee>>(@"acl/employee/"); 
            var employee = response.Where((e) => TryParseCard(e.Card, out _)).ToList();
            return employee;
        }
        /// <summary>
        /// Only 200 OK returns true, so a 201 or 204 reply returns false, as does any error status
        /// the helper turns into a code. Network failures and timeouts throw.
        /// </summary>
        public Boolean PostEmployee(Employee employee)
        {
            var repose = PostRequest<Employee>(@"acl/employee/", employee);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Throws the WebException for any error status, including 404 for an unknown id, because
        /// GetRequest rethrows everything.
        /// </summary>
        public Employee GetEmployee(int id) {
            var response = GetRequest<Employee>($@"acl/employee/{id}/");
            return response;
        }


        public Boolean PutEmployee(int id, Employee employee)
        {
            // Reads the filtered employee list before sending. It leaves out employees whose card
            // does not parse, so a missing match does not stop the update. The result is not used.
            var employ = GetEmployee();
            var except = employ.FirstOrDefault(x => x.Id.ToString().Equals(employee.Id.ToString()));
            // The path uses the id argument, not employee.Id, and the two are never compared.
            var repose = PutRequest<Employee>($@"acl/employee/{id}/", employee);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public Boolean PatchEmployee(int id, Employee employee)
        {
            // As in PutEmployee, an employee missing from the card-filtered list is still patched.
            var employ = GetEmployee();
            var except = employ.FirstOrDefault(x => x.Id.ToString().Equals(employee.Id.ToString()));
            // PATCH sends the same full serialization of the object that PutEmployee sends with
            // PUT.
            var repose = PatchRequest<Employee>($@"acl/employee/{id}/", employee);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        /// <summary>
        /// No pre-check is made. An unknown id comes back as the server's error status and returns
        /// false.
        /// </summary>
        public Boolean DeleteEmployee(int id)
        {
            var repose = DeleteRequest<Employee>($@"acl/employee/{id}/");
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }






        /// <summary>
        /// Unlike GetEmployee, the fingerprint list is returned as deserialized, with no filtering.
        /// </summary>
        public List<FingerprintModel> GetFingerprint()
        {
            var response = GetRequest<List<FingerprintModel>>(@"acl/fingerprint/");
            return response;
        }
        public Boolean PostFingerprint(FingerprintModel fingerprint)
        {
            var repose = PostRequest<FingerprintModel>(@"acl/fingerprint/", fingerprint);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public FingerprintModel GetFingerprint(int id)
        {
            var response = GetRequest<FingerprintModel>($@"acl/fingerprint/{id}/");
            return response;
        }


        public Boolean PutFingerprint(int id, FingerprintModel fingerprint)
        {
            var employ = GetFingerprint();
            // First throws InvalidOperationException when no listed fingerprint has the body's Id,
            // so the PUT is never sent. The match compares Id text, and the path id is not checked
            // against it.
            var except = employ.First(x => x.Id.ToString().Equals(fingerprint.Id.ToString()));
            var repose = PutRequest<FingerprintModel>($@"acl/fingerprint/{id}/", fingerprint);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public Boolean PatchFingerprint(int id, FingerprintModel fingerprint)
        {
            var employ = GetFingerprint();
            // Same pre-check as PutFingerprint: one full list GET per call, and an exception
            // before the PATCH if the body's Id is not listed.
            var except = employ.First(x => x.Id.ToString().Equals(fingerprint.Id.ToString()));
            var repose = PatchRequest<FingerprintModel>($@"acl/fingerprint/{id}/", fingerprint);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Returns true only for 200 OK, so a 204 No Content reply counts as failure.
        /// </summary>
        public Boolean DeleteFingerprint(int id)
        {
            var repose = DeleteRequest<Employee>($@"acl/fingerprint/{id}/");
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }





        /// <summary>
        /// The controller list is returned as deserialized, with no filtering.
        /// </summary>
        public List<Controller> GetControllers()
        {
            var response = GetRequest<List<Controller>>(@"controllers/");
            return response;
        }
        public Boolean PostControllers(Controller controllers)
        {
            var repose = PostRequest<Controller>(@"controllers/", controllers);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public Controller GetControllers(int id)
        {
            var response = GetRequest<Controller>($@"controllers/{id}/");
            return response;
        }


        /// <summary>
        /// Unlike the fingerprint and organization updates, controller updates make no existence
        /// check, and the PUT goes straight out.
        /// </summary>
        public Boolean PutControllers(int id, Controller controller)
        {
            var repose = PutRequest<Controller>($@"controllers/{id}/", controller);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public Boolean PatchControllers(int id, Controller controller)
        {
            var repose = PatchRequest<Controller>($@"controllers/{id}/", controller);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public Boolean DeleteControllers(int id)
        {
            var repose = DeleteRequest<Employee>($@"controllers/{id}/");
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }





        /// <summary>
        /// Controller models and controller types have only GET wrappers in this class.
        /// </summary>
        public List<ControllerModel> GetControllersModel()
        {
            var response = GetRequest<List<ControllerModel>>(@"controllers/model/");
            return response;
        }

        public ControllerModel GetControllersModel(int id)
        {
            var response = GetRequest<ControllerModel>($@"controllers/model/{id}/");
            return response;
        }





        public List<ControllerType> GetControllersType()
        {
            var response = GetRequest<List<ControllerType>>(@"controllers/type/");
            return response;
        }

        public ControllerType GetControllersType(int id)
        {
            var response = GetRequest<ControllerType>($@"controllers/type/{id}/");
            return response;
        }





        public List<OrgAccess> GetOrgAccess()
        {
            var response = GetRequest<List<OrgAccess>>(@"org_auth/org_access/");
            return response;
        }
        /// <summary>
        /// Returns the comparison directly, with the same 200-only rule as the if/else wrappers.
        /// </summary>
        public Boolean PostOrgAccess(OrgAccess orgAccess)
        {
            var repose = PostRequest<OrgAccess>(@"org_auth/org_access/", orgAccess);
            return repose == HttpStatusCode.OK;
        }
        public OrgAccess GetOrgAccess(int id)
        {
            var response = GetRequest<OrgAccess>($@"org_auth/org_access/{id}/");
            return response;
        }


        public Boolean PutOrgAccess(int id, OrgAccess orgAccess)
        {
            var repose = PutRequest<OrgAccess>($@"org_auth/org_access/{id}/", orgAccess);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public Boolean PatchOrgAccess(int id, OrgAccess orgAccess)
        {
            var organizations = GetOrgAccess();
            // The pre-check lists every org access and requires the body's Id among them, or First
            // throws before the PATCH. PutOrgAccess does not make this check.
            var orgаccess = organizations.First(x => x.Id.ToString().Equals(orgAccess.Id.ToString()));
            var repose = PatchRequest<OrgAccess>($@"org_auth/org_access/{id}/", orgAccess);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public Boolean DeleteOrgAccess(int id)
        {
            var repose = DeleteRequest<Employee>($@"org_auth/org_access/{id}/");
            return repose == HttpStatusCode.OK;
        }




        public List<Organization> GetOrganization()
        {
            var response = GetRequest<List<Organization>>(@"org_auth/organization/");
            return response;
        }

        /// <summary>
        /// Returns the server's reply deserialized as Organization instead of a status, so fields
        /// the server fills in reach the caller. Any WebException, including an error status, is
        /// rethrown.
        /// </summary>
        public Organization PostOrganizationBody(Organization Organization)
        {
            var repose = PostRequestBody<Organization>(@"org_auth/organization/", Organization);
            return repose;
        }

        public Boolean PostOrganization(Organization Organization)
        {
            var repose = PostRequest<Organization>(@"org_auth/organization/", Organization);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public Organization GetOrganization(int id)
        {
            var response = GetRequest<Organization>($@"org_auth/organization/{id}/");
            return response;
        }


        public Boolean PutOrganization(int id, Organization organization)
        {
            var organizations = GetOrganization();
            // Fetches the whole organization list only to require that the body's Id exists. An
            // absent Id throws InvalidOperationException, and no PUT is sent.
            var org = organizations.First(x => x.Id.ToString().Equals(organization.Id.ToString()));
            var repose = PutRequest<Organization>($@"org_auth/organization/{id}/", organization);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public Boolean PatchOrganization(int id, Organization organization)
        {
            var organizations = GetOrganization();
            // Same existence rule as PutOrganization, applied before the PATCH.
            var org = organizations.First(x => x.Id.ToString().Equals(organization.Id.ToString()));
            var repose = PatchRequest<Organization>($@"org_auth/organization/{id}/", organization);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public Boolean DeleteOrganization(int id)
        {
            var repose = DeleteRequest<Employee>($@"org_auth/organization/{id}/");
            return repose == HttpStatusCode.OK;
        }






        public List<Server> GetServer()
        {
            var response = GetRequest<List<Server>>(@"org_auth/server/");
            return response;
        }
        public Boolean PostServer(Server server)
        {
            var repose = PostRequest<Server>(@"org_auth/server/", server);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public Server GetServer(int id)
        {
            var response = GetRequest<Server>($@"org_auth/server/{id}/");
            return response;
        }
        public Boolean PutServer(int id, Server server)
        {
            var organizations = GetServer();
            // Same existence rule as the organization updates: First throws if the body's Id is
            // not on the server list.
            var serv = organizations.First(x => x.Id.ToString().Equals(server.Id.ToString()));
            var repose = PutRequest<Server>($@"org_auth/server/{id}/", server);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public Boolean PatchServer(int id, Server server)
        {
            var organizations = GetServer();
            // One full server list is fetched on every patch for this check.
            var serv = organizations.First(x => x.Id.ToString().Equals(server.Id.ToString()));
            var repose = PatchRequest<Server>($@"org_auth/server/{id}/", server);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public Boolean DeleteServer(int id)
        {
            var repose = DeleteRequest<Employee>($@"org_auth/server/{id}/");
            return repose == HttpStatusCode.OK;
        }




        public List<OrgUnit> GetOrgUnit()
        {
            var response = GetRequest<List<OrgUnit>>(@"org_structure/org_unit/");
            return response;
        }
        public Boolean PostOrgUnit(OrgUnit orgUnit)
        {
            var repose = PostRequest<OrgUnit>(@"org_structure/org_unit/", orgUnit);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public OrgUnit GetOrgUnit(int id)
        {
            var response = GetRequest<OrgUnit>($@"org_structure/org_unit/{id}/");
            return response;
        }
        public Boolean PutOrgUnit(int id, OrgUnit orgUnit)
        {
            var organizations = GetOrgUnit();
            // Org-unit updates also require the body's Id in the full list, or First throws before
            // the request.
            var org = organizations.First(x => x.Id.ToString().Equals(orgUnit.Id.ToString()));
            var repose = PutRequest<OrgUnit>($@"org_structure/org_unit/{id}/", orgUnit);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public Boolean PatchOrgUnit(int id, OrgUnit orgUnit)
        {
            var organizations = GetOrgUnit();
            // Same list fetch and First check as PutOrgUnit.
            var org = organizations.First(x => x.Id.ToString().Equals(orgUnit.Id.ToString()));
            var repose = PatchRequest<OrgUnit>($@"org_structure/org_unit/{id}/", orgUnit);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public Boolean DeleteOrgUnit(int id)
        {
            var repose = DeleteRequest<Employee>($@"org_structure/org_unit/{id}/");
            return repose == HttpStatusCode.OK;
        }





        /// <summary>
        /// Zones offer only list, single get and create in this class.
        /// </summary>
        public List<Zone> GetZone()
        {
            var response = GetRequest<List<Zone>>(@"org_structure/zone/");
            return response;
        }
        public Boolean PostZone(Zone zone)
        {
            var repose = PostRequest<Zone>(@"org_structure/zone/", zone);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }
        public Zone GetZone(int id)
        {
            var response = GetRequest<Zone>($@"org_structure/zone/{id}/");
            return response;
        }



        public TokenObtainPair TokenMl(string serverAddress, string login, string pas)
        {
 
            var uri = new Uri(serverAddress + "token/");
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = 20000;

            var tokenRequest = new
            {
                username = login,
                password = pas
            };
            var strJson = Newtonsoft.Json.JsonConvert.SerializeObject(tokenRequest);
            var data = Encoding.UTF8.GetBytes(strJson);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            // Any non-2xx reply throws WebException straight to the caller. Token calls have no
            // catch and raise no MessageNotify log.
            var response = (HttpWebResponse)request.GetResponse();
            var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
            var tokens = Newtonsoft.Json.JsonConvert.DeserializeObject<TokenObtainPair>(responseString);
            return tokens;
        }
        /// <summary>
        /// Для проверки созданы
        /// </summary>
        public TokenObtainPair Token()
        {

            var uri = new Uri(ServerAddress + "token/");
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = 20000;

            // Uses the credentials stored by the constructor, not the Login and Pas properties.
            var tokenRequest = new
            {
                username = _login,
                password = _pas
            };
            var strJson = Newtonsoft.Json.JsonConvert.SerializeObject(tokenRequest);
            var data = Encoding.UTF8.GetBytes(strJson);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            var response = (HttpWebResponse)request.GetResponse();
            var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
            var tokens = Newtonsoft.Json.JsonConvert.DeserializeObject<TokenObtainPair>(responseString);
            return tokens;
        }
        /// <summary>
        /// Для проверки созданы
        /// </summary>
        public TokenRefresh TokenRefresh(String token)
        {

            // The refresh value travels in the body under the key refresh, with a 10-second
            // timeout. The reply is returned, not stored, so _token stays unchanged.
            var uri = new Uri(ServerAddress + "token/refresh/");
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = 10000; //10 sec

            var tokenRequest = new
            {
                refresh = token
            };
            var strJson = Newtonsoft.Json.JsonConvert.SerializeObject(tokenRequest);
            var data = Encoding.UTF8.GetBytes(strJson);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            var response = (HttpWebResponse)request.GetResponse();
            var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
            var tokens = Newtonsoft.Json.JsonConvert.DeserializeObject<TokenRefresh>(responseString);
            return tokens;
        }



        public TokenLicenseResponse TokenByLicense(TokenLicense tokenLicense)
        {

            var uri = new Uri(ServerAddress + "token_by_license/");
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = 20000;

            // The anonymous type copies the three properties under its own member names, so the
            // JSON keys are always Address, Port and Codes, whatever attributes TokenLicense
            // carries.
            var tokenRequest = new
            {
                Address = tokenLicense.Address,
                Port = tokenLicense.Port,
                Codes = tokenLicense.Codes
            };
            var strJson = Newtonsoft.Json.JsonConvert.SerializeObject(tokenRequest);
            var data = Encoding.UTF8.GetBytes(strJson);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            var response = (HttpWebResponse)request.GetResponse();
            var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
            var tokens = Newtonsoft.Json.JsonConvert.DeserializeObject<TokenLicenseResponse>(responseString);
            return tokens;
        }


        public List<TimeSheetRecord> GetAccessLogtimeSheetRecord()
        {
            var response = GetRequest<List<TimeSheetRecord>>(@"access_log/time_sheet_record/");
            return response;
        }
        public TimeSheetRecord GetAccessLogtimeSheetRecord(int id)
        {
            var response = GetRequest<TimeSheetRecord>($@"access_log/time_sheet_record/{id}/");
            return response;
        }
        public Boolean PostAccessLogtimeSheetRecord(TimeSheetRecord time)
        {
            var repose = PostRequest<TimeSheetRecord>(@"access_log/time_sheet_record/", time);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }


        /// <summary>
        /// This overload posts the record to the {id}/close/ subpath instead of the collection,
        /// with the same 200-only result.
        /// </summary>
        public Boolean PostAccessLogtimeSheetRecord(int id,TimeSheetRecord time)
        {
            var repose = PostRequest<TimeSheetRecord>($@"access_log/time_sheet_record/{id}/close/", time);
            if (repose == HttpStatusCode.OK)
            {
                return true;
            }
            else return false;
        }


        /// <summary>
        /// Uses its own address and token parameters, not the instance ones; the string parameter
        /// hides the ServerAddress property. The URI is plain concatenation, so the address needs a
        /// trailing slash.
        /// </summary>
        public HttpStatusCode PostGeo(Geo geo, String ServerAddress, String token)
        {
            var logBuilder = new StringBuilder("\n");
            LogMessageType logType = LogMessageType.Information;
            var uri = new Uri($"{ServerAddress}{@"create_geo_from_api/"}");
            var request = WebRequest.CreateHttp(uri);
            request.Method = "POST";
            request.Timeout = _timeout;
            request.ContentType = "application/json";
            // The Bearer prefix is added here, whereas PostСreateUser sends its token as given.
            request.Headers.Add("Authorization", $"Bearer {token}");
            var dataStr = JsonConvert.SerializeObject(geo);
            var byteArray = Encoding.UTF8.GetBytes(dataStr);
            // The request stream is opened before the try, so a connection failure throws without
            // any log message.
            using (var dataStream = request.GetRequestStream())
                dataStream.Write(byteArray, 0, byteArray.Length);
            logBuilder.AppendLine("---------------------------------------");
            logBuilder.AppendLine("            ****REQUEST****");
            logBuilder.AppendLine("Request method: " + request.Method);
            logBuilder.AppendLine($"Request timeout: {request.Timeout}");
            try
            {
                logBuilder.AppendLine("          ****RESPONSE****");
                var response = (HttpWebResponse)request.GetResponse();
                var result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                // A reply that is not valid JSON for Geo throws JsonException out of the method,
                // and the finally block still logs it as Information.
                var geo1 = JsonConvert.DeserializeObject<Geo>(result);
                response.Close();
                logBuilder.AppendLine($"response: \n{result}");
                return response.StatusCode;
            }
            catch (WebException r)
            {
                logBuilder.AppendLine($"RESPONSE ERROR: \n{r.Response}");
                logType = LogMessageType.Error;
                // An HTTP error status comes back as its code; timeouts and connection errors are
                // rethrown.
                if (r.Status == WebExceptionStatus.ProtocolError)
                    return (r.Response as HttpWebResponse).StatusCode;
                else
                {
                    throw r;
                }
            }
            finally
            {
                logBuilder.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(logBuilder.ToString(), logType);
            }
        }


        /// <summary>
        /// Sends the token as the raw Authorization value, with null replaced by an empty string.
        /// It reports only success (true) or a WebException (false) and writes no log.
        /// </summary>
        public Boolean PostСreateUser(СreateUser user, string token)
        {
            var uri = new Uri($"{ServerAddress}{@"create_user/"}");
            var request = WebRequest.CreateHttp(uri);
            request.Method = "POST";
            request.Timeout = _timeout;
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", token ?? "");
            var dataStr = JsonConvert.SerializeObject(user);
            var byteArray = Encoding.UTF8.GetBytes(dataStr);
            using (var dataStream = request.GetRequestStream())
                dataStream.Write(byteArray, 0, byteArray.Length);
            try
            {
                // Any 2xx reply returns true, because GetResponse throws only for errors. A reply
                // that fails JSON parsing throws instead of returning false.
                var response = (HttpWebResponse)request.GetResponse();
                var result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                var geo1 = JsonConvert.DeserializeObject<СreateUser>(result);
                response.Close();

                return true;
            }
            catch (WebException)
            {

                return false;
            }
        }
        /// <summary>
        /// Uses a fixed 10-second timeout regardless of the constructor value. Every WebException,
        /// including an error status, is rethrown, so GET wrappers never return a status code.
        /// </summary>
        public T GetRequest<T>(String methodPath)
        {
            var logBuilder = new StringBuilder("\n");
            LogMessageType logType = LogMessageType.Information;
            var request = WebRequest.CreateHttp(new Uri(ServerAddress, methodPath));
            request.Method = "GET";
            request.ContentType = "application/json";
            request.Timeout = 10000;
            request.Headers.Add("Authorization", $"Bearer {_token}");
            // The log records the method and timeout but not the URL or body. The RESPONSE header
            // is appended before the call, so a failed request shows it followed by RESPONSE
            // ERROR.
            logBuilder.AppendLine("---------------------------------------");
            logBuilder.AppendLine("            ****REQUEST****");
            logBuilder.AppendLine("Request method: " + request.Method);
            logBuilder.AppendLine($"Request timeout: {request.Timeout}");
            try
            {
                logBuilder.AppendLine("          ****RESPONSE****");
                var response = request.GetResponse() as HttpWebResponse;
                // The body is read in full and deserialized as T; an empty body gives null for the
                // list and object types used here.
                var result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                var res = JsonConvert.DeserializeObject<T>(result);
                logBuilder.AppendLine($"response: \n{result}");
                return JsonConvert.DeserializeObject<T>(result);
            }
            catch (WebException r)
            {
                logBuilder.AppendLine($"RESPONSE ERROR: \n{r.Response}");

                logType = LogMessageType.Error;

                throw r;
            }
            finally
            {
                // Runs on return and on rethrow alike, so each GET that reaches the try produces
                // one MessageNotify call when a handler is attached.
                logBuilder.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(logBuilder.ToString(), logType);
            }
        }
        /// <summary>
        /// Прямой запрос
        /// </summary>
        private HttpStatusCode DeleteRequest<T>(String methodPath)
        {
            // Builds the same log as the other helpers, but reads the reply body only to put it in
            // the log.
            var logBuilder = new StringBuilder("\n");
            LogMessageType logType = LogMessageType.Information;
            var request = WebRequest.CreateHttp(new Uri(ServerAddress, methodPath));
            request.Method = "DELETE";
            request.Timeout = _timeout;
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", $"Bearer {_token}");
            logBuilder.AppendLine("---------------------------------------");
            logBuilder.AppendLine("            ****REQUEST****");
            logBuilder.AppendLine("Request method: " + request.Method);
            logBuilder.AppendLine($"Request timeout: {request.Timeout}");
            try
            {
                logBuilder.AppendLine("          ****RESPONSE****");
                var response = (HttpWebResponse)request.GetResponse();
                var result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                logBuilder.AppendLine($"response: \n{result}");
                return response.StatusCode;
            }
            catch (WebException r)
            {
                logBuilder.AppendLine($"RESPONSE ERROR: \n{r.Response}");

                logType = LogMessageType.Error;
                // ProtocolError means the server answered with a status, and the error response is
                // disposed after its code is read. Other statuses, such as Timeout or
                // ConnectFailure, are rethrown to the caller.
                if (r.Status == WebExceptionStatus.ProtocolError)

                    using (var errorResponse = r.Response as HttpWebResponse) return errorResponse.StatusCode;
                else { throw r; }

            }
            finally
            {
                logBuilder.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(logBuilder.ToString(), logType);
            }
        }
        /// <summary>
        /// Для проверки созданы timeSheetRecord, postFingerprint, postEmployee 
        /// </summary>
        public T PostRequestBody<T>(String methodPath, T body)
        {
            // Builds the request like PostRequest but returns the reply deserialized as the same
            // type that was sent. Every WebException is rethrown.
            var logBuilder = new StringBuilder("\n");
            LogMessageType logType = LogMessageType.Information;
            var uri = new Uri(ServerAddress, methodPath);
            var request = WebRequest.CreateHttp(uri);
            request.Method = "POST";
            request.Timeout = _timeout;
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", $"Bearer {_token}");
            var dataStr = JsonConvert.SerializeObject(body);
            var byteArray = Encoding.UTF8.GetBytes(dataStr);
            using (var dataStream = request.GetRequestStream())
                dataStream.Write(byteArray, 0, byteArray.Length);
            logBuilder.AppendLine("---------------------------------------");
            logBuilder.AppendLine("            ****REQUEST****");
            logBuilder.AppendLine("Request method: " + request.Method);
            logBuilder.AppendLine($"Request timeout: {request.Timeout}");
            try
            {
                logBuilder.AppendLine("          ****RESPONSE****");
                var response = (HttpWebResponse)request.GetResponse();
                var result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                var overdraft = JsonConvert.DeserializeObject<T>(result);
                response.Close();
                logBuilder.AppendLine($"response: \n{result}");
                return overdraft;
            }
            catch (WebException r)
            {
                logBuilder.AppendLine($"RESPONSE ERROR: \n{r.Response}");

                logType = LogMessageType.Error;

                throw r;
            }
            finally
            {
                logBuilder.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(logBuilder.ToString(), logType);
            }
        }

        /// <summary>
        /// Shared by all the Post wrappers. It serializes the body as UTF-8 JSON, writes it before
        /// the try block, and returns the status of either the success reply or the error reply.
        /// </summary>
        public HttpStatusCode PostRequest<T>(String methodPath, T body)
        {
            var logBuilder = new StringBuilder("\n");
            LogMessageType logType = LogMessageType.Information;
            var uri = new Uri(ServerAddress, methodPath);
            var request = WebRequest.CreateHttp(uri);
            request.Method = "POST";
            request.Timeout = _timeout;
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", $"Bearer {_token}");
            var dataStr = JsonConvert.SerializeObject(body);
            var byteArray = Encoding.UTF8.GetBytes(dataStr);
            using (var dataStream = request.GetRequestStream())
                dataStream.Write(byteArray, 0, byteArray.Length);
            logBuilder.AppendLine("---------------------------------------");
            logBuilder.AppendLine("            ****REQUEST****");
            logBuilder.AppendLine("Request method: " + request.Method);
            logBuilder.AppendLine($"Request timeout: {request.Timeout}");
            try
            {
                logBuilder.AppendLine("          ****RESPONSE****");
                var response = (HttpWebResponse)request.GetResponse();
                var result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                // A reply body that is not valid JSON for T throws JsonException here, even after
                // a success status, and the finally block still logs it as Information.
                var overdraft = JsonConvert.DeserializeObject<T>(result);
                response.Close();
                logBuilder.AppendLine($"response: \n{result}");
                return response.StatusCode;
            }
            catch (WebException r)
            {
                logBuilder.AppendLine($"RESPONSE ERROR: \n{r.Response}");

                logType = LogMessageType.Error;
                // Only a server-sent error status is turned into a return value; the wrappers then
                // see it as anything other than OK and return false.
                if (r.Status == WebExceptionStatus.ProtocolError)
                    using (var errorResponse = r.Response as HttpWebResponse) return errorResponse.StatusCode;
                else { throw r; }
                 
            }
            finally
            {
                logBuilder.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(logBuilder.ToString(), logType);
            }
        }
        /// <summary>
        /// Прямой запрос
        /// </summary>
        /// <param name="methodPath">"access_log/time_sheet_record/2/close/"</param>
        private HttpStatusCode PutRequest<T>(String methodPath, T body)
        {
            // Same flow as PostRequest with method PUT, including parsing the reply as T.
            var logBuilder = new StringBuilder("\n");
            LogMessageType logType = LogMessageType.Information;
            var uri = new Uri(ServerAddress, methodPath);
            var request = WebRequest.CreateHttp(uri);
            request.Method = "PUT";
            request.Timeout = _timeout;
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", $"Bearer {_token}");
            var dataStr = JsonConvert.SerializeObject(body);
            var byteArray = Encoding.UTF8.GetBytes(dataStr);
            using (var dataStream = request.GetRequestStream())
                dataStream.Write(byteArray, 0, byteArray.Length);
            logBuilder.AppendLine("---------------------------------------");
            logBuilder.AppendLine("            ****REQUEST****");
            logBuilder.AppendLine("Request method: " + request.Method);
            logBuilder.AppendLine($"Request timeout: {request.Timeout}");
            try
            {
                logBuilder.AppendLine("          ****RESPONSE****");
                var response = (HttpWebResponse)request.GetResponse();
                var result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                var overdraft = JsonConvert.DeserializeObject<T>(result);
                response.Close();
                logBuilder.AppendLine($"response: \n{result}");
                return response.StatusCode;
            }
            catch (WebException r)
            {
                logBuilder.AppendLine($"RESPONSE ERROR: \n{r.Response}");

                logType = LogMessageType.Error;
                if (r.Status == WebExceptionStatus.ProtocolError)
                    using (var errorResponse = r.Response as HttpWebResponse) return errorResponse.StatusCode;
                else { throw r; }

            }
            finally
            {
                logBuilder.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(logBuilder.ToString(), logType);
            }
        }
        /// <summary>
        /// Прямой запрос
        /// </summary>
        private HttpStatusCode PatchRequest<T>(String methodPath, T body)
        {
            // Same flow as PutRequest with method PATCH, except the reply body is only read and
            // logged, never parsed, so any body format is accepted on success.
            var logBuilder = new StringBuilder("\n");
            LogMessageType logType = LogMessageType.Information;
            var uri = new Uri(ServerAddress, methodPath);
            var request = WebRequest.CreateHttp(uri);
            request.Method = "PATCH";
            request.Timeout = _timeout;
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", $"Bearer {_token}");
            var dataStr = JsonConvert.SerializeObject(body);
            var byteArray = Encoding.UTF8.GetBytes(dataStr);
            using (var dataStream = request.GetRequestStream())
                dataStream.Write(byteArray, 0, byteArray.Length);
            logBuilder.AppendLine("---------------------------------------");
            logBuilder.AppendLine("            ****REQUEST****");
            logBuilder.AppendLine("Request method: " + request.Method);
            logBuilder.AppendLine($"Request timeout: {request.Timeout}");
            try
            {
                logBuilder.AppendLine("          ****RESPONSE****");
                var response = request.GetResponse() as HttpWebResponse;
                var result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                logBuilder.AppendLine($"response: \n{result}");
                return response.StatusCode;
            }
            catch (WebException r)
            {
                logBuilder.AppendLine($"RESPONSE ERROR: \n{r.Response}");

                logType = LogMessageType.Error;
                if (r.Status == WebExceptionStatus.ProtocolError)
                    using (var errorResponse = r.Response as HttpWebResponse) return errorResponse.StatusCode;
                else { throw r; }
            }
            finally
            {
                logBuilder.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(logBuilder.ToString(), logType);
            }
        }
    }
}
