/*
 * Wraps a JSON REST API in synchronous HttpWebRequest calls. The typed wrappers for employees,
 * biometric templates, controllers, organizations, servers, org units, zones and time-sheet
 * records each build a path and hand it to one of the generic helpers in the Http region. Those
 * helpers resolve the path against ServerAddress, attach the bearer token fixed at construction
 * and serialize bodies with Newtonsoft.Json. They return either the deserialized reply or its HTTP
 * status: status-returning helpers turn protocol errors into a code, while GetRequest and
 * PostRequestBody rethrow them. Each helper builds a text log and raises the static MessageNotify
 * event from a finally block. The token methods post credentials, a refresh value or license data
 * without an Authorization header and return the parsed reply.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using LormeDor.Biometric.ApiClient.NewDTOs;
using Newtonsoft.Json;
using LormeDor.Biometric.ApiClient.Models;
using System.Collections.Generic;
using System.Linq;


namespace LormeDor.Biometric.ApiClient
{
    public class NewApiClient
    {
        /// <summary>
        /// Signature of MessageNotify; message is the multi-line text a helper builds for one
        /// request, and logMessageType is Error only when that request ended in a WebException.
        /// </summary>
        public delegate void _mesHandler(string message, LogMessageType logMessageType);
        /// <summary>
        /// Static, so every subscriber receives the entries of all NewApiClient instances. It is
        /// raised synchronously on the calling thread inside a finally block, so an exception
        /// thrown by a handler replaces the helper's return value or pending exception.
        /// </summary>
        public static event _mesHandler MessageNotify;
        /// <summary>
        /// Milliseconds used as HttpWebRequest.Timeout by the Delete, Post, Put and Patch helpers,
        /// PostGeo and PostСreateUser; GetRequest and the token calls set their own fixed values
        /// instead.
        /// </summary>
        private readonly int _timeout;
        /// <summary>
        /// Sent as "Bearer " + _token by every generic helper; being readonly, a token obtained
        /// later through Token or TokenRefresh only takes effect in a new instance.
        /// </summary>
        private readonly string _token;
        /// <summary>
        /// Together with _pas, read only by Token(), which posts them as username and password.
        /// </summary>
        private readonly string _login;
        private readonly string _pas;
        /// <summary>
        /// The constructor does not fill Login, Pas or Tokens; Token() and the helpers read the
        /// private fields set from the constructor arguments.
        /// </summary>
        public string Login { get; set; }
        public string Pas { get; set; }
        public string Tokens { get; set; }
        public Uri ServerAddress { get; set; }

        /// <summary>
        /// Tokens becomes the bearer token and timeout the per-request limit in milliseconds; Login
        /// and Pas are kept only for Token().
        /// </summary>
        public NewApiClient(Uri serverAddress, string Tokens, int timeout, string Login, string Pas)
        {
            _login = Login;
            _pas = Pas;
            _token = Tokens;
            _timeout = timeout;
            ServerAddress = serverAddress;
        }

        /// <summary>
        /// Only employees whose Card passes TryParseCard are returned, so the list can be shorter
        /// than what the server holds. An employee with a null Card is left out as well.
        /// </summary>
        public List<Employee> GetEmployee()
        {
            // GetRequest throws a WebException for any failure, 404 included, so this call throws
            // rather than returning an empty list.
            var Employee = GetRequest<List<Employee>>("acl/employee/");
            var res = Employee.Where(e => { 
                return e.Card != null && TryParseCard(e.Card, out _); 
            }).ToList();
            return res;
        }

        //AddEmployee
        public bool PostEmployee(Employee employee)
        {
            // PostRequest returns the reply status, so a 4xx or 5xx reply gives false; a 201
            // Created also gives false here because only OK is accepted.
            var Employee = PostRequest<Employee>("acl/employee/", employee);
            if (Employee == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public Employee GetEmployee(int id)
        {
            // A missing id comes back as a 404, which GetRequest rethrows as a WebException
            // instead of returning null.
            var Employee = GetRequest<Employee>($"acl/employee/{id}/");

            return Employee;
        }

        public bool PutEmployee(int id, Employee employee)
        {
            // Fetches the filtered list before sending anything. The list leaves out employees
            // whose card does not parse, so a missing match does not stop the PUT.
            var employees = GetEmployee();
            var employeeId = employees.FirstOrDefault(x => x.Id.ToString().Equals(employee.Id.ToString()));

            // The target is chosen by the id argument; employee.Id only takes part in the lookup
            // above, and nothing checks that the two agree.
            var Employee = PutRequest<Employee>($"acl/employee/{id}/", employee);
            if (Employee == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool PatchEmployee(int id, Employee employee)
        {
            // As in PutEmployee, an employee whose card does not parse is still patched.
            var employees = GetEmployee();
            var employeeId = employees.FirstOrDefault(x => x.Id.ToString().Equals(employee.Id.ToString()));

            // Same path rule as PutEmployee: the id argument, not employee.Id, picks the record
            // that is patched.
            var Employee = PatchRequest<Employee>($"acl/employee/{id}/", employee);
            if (Employee == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool DeleteEmployee(int id)
        {
            // A reply of 204 No Content counts as failure, since only OK maps to true.
            var response = DeleteRequest<Employee>($"acl/employee/{id}/");
            return response == System.Net.HttpStatusCode.OK;
        }

        public List<FingerprintModel> GetFingerprint()
        {
            // Returns the server list unfiltered, unlike GetEmployee, which drops entries whose
            // card does not parse.
            var fingerprint = GetRequest<List<FingerprintModel>>("acl/fingerprint/");
            return fingerprint;
        }

        public List<FaceModel> GetFace()
        {
            var face = GetRequest<List<FaceModel>>("acl/face/");
            return face;
        }

        public bool PostFace(FaceModel fingerprint)
        {
            var response = PostRequest<FaceModel>("acl/face/", fingerprint);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool DeleteFace(int id)
        {
            // Protocol errors come back as a status, so a missing face id yields false instead of
            // an exception.
            var response = DeleteRequest<FaceModel>($"acl/face/{id}/");
            return response == System.Net.HttpStatusCode.OK;
        }

        public bool PostFingerprint(FingerprintModel fingerprint)
        {
            // Only a 200 reply maps to true; connection failures and timeouts still throw from
            // PostRequest.
            var response = PostRequest<FingerprintModel>("acl/fingerprint/", fingerprint);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public FingerprintModel GetFingerprint(int id)
        {
            // A 404 for this id is rethrown by GetRequest as a WebException.
            var fingerprint = GetRequest<FingerprintModel>($"acl/fingerprint/{id}/");

            return fingerprint;
        }

        public bool PutFingerprint(int id, FingerprintModel fingerprint)
        {
            var fingerprints = GetFingerprint();
            // First throws InvalidOperationException when no fingerprint in the server list has
            // the same Id, so in that case the PUT below is never sent; Ids are compared as
            // strings.
            var performanceId = fingerprints.First(x => x.Id.ToString().Equals(fingerprint.Id.ToString()));

            var response = PutRequest<FingerprintModel>($"acl/fingerprint/{id}/", fingerprint);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool PatchFingerprint(int id, FingerprintModel fingerprint)
        {
            var fingerprints = GetFingerprint();
            // As in PutFingerprint, a fingerprint missing from the server list makes First throw
            // before any PATCH is sent.
            var performanceId = fingerprints.First(x => x.Id.ToString().Equals(fingerprint.Id.ToString()));

            var response = PatchRequest<FingerprintModel>($"acl/fingerprint/{id}/", fingerprint);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool DeleteFingerprint(int id)
        {
            // DeleteRequest never reads the reply into T, so the Employee type argument has no
            // effect here.
            var response = DeleteRequest<Employee>($"acl/fingerprint/{id}/");
            return response == System.Net.HttpStatusCode.OK;
        }




        public List< Controller> GetControllers()
        {
            // Controllers live at the API root, not under acl/ or org_auth/.
            var controllers = GetRequest<List<Controller>>("controllers/");
            return controllers;
        }

        public bool PostControllers(Controller controllers)
        {
            var response = PostRequest<Controller>("controllers/", controllers);
            // Accepts 201 Created as well as 200 OK; it is the only Post wrapper here that does
            // so.
            if (response == System.Net.HttpStatusCode.OK || response == HttpStatusCode.Created)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public Controller GetControllers(int id)
        {
            var controller = GetRequest<Controller>($"controllers/{id}/");

            return controller;
        }

        public bool PutControllers(int id, Controller controller)
        {
            // Unlike PutFingerprint or PutOrgUnit, no lookup precedes the PUT, so an unknown id
            // surfaces only as a non-OK status.
            var response = PutRequest<Controller>($"controllers/{id}/", controller);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool PatchControllers(int id, Controller controller)
        {
            // The whole Controller is serialized, so properties left at their defaults are sent as
            // well.
            var response = PatchRequest<Controller>($"controllers/{id}/", controller);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool DeleteControllers(int id)
        {
            // The type argument is ignored by DeleteRequest; only the path decides what is
            // removed.
            var response = DeleteRequest<Employee>($"controllers/{id}/");
            return response == System.Net.HttpStatusCode.OK;
        }

        public List<ControllerModel> GetControllersModel()
        {
            // Models and types under controllers/ are only read by this client; it has no write
            // calls for them.
            var controller = GetRequest<List<ControllerModel>>($"controllers/model/");

            return controller;
        }

        public ControllerModel GetControllersModel(int id)
        {
            var controller = GetRequest<ControllerModel>($"controllers/model/{id}/");

            return controller;
        }

        public List<ControllerType> GetControllersType()
        {
            var controller = GetRequest<List<ControllerType>>($"controllers/type/");

            return controller;
        }

        public ControllerType GetControllersType(int id)
        {
            var controller = GetRequest<ControllerType>($"controllers/type/{id}/");

            return controller;
        }



        public List<Company> GetCompany()
        {
            // Companies are read from the org_auth/dealer/ endpoint.
            var com = GetRequest<List<Company>>("org_auth/dealer/");
            return com;
        }

        public List<OrgAccess> GetOrgAccess()
        {
            var organizations = GetRequest<List<OrgAccess>>("org_auth/org_access/");
            return organizations;
        }

        public bool PostOrgAccess(OrgAccess orgAccess)
        {
            var response = PostRequest<OrgAccess>("org_auth/org_access/", orgAccess);
            // Any status other than 200, including 201, yields false.
            return response == System.Net.HttpStatusCode.OK;
        }

        public OrgAccess GetOrgAccess(int id)
        {
            var organization = GetRequest<OrgAccess>($"org_auth/org_access/{id}/");

            return organization;
        }

        public bool PutOrgAccess(int id, OrgAccess orgAccess)
        {
            // No existence check precedes this PUT, in contrast to PatchOrgAccess.
            var response = PutRequest<OrgAccess>($"org_auth/org_access/{id}/", orgAccess);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool PatchOrgAccess(int id, OrgAccess orgAccess)
        {
            var orgAccesses = GetOrgAccess();
            // First throws InvalidOperationException if the server list holds no entry with the
            // same Id, which stops the PATCH before it is sent.
            var performanceId = orgAccesses.First(x => x.Id.ToString().Equals(orgAccess.Id.ToString()));

            var response = PatchRequest<OrgAccess>($"org_auth/org_access/{id}/", orgAccess);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public bool DeleteOrgAccess(int id)
        {
            // As with the other deletes, the generic argument plays no part in the request.
            var response = DeleteRequest<Employee>($"org_auth/org_access/{id}/");
            return response == System.Net.HttpStatusCode.OK;
        }




        public List<Organization> GetOrganization()
        {
            var organizations = GetRequest<List<Organization>>("org_auth/organization/");
            return organizations;
        }

        public Organization PostOrganizationBody(Organization Organization)
        {
            // Returns the server's reply deserialized as Organization rather than a status;
            // PostRequestBody rethrows every WebException, so a 4xx reply throws here instead of
            // returning null.
            Organization organizations = PostRequestBody<Organization>("org_auth/organization/", Organization);

            return organizations;
        }

        public bool PostOrganization(Organization Organization)
        {
            // The status-only counterpart of PostOrganizationBody: the reply body is parsed but
            // discarded, and only 200 yields true.
            var proba = PostRequest<Organization>("org_auth/organization/", Organization);
            if (proba == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public Organization GetOrganization(int id)
        {
            var organization = GetRequest<Organization>($"org_auth/organization/{id}/");

            return organization;
        }

        public bool PutOrganization(int id, Organization organization)
        {
            var response = PutRequest<Organization>($"org_auth/organization/{id}/", organization);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool PatchOrganization(int id, PatchOrg organization)
        {
            // Takes PatchOrg rather than Organization, so only the members of PatchOrg are
            // serialized into the PATCH body.
            var response = PatchRequest<PatchOrg>($"org_auth/organization/{id}/", organization);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool DeleteOrganization(int id)
        {
            // Returns false for a 404 rather than throwing, since DeleteRequest turns protocol
            // errors into a status.
            var response = DeleteRequest<Employee>($"org_auth/organization/{id}/");
            return response == System.Net.HttpStatusCode.OK;
        }







        public List<Server> GetServer()
        {
            // Server entries are read from org_auth/server/ with the bearer token given at
            // construction.
            var server = GetRequest<List<Server>>("org_auth/server/");
            return server;
        }

        public bool PostServer(Server server)
        {
            // A 201 reply yields false; only 200 counts as success.
            var response = PostRequest<Server>("org_auth/server/", server);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public Server GetServer(int id)
        {
            var organization = GetRequest<Server>($"org_auth/server/{id}/");

            return organization;
        }

        public bool PutServer(int id, Server server)
        {
            // No lookup precedes this PUT; the id argument alone picks the target.
            var response = PutRequest<Server>($"org_auth/server/{id}/", server);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool PatchServer(int id, Server server)
        {
            // The whole Server object is sent, not just changed members.
            var response = PatchRequest<Server>($"org_auth/server/{id}/", server);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool DeleteServer(int id)
        {
            // Non-OK replies, 404 included, yield false.
            var response = DeleteRequest<Employee>($"org_auth/server/{id}/");
            return response == System.Net.HttpStatusCode.OK;
        }





        public List<OrgUnit> GetOrgUnit()
        {
            // Any WebException, including a 4xx reply, is rethrown by GetRequest.
            var o = GetRequest<List<OrgUnit>>("org_structure/org_unit/");
            return o;
        }

        public bool PostOrgUnit(OrgUnit orgUnit)
        {
            // Only a 200 reply gives true.
            var response = PostRequest<OrgUnit>("org_structure/org_unit/", orgUnit);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public OrgUnit GetOrgUnit(int id)
        {
            var organization = GetRequest<OrgUnit>($"org_structure/org_unit/{id}/");

            return organization;
        }

        public bool PutOrgUnit(int id, OrgUnit orgUnit)
        {
            var orgUnits = GetOrgUnit();
            // First throws InvalidOperationException when the unit is absent from the server list,
            // so the PUT is skipped; this also costs a full list GET per update.
            var performanceId = orgUnits.First(x => x.Id.ToString().Equals(orgUnit.Id.ToString()));

            var response = PutRequest<OrgUnit>($"org_structure/org_unit/{id}/", orgUnit);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool PatchOrgUnit(int id, OrgUnit orgUnit)
        {
            var orgUnits = GetOrgUnit();
            // Same existence check as PutOrgUnit: a unit missing from the list throws before any
            // PATCH is sent.
            var performanceId = orgUnits.First(x => x.Id.ToString().Equals(orgUnit.Id.ToString()));

            var response = PatchRequest<OrgUnit>($"org_structure/org_unit/{id}/", orgUnit);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool DeleteOrgUnit(int id)
        {
            // Returns the mapped status; connection failures and timeouts still throw.
            var response = DeleteRequest<Employee>($"org_structure/org_unit/{id}/");
            return response == System.Net.HttpStatusCode.OK;
        }

        public List<Zone> GetZone()
        {
            // Zones only have list, single-item and create calls in this client.
            var zone = GetRequest<List<Zone>>("org_structure/zone/");
            return zone;
        }

        public bool PostZone(Zone zone)
        {
            // Only 200 maps to true; a 201 reply returns false.
            var proba = PostRequest<Zone>("org_structure/zone/", zone);
            if (proba == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public Zone GetZone(int id)
        {
            // A 404 is rethrown as a WebException rather than returning null.
            var organization = GetRequest<Zone>($"org_structure/zone/{id}/");

            return organization;
        }

        public TokenObtainPair TokenMl(string serverAddress, string login, string pas)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(serverAddress + "token/"));
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = 20000;

            // The anonymous object serializes to {"username":...,"password":...} with these exact
            // lower-case names.
            var json = JsonConvert.SerializeObject(new { username = login, password = pas });
            var Date = Encoding.UTF8.GetBytes(json);
            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(Date, 0, Date.Length);
            }

            var response = (HttpWebResponse)request.GetResponse();
            var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();

            var result = JsonConvert.DeserializeObject<TokenObtainPair>(responseString);
            return result;
        }

        /// <summary>
        /// Posts the login and password captured by the constructor; no Authorization header is
        /// sent because the token is what is being requested.
        /// </summary>
        public TokenObtainPair Token()
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(ServerAddress + "token/"));
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = 20000;

            var json = JsonConvert.SerializeObject(new { username = _login, password = _pas });
            var Date = Encoding.UTF8.GetBytes(json);
            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(Date, 0, Date.Length);
            }

            var response = (HttpWebResponse)request.GetResponse();
            var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();

            var result = JsonConvert.DeserializeObject<TokenObtainPair>(responseString);
            return result;
        }

        /// <summary>
        /// Sends {"refresh": token} with a 10-second timeout; any non-success reply throws a
        /// WebException from GetResponse.
        /// </summary>
        public TokenRefresh TokenRefresh(string token)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(ServerAddress + "token/refresh/"));
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = 10000;

            var json = JsonConvert.SerializeObject(new { refresh = token });
            var Date = Encoding.UTF8.GetBytes(json);
            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(Date, 0, Date.Length);
            }

            var response = (HttpWebResponse)request.GetResponse();
            var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
            var result = JsonConvert.DeserializeObject<TokenRefresh>(responseString);
            return result;
        }

        /// <summary>
        /// Requests a token from license data instead of a login and password, with a 20-second
        /// timeout and no Authorization header.
        /// </summary>
        public TokenLicenseResponse TokenByLicense(TokenLicense tokenLicense)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(ServerAddress + "token_by_license/"));
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = 20000;

            // Maps Address, Port and Codes onto the JSON names address, port and code that the
            // endpoint reads.
            var json = JsonConvert.SerializeObject(new { address = tokenLicense.Address, port = tokenLicense.Port, code = tokenLicense.Codes });
            var Date = Encoding.UTF8.GetBytes(json);
            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(Date, 0, Date.Length);
            }

            var response = (HttpWebResponse)request.GetResponse();
            var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
            var result = JsonConvert.DeserializeObject<TokenLicenseResponse>(responseString);
            return result;
        }

        public List<TimeSheetRecord> GetAccessLogtimeSheetRecord()
        {
            // Returns every record the server lists, with no filtering on the client side.
            var timesheetrecord = GetRequest<List<TimeSheetRecord>>("access_log/time_sheet_record/");
            
            return timesheetrecord ;
        }

        public TimeSheetRecord GetAccessLogtimeSheetRecord(int id)
        {
            var timesheetrecord = GetRequest<TimeSheetRecord>($"access_log/time_sheet_record/{id}/");

            return timesheetrecord;
        }

        public bool PostAccessLogtimeSheetRecord(TimeSheetRecord time)
        {
            // Creates a record; only a 200 reply maps to true.
            var response = PostRequest<TimeSheetRecord>("access_log/time_sheet_record/", time);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool PostAccessLogtimeSheetRecord(int id, TimeSheetRecord time)
        {
            // The overload with an id posts to the record's close/ sub-path, so the same time
            // object can create or close depending on which overload is called.
            var response = PostRequest<TimeSheetRecord>($"access_log/time_sheet_record/{id}/close/", time);
            if (response == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The string ServerAddress parameter hides the property and is concatenated with
        /// "create_geo_from_api/"; token replaces _token in the bearer header. Returns the status
        /// like PostRequest.
        /// </summary>
        public HttpStatusCode PostGeo(Geo geo, string ServerAddress, string token)
        {
            var Log = new StringBuilder("\n");
            var messageType = LogMessageType.Info;
            var uri = new Uri(ServerAddress + "create_geo_from_api/");
            var request = WebRequest.CreateHttp(uri);
            request.Method = "POST";
            request.Timeout = _timeout;
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", "Bearer " + token);

            var json = JsonConvert.SerializeObject(geo);
            var data = Encoding.UTF8.GetBytes(json);

            // The body is written before the try block, so a failure while opening the request
            // stream propagates without any MessageNotify entry.
            using (var postStream = request.GetRequestStream())
            {
                postStream.Write(data, 0, data.Length);
            }
            Log.AppendLine("---------------------------------------");
            Log.AppendLine("            ****REQUEST****");
            Log.AppendLine("Request method: " + request.Method);
            Log.AppendLine($"Request timeout: {request.Timeout}");
            try
            {
                Log.AppendLine("          ****RESPONSE****");
                var response = (HttpWebResponse)request.GetResponse();
                var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
                // A reply that is not valid JSON for Geo throws from Newtonsoft, which the
                // WebException handler does not catch; the finally block still logs it with type
                // Info.
                var result = JsonConvert.DeserializeObject<Geo>(responseString);
                response.Close();
                Log.AppendLine("response: \n" + responseString);
                return response.StatusCode;
            }
            catch (WebException ex)
            {
                Log.AppendLine($"RESPONSE ERROR: \n{ex.Response}");
                messageType = LogMessageType.Error;
                // ProtocolError means the server replied with a non-2xx status, which is returned
                // as a value; timeouts, name-resolution and connection failures have other
                // statuses and are rethrown.
                if (ex.Status == WebExceptionStatus.ProtocolError) 
                    return (ex.Response as HttpWebResponse).StatusCode;
                else 
                    throw ex;
            }
            finally
            {
                Log.AppendLine("---------------------------------------");
                // Runs after the return value or exception is decided, so exactly one log entry is
                // raised per call that reached the try block.
                MessageNotify?.Invoke(Log.ToString(), messageType);
            }
        }

        public UserResponse GetUserId(string user)
        {
            // The user value is placed between "org_auth/user/" and the trailing slash as given; a
            // 404 throws from GetRequest.
            var response = GetRequest<UserResponse>("org_auth/user/" + user + "/");
            return response;
        }

        public СreateUser PostСreateUser(СreateUser user, string token)
        {
            // Uses the string form of ServerAddress plus "create_user/", so the same
            // trailing-slash rule as Token() applies.
            var uri = new Uri(ServerAddress.ToString() + "create_user/");
            var request = WebRequest.CreateHttp(uri);
            request.Method = "POST";
            request.Timeout = _timeout;
            request.ContentType = "application/json";
            // The token is sent exactly as given, without a "Bearer " prefix; a null token becomes
            // an empty header value.
            request.Headers.Add("Authorization", token ?? "");

            var json = JsonConvert.SerializeObject(user);
            var data = Encoding.UTF8.GetBytes(json);

            using (var postStream = request.GetRequestStream())
            {
                postStream.Write(data, 0, data.Length);
            }

            try
            {
                var response = (HttpWebResponse)request.GetResponse();
                var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
                var result = JsonConvert.DeserializeObject<СreateUser>(responseString);
                response.Close();
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #region Http методы

        /// <summary>
        /// Uses a fixed 10-second timeout rather than _timeout, and rethrows every WebException, so
        /// callers get either a deserialized T or an exception.
        /// </summary>
        public T GetRequest<T>(string methodPath)
        {

            var Log = new StringBuilder("\n");
            var messageType = LogMessageType.Info;
            var uri = new Uri(ServerAddress, methodPath);
            var request = WebRequest.CreateHttp(uri);
            request.Method = "GET";
            request.ContentType = "application/json";
            request.Timeout = 10000;
            request.Headers.Add("Authorization", "Bearer " + _token);

            Log.AppendLine("---------------------------------------");
            Log.AppendLine("            ****REQUEST****");
            Log.AppendLine("Request method: " + request.Method);
            Log.AppendLine($"Request timeout: {request.Timeout}");
            try
            {
                Log.AppendLine("          ****RESPONSE****");
                var response = (HttpWebResponse)request.GetResponse();
                var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
                // The reply is parsed before it is appended to the log, so a JSON error skips the
                // response line and leaves the entry typed Info.
                var result = JsonConvert.DeserializeObject<T>(responseString);
                Log.AppendLine("response: \n" + responseString);
                return JsonConvert.DeserializeObject<T>(responseString);
            }
            catch (WebException ex)
            {
                Log.AppendLine($"RESPONSE ERROR: \n{ex.Response}");
                messageType = LogMessageType.Error;
                // Unlike the status-returning helpers, 4xx and 5xx replies are rethrown here as
                // well.
                throw ex;
            }
            finally
            {
                Log.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(Log.ToString(), messageType);
            }
        }

        /// <summary>
        /// T is never used: no body is sent and the reply is only read as text for the log.
        /// </summary>
        private HttpStatusCode DeleteRequest<T>(string methodPath)
        {
            var Log = new StringBuilder("\n");
            var messageType = LogMessageType.Info;
            var uri = new Uri(ServerAddress, methodPath);
            var request = WebRequest.CreateHttp(uri);
            request.Method = "DELETE";
            request.Timeout = _timeout;
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", "Bearer " + _token);

            Log.AppendLine("---------------------------------------");
            Log.AppendLine("            ****REQUEST****");
            Log.AppendLine("Request method: " + request.Method);
            Log.AppendLine($"Request timeout: {request.Timeout}");

            try
            {
                Log.AppendLine("          ****RESPONSE****");
                var response = (HttpWebResponse)request.GetResponse();
                var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
                // StatusCode remains readable after Close, which only releases the connection.
                response.Close();
                Log.AppendLine("response: \n" + responseString);
                return response.StatusCode;
            }
            catch (WebException ex)
            {
                Log.AppendLine($"RESPONSE ERROR: \n{ex.Response}");
                messageType = LogMessageType.Error;
                // Protocol errors become a returned status, so callers compare against OK; other
                // failures propagate.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                    return (ex.Response as HttpWebResponse).StatusCode;
                else
                    throw ex;
            }
            finally
            {
                Log.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(Log.ToString(), messageType);
            }
        }

        /// <summary>
        /// Returns the deserialized reply instead of a status, so every WebException, 4xx included,
        /// is rethrown.
        /// </summary>
        public T PostRequestBody<T>(string methodPath, T body)
        {
            var Log = new StringBuilder("\n");
            var messageType = LogMessageType.Info;
            var uri = new Uri(ServerAddress, methodPath);
            var request = WebRequest.CreateHttp(uri);
            request.Method = "POST";
            request.Timeout = _timeout;
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", "Bearer " + _token);

            var json = JsonConvert.SerializeObject(body);
            var data = Encoding.UTF8.GetBytes(json);

            using (var postStream = request.GetRequestStream())
            {
                postStream.Write(data, 0, data.Length);
            }
            Log.AppendLine("---------------------------------------");
            Log.AppendLine("            ****REQUEST****");
            Log.AppendLine("Request method: " + request.Method);
            Log.AppendLine($"Request timeout: {request.Timeout}");
            try
            {
                Log.AppendLine("          ****RESPONSE****");
                var response = (HttpWebResponse)request.GetResponse();
                var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
                // The reply is read back into the same type as the body sent, so the endpoint must
                // answer with that shape.
                var result = JsonConvert.DeserializeObject<T>(responseString);
                response.Close();
                Log.AppendLine("response: \n" + responseString);
                return result;
            }
            catch (WebException ex)
            {
                Log.AppendLine($"RESPONSE ERROR: \n{ex.Response}");
                messageType = LogMessageType.Error;
                throw ex;
            }
            finally
            {
                Log.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(Log.ToString(), messageType);
            }
        }

        /// <summary>
        /// Sends body as JSON and returns only the status; the reply is still deserialized into T,
        /// so a non-JSON 200 reply throws instead of returning OK.
        /// </summary>
        public HttpStatusCode PostRequest<T>(string methodPath, T body)
        {
            var Log = new StringBuilder("\n");
            var messageType = LogMessageType.Info;
            var uri = new Uri(ServerAddress, methodPath);
            var request = WebRequest.CreateHttp(uri);
            request.Method = "POST";
            request.Timeout = _timeout;
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", "Bearer " + _token);

            var json = JsonConvert.SerializeObject(body);
            var data = Encoding.UTF8.GetBytes(json);

            // Writing the body before the try means a connection failure here propagates without a
            // log entry.
            using (var postStream = request.GetRequestStream())
            {
                postStream.Write(data, 0, data.Length);
            }
            Log.AppendLine("---------------------------------------");
            Log.AppendLine("            ****REQUEST****");
            Log.AppendLine("Request method: " + request.Method);
            Log.AppendLine($"Request timeout: {request.Timeout}");
            try
            {
                Log.AppendLine("          ****RESPONSE****");
                var response = (HttpWebResponse)request.GetResponse();
                var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
                var result = JsonConvert.DeserializeObject<T>(responseString);
                response.Close();
                Log.AppendLine("response: \n" + responseString);
                return response.StatusCode;
            }
            catch (WebException ex)
            {
                Log.AppendLine($"RESPONSE ERROR: \n{ex.Response}");
                messageType = LogMessageType.Error;
                // A non-2xx reply is returned as its status code rather than thrown, which is what
                // the bool wrappers rely on.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                    return (ex.Response as HttpWebResponse).StatusCode;
                else
                    throw ex;
            }
            finally
            {
                Log.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(Log.ToString(), messageType);
            }
        }

        /// <summary>
        /// Same flow as PostRequest with method PUT: write body, read reply into T, return status,
        /// map protocol errors to a code.
        /// </summary>
        private HttpStatusCode PutRequest<T>(string methodPath, T body)
        {
            var Log = new StringBuilder("\n");
            var messageType = LogMessageType.Info;
            var uri = new Uri(ServerAddress, methodPath);
            var request = WebRequest.CreateHttp(uri);
            request.Method = "PUT";
            request.Timeout = _timeout;
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", "Bearer " + _token);

            var json = JsonConvert.SerializeObject(body);
            var data = Encoding.UTF8.GetBytes(json);

            using (var postStream = request.GetRequestStream())
            {
                postStream.Write(data, 0, data.Length);
            }
            Log.AppendLine("---------------------------------------");
            Log.AppendLine("            ****REQUEST****");
            Log.AppendLine("Request method: " + request.Method);
            Log.AppendLine($"Request timeout: {request.Timeout}");
            try
            {
                Log.AppendLine("          ****RESPONSE****");
                var response = (HttpWebResponse)request.GetResponse();
                var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
                // A reply body that is not valid JSON for T throws, even when the status was 200.
                var result = JsonConvert.DeserializeObject<T>(responseString);
                response.Close();
                Log.AppendLine("response: \n" + responseString);
                return response.StatusCode;
            }
            catch (WebException ex)
            {
                Log.AppendLine($"RESPONSE ERROR: \n{ex.Response}");
                messageType = LogMessageType.Error;
                if (ex.Status == WebExceptionStatus.ProtocolError)
                    return (ex.Response as HttpWebResponse).StatusCode;
                else
                    throw ex;
            }
            finally
            {
                Log.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(Log.ToString(), messageType);
            }
        }

        /// <summary>
        /// Unlike PutRequest, the reply is never deserialized, so any body the server returns with
        /// a 200 counts as success.
        /// </summary>
        private HttpStatusCode PatchRequest<T>(string methodPath, T body)
        {
            var Log = new StringBuilder("\n");
            var messageType = LogMessageType.Info;
            var uri = new Uri(ServerAddress, methodPath);
            var request = WebRequest.CreateHttp(uri);
            request.Method = "PATCH";
            request.Timeout = _timeout;
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", "Bearer " + _token);

            var json = JsonConvert.SerializeObject(body);
            var data = Encoding.UTF8.GetBytes(json);
            using (var postStream = request.GetRequestStream())
            {
                postStream.Write(data, 0, data.Length);
            }

            Log.AppendLine("---------------------------------------");
            Log.AppendLine("            ****REQUEST****");
            Log.AppendLine("Request method: " + request.Method);
            Log.AppendLine($"Request timeout: {request.Timeout}");
            try
            {
                Log.AppendLine("          ****RESPONSE****");
                var response = (HttpWebResponse)request.GetResponse();
                var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                Log.AppendLine("response: \n" + responseString);
                return response.StatusCode;
            }
            catch (WebException ex)
            {
                Log.AppendLine($"RESPONSE ERROR: \n{ex.Response}");
                messageType = LogMessageType.Error;
                // Only protocol errors are turned into a status; all other WebException statuses
                // leave the method as exceptions.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                    return (ex.Response as HttpWebResponse).StatusCode;
                else
                    throw ex;
            }
            finally
            {
                Log.AppendLine("---------------------------------------");
                MessageNotify?.Invoke(Log.ToString(), messageType);
            }
        }

        #endregion

        #region Принимает номер карты любого формата (hex, dec, site,dec)
        /// <summary>
        /// Accepts a card value in hex, decimal or "site,number" form and returns the first
        /// non-negative reading found; GetEmployee uses only the bool.
        /// </summary>
        private bool TryParseCard(string card, out int result)
        {
            // Hex is tried first, so a string of plain digits is read as hex: "100" gives 256, not
            // 100.
            var isNumberHex = int.TryParse(card, System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.NumberFormatInfo.CurrentInfo, out result);
            // Eight hex digits at or above 80000000 parse to a negative int, so "FFFFFFFF" (giving
            // -1) falls through to the other forms and fails both.
            if (isNumberHex && result >= 0)
                return true;

            // Reached when hex parsing fails, for example "123456789", which overflows int as hex
            // but parses here as 123456789; "-5" parses but is rejected as negative.
            var isNumberDec = int.TryParse(card, out result);
            if (isNumberDec && result >= 0)
                return true;

            // Exactly three digits, a comma and five digits, with no spaces; the ^ and $ anchors
            // allow at most one match.
            var regex = Regex.Matches(card, @"^(\d{3}),(\d{5})$");
            if (regex.Count == 1 && regex[0].Groups.Count == 3)
            {
                var site = int.Parse(regex[0].Groups[1].Value);
                var number = int.Parse(regex[0].Groups[2].Value);
                // The site must fit in 8 bits and the number in 16 bits, so "256,00001" and
                // "001,65536" are rejected even though they match the pattern.
                if ((site >= 0 && site <= 255) && (number >= 0 && number <= 65535))
                {
                    // Packs the site into the high bits: "123,45678" gives 123 * 65536 + 45678 =
                    // 8060928 + 45678 = 8106606.
                    result = (site << 16) + number;
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
