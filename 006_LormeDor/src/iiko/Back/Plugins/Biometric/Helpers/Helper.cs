/*
 * Static helpers that tie this iiko server to the biometric server. They work out the server's
 * identity from the admin user's departments or the corporation, find or update its organization
 * record, register employees, make card numbers and credentials, and check connectivity,
 * registration and licensing. Most API methods store a newly built ApiClient in the shared static
 * _apiClient before using it; GetOrgAccess and CheckServerHasLicense use whichever client was
 * stored last and call GetOrgInfo first so that one exists. GetServerGuid supplies the ExtId used
 * to match organizations. Most methods catch exceptions and return false, null or 0, while
 * NewCardNumber, CreatePassword, GetServerName, GetOrgAccess and CheckServerHasLicense let them
 * propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using LormeDor.Biometric.ApiClient;
using LormeDor.Biometric.ApiClient.Models;
using Resto.Common;
using Resto.Data;
using Resto.Framework.Data;
using Resto.UI.Common;

namespace LormeDor.iiko.Back.Plugins.Biometric.Helpers
{
    public class Helper
    {
        private static ApiClient _apiClient;
        public static bool UpdateOrg()
        {
            try
            {
                _apiClient = new ApiClient(SettingsLoader.ServerAddress, SettingsLoader.Timeout, SettingsLoader.Login, SettingsLoader.Pas);
                var extid = GetServerGuid();
                var serverList = _apiClient.GetServer();

                foreach (var ser in serverList)
                {
                    if (SettingsLoader.IikoServerAddress == ser.Addr + ":" + ser.Port + "/")
                    {
                        var orgList = _apiClient.GetOrganization();
                        var orgs = orgList.FirstOrDefault(x=>x.Id==ser.Org);
                        if (orgs!=null)
                        {
                            var patchOrg = new PatchOrg
                            {
                                ExtId = extid
                            };
                            _apiClient.TryPatchOrganization(orgs.Id, patchOrg);
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Fills four random bytes, reads them as an int and takes the absolute value, so the card
        /// number is a decimal string from 0 to 2147483647; Math.Abs throws OverflowException for
        /// the single value int.MinValue. The new card is set on the user, sent through the users
        /// service and then saved by the entity manager, and nothing here catches errors.
        /// </summary>
        public static void NewCardNumber(User user)
        {
                var buf = new byte[4];
                using (var rnd = RandomNumberGenerator.Create())
                {
                    rnd.GetBytes(buf);
                }
                var num = Math.Abs(BitConverter.ToInt32(buf, 0));
                user.AuthCard = new Card(num.ToString());
                var methodCall = ServiceClientFactory.UsersService.UpdateUser(new ByValue<User>(user));
                var helper = new AsyncCallHelper<UserWithValidationInfo>();
                helper.Call(methodCall);
                EntityManager.INSTANCE.SaveEntities();
        }
        /// <summary>
        /// Works only with the organization whose ExtId equals SettingsLoader.GuidOrg and walks
        /// every zone it owns, posting the card holder for a zone only while no employee with that
        /// card is listed. Employees and org units are re-read for each zone, so the card check
        /// uses fresh data each time. The employee gets that zone and the organization's first org
        /// unit. If the organization has none, the fixed unit id 20 is used, and an org unit keyed
        /// by the server guid and titled after the organization is posted afterwards. Any
        /// exception, including a null server guid passed to the Guid constructor, is logged and
        /// swallowed.
        /// </summary>
        public static void SendEmployee(string card,Guid guidOrganization, Guid extId)
        {
            try
            {
                _apiClient = new ApiClient(SettingsLoader.ServerAddress, SettingsLoader.Timeout, SettingsLoader.Login, SettingsLoader.Pas);
                var organizations = _apiClient.GetOrganization();
                var zones = _apiClient.GetZone();
                
                foreach (var organization in organizations)
                {
                    if (SettingsLoader.GuidOrg == organization.ExtId)
                    {
                        foreach (var zone in zones)
                        {
                            if (organization.Id == zone.Org)
                            {
                                var employees = _apiClient.GetEmployee();
                                var employeesFiltered = employees.FirstOrDefault(ch => ch.Card == card.ToString());
                                var orgUnits = _apiClient.GetOrgUnit();
                                var unitsFiltered = orgUnits.FirstOrDefault(x => x.Org == organization.Id);
                                if (employeesFiltered == null)
                                {
                                    if (unitsFiltered != null)
                                    {
                                        List<int> zonesid = new List<int> { zone.Id };
                                        List<int> unitsid = new List<int> { unitsFiltered.Id };
                                        var employee = new Employee
                                        {
                                            Card = card,
                                            ExtId = extId,
                                            DefaultUnitId = guidOrganization,
                                            Org = organization.Id,
                                            AllowedUnits = unitsid,
                                            AllowedZones = zonesid
                                        };
                                        _apiClient.TryPostEmployee(employee);
                                        NLogger.Log.Info("Send employee "+ employee.Card);
                                    }
                                    if (unitsFiltered == null)
                                    {
                                        List<int> zonesid = new List<int> { zone.Id };
                                        List<int> unitsid = new List<int> { 20 };
                                        var employee = new Employee
                                        {
                                            Card = card,
                                            ExtId = extId,
                                            DefaultUnitId = guidOrganization,
                                            Org = organization.Id,
                                            AllowedUnits = unitsid,
                                            AllowedZones = zonesid
                                        };
                                        _apiClient.TryPostEmployee(employee);
                                        NLogger.Log.Info("Send employee "+ employee.Card);
                                        var newOrgUnit = new OrgUnit
                                        {
                                            ExtKey = new Guid(GetServerGuid()),
                                            Org = organization.Id,
                                            Title = organization.Title
                                        };
                                        _apiClient.TryPostOrgUnit(newOrgUnit);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"{ex}");
            }
        }

        public static string GetIikoServerAddress()
        {
            try
            {
                var serverUrl = ServerSession.CurrentSession.ServerUrl;
                var address = serverUrl.Remove(serverUrl.ToString().Length - 5);
                return address;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a login from the server name by removing every non-word character and appending
        /// "Bio", so "Cafe #1" gives "Cafe1Bio". If the name is null or cannot be read, the
        /// exception is caught and null is returned.
        /// </summary>
        public static string CreateLogin()
        {
            try
            {
                var name = GetServerName();
                var rgx = new Regex(@"\W");
                var login = rgx.Replace(name,"");
                return login+"Bio";
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Draws one random byte at a time and maps it into the range 33 to 124 with byte % 92 +
        /// 33, keeping only letters and digits until ten are collected. For example, byte 200 gives
        /// 200 % 92 = 16 and 16 + 33 = 49, the digit '1', which is kept; byte 0 gives '!', which is
        /// dropped and redrawn.
        /// </summary>
        public static string CreatePassword()
        {
            var password = "";
            using (var rnd = RandomNumberGenerator.Create())
            {
                var buf = new byte[1];
                while (password.Length < 10)
                {
                    rnd.GetBytes(buf);
                    char c = (char)(33 + buf[0] % 92);
                    if (char.IsLetterOrDigit(c))
                        password += c;
                }
            }
            return password;
        }

        /// <summary>
        /// Returns 0 when the organization, or any access record for it, is missing. Otherwise it
        /// takes the user of the first access record for this organization and counts the records
        /// across all organizations that name that same user, so a user listed under three
        /// organizations yields 3. It relies on GetOrgInfo having left a client in _apiClient.
        /// </summary>
        public static int GetOrgAccess()
        {
            var org = GetOrgInfo();
            if (org == null)
            {
                return 0;
            }
            var orgAccess = _apiClient.GetOrgAccess();
            int queue = 0;
            var first = orgAccess.FirstOrDefault(x => x.Org == org.Id);
            if (first == null)
            {
                return 0;
            }
            foreach (var orgacc in orgAccess)
            {
                if (first.User == orgacc.User)
                {
                    queue++;
                }
            }
            return queue;
        }

        /// <summary>
        /// Logs the chain, standalone RMS and RMS flags for diagnostics but returns only whether
        /// the setup is a chain, and false if reading the setup throws.
        /// </summary>
        public static bool ChainOrRms()
        {
            try
            {
                var chain = CompanySetup.IsChain;
                var standaloneRms = CompanySetup.IsStandaloneRms;
                var rms = CompanySetup.IsRMS;
                NLogger.Log.Info($"Is RMS: {rms}");
                NLogger.Log.Info($"Is Chain: {chain}");
                NLogger.Log.Info($"Is StandaloneRms: {standaloneRms}");
                return chain;
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"Failed to check chain or rms {ex}");
                return false;
            }
        }

        /// <summary>
        /// Finds the biometric organization whose ExtId equals this server's guid, returning null
        /// when none matches or on any error; the address read first is only logged.
        /// </summary>
        public static Organization GetOrgInfo()
        {
            try
            {
                NLogger.Log.Info("GetOrgInfo: start");
                var currentIiko = GetIikoServerAddress();
                NLogger.Log.Info("GetOrgInfo: server address: " + currentIiko);
                _apiClient = new ApiClient(SettingsLoader.ServerAddress, 10000, "service.user", "PASSWORD_PLACEHOLDER");
                NLogger.Log.Info("GetOrgInfo: _apiClient created");
                // UpdateOrg starts by assigning a client built from SettingsLoader credentials to
                // _apiClient, so from here on that client, not the one created just above, is used
                // here and by later callers.
                UpdateOrg();
                NLogger.Log.Info("GetOrgInfo: UpdateOrg completed");
                var orgs = _apiClient.GetOrganization();
                NLogger.Log.Info("GetOrgInfo: orgs list collected");
                var guid = GetServerGuid();
                NLogger.Log.Info("GetOrgInfo: server guid: " + guid);

                foreach (var org in orgs)
                {
                    if (org.ExtId != null && org.ExtId == guid)
                    {
                        NLogger.Log.Info("GetOrgInfo: Org by ExtId " + org.ExtId + " found");
                        return org;
                    }
                }

                NLogger.Log.Info("GetOrgInfo: Org not found");
                return null;
            }
            catch (Exception ex)
            {
                NLogger.Log.Error(ex);
                return null;
            }
        }
        /// <summary>
        /// Reloads the settings, connects with the given credentials and returns the first server
        /// attached to any organization. Organizations are scanned in list order and the server
        /// list is fetched again for each one; null is returned when none is found or on any error.
        /// </summary>
        public static Server GetServerInfo(string login,string pass)
        {

            try
            {
                var currentIiko = GetIikoServerAddress();
                SettingsLoader.LoadConfig(false);
                _apiClient = new ApiClient(SettingsLoader.ServerAddress, 10000, login, pass);
                var orgs = _apiClient.GetOrganization();

                foreach (var org in orgs)
                {                  
                    var servers = _apiClient.GetServer();
                    var server = servers.FirstOrDefault(x => x.Org == org.Id);
                    if (server != null)
                    {
                        return server;
                    }
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Applies the same rule as GetServerGuid. When the admin user's responsibility text equals
        /// one of three fixed labels, the corporation's local name is returned; otherwise it
        /// returns the name of the department whose Id string equals the guid, or null if none
        /// does. There is no try block, so a missing admin user throws NullReferenceException to
        /// the caller.
        /// </summary>
        public static string GetServerName()
        {
            var guid = GetServerGuid();
            var departments = EntityManager.INSTANCE.GetAll<DepartmentEntity>();
            var service = EntityManager.INSTANCE.GetSingleton<Corporation>();
            var users = EntityManager.INSTANCE.GetAll<User>();
            var admin = users.FirstOrDefault(x => x.LoginName == "admin");
            if (admin.ResponsibilityDepartmentsText == "Все подразделения" || admin.ResponsibilityDepartmentsText=="All subdivisions" || admin.ResponsibilityDepartmentsText == "Visi padaliniai")
            {
                return service.NameLocal;
            }
            foreach (var department in departments)
            {
                if (department.Id.ToString()==guid)
                {
                    return department.Name;
                }
            }
            return null;
        }
        /// <summary>
        /// Identifies this server. When the admin user's responsibility text equals one of the
        /// three fixed labels, it returns the corporation Id; otherwise the Id of the first
        /// department whose name equals the admin's assigned-departments text, or null if none
        /// does. A missing admin user raises NullReferenceException, which is logged and turned
        /// into null.
        /// </summary>
        public static string GetServerGuid()
        {
            var departments = EntityManager.INSTANCE.GetAll<DepartmentEntity>();
            var users = EntityManager.INSTANCE.GetAll<User>();
            var service = EntityManager.INSTANCE.GetSingleton<Corporation>();
            try
            {
                var admin = users.FirstOrDefault(x => x.LoginName == "admin");
				var dep = admin.AssignedToDepartmentsText;
                if (admin.ResponsibilityDepartmentsText == "Все подразделения" || admin.ResponsibilityDepartmentsText=="All subdivisions" || admin.ResponsibilityDepartmentsText == "Visi padaliniai")
                {
                    return service.Id.ToString();
                }

                foreach (var department in departments)
                {
                    if (department.Name==dep)
                    {
                        return department.Id.ToString();
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                NLogger.Log.Info("no admin");
                NLogger.Log.Error(ex);
                return null;
            }
        }

        public static bool CheckServerReg()
        {
            try
            {
                UpdateOrg();
                var currentIiko = GetIikoServerAddress();
                _apiClient = new ApiClient(SettingsLoader.ServerAddress, 10000, "service.user", "PASSWORD_PLACEHOLDER");
                var orgs = _apiClient.GetOrganization();
                var extId = GetServerGuid();
                NLogger.Log.Info(currentIiko ?? "");

                foreach (var org in orgs)
                {
                    if (org.ExtId != null && org.ExtId == extId)
                    {
                        return true;
                    }
                }

                var servs = _apiClient.GetServer();
                var url = new Uri(currentIiko);

                foreach (var serv in servs)
                {
                    if ($"{serv.Addr}:{serv.Port}" == $"{url.Scheme}://{url.Host}:{url.Port}")
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static bool CheckServerIiko(string url)
        {
            var regex = @"^http(s)?://[\w-](?:[^\w\n-][\w-]|[\w-][^\w\n-]?[\w-])(?:[^\w\n-]?[\w-])*(/[\w- ./?%&=])?:+[0-9]+?/$";
            try
            {
                var regexResult = Regex.IsMatch(url, regex);
                if (regexResult)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Posts the login and password as JSON to the token endpoint with a 20-second timeout and
        /// returns the HTTP status; the response body is read but only its length is logged. A
        /// WebException carrying a response, such as an error status from the server, returns that
        /// status. One without a response, such as a timeout or unreachable host, returns NotFound,
        /// and other exception types are not caught.
        /// </summary>
        public static HttpStatusCode GetServerConnectionStatus(string login, string password)
        {
            try
            {
                NLogger.Log.Info("Trying GetServerConnectionStatus");
                string url = $"{SettingsLoader.ServerAddress}token/";
                string body = Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    loginName = login,
                    password = password
                });

                var request = (HttpWebRequest)WebRequest.Create(new Uri(url));
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Timeout = 20000;
                var data = System.Text.Encoding.UTF8.GetBytes(body);

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                NLogger.Log.Info("==============REQUEST INFO:=============");
                NLogger.Log.Info($"URL: {request.RequestUri}");
                NLogger.Log.Info($"Method: {request.Method}");
                NLogger.Log.Info($"Timeout: {request.Timeout}");
                NLogger.Log.Info($"ContentType: {request.ContentType}");
                NLogger.Log.Info("========================================");

                var response = (HttpWebResponse)request.GetResponse();
                var responseBody = new System.IO.StreamReader(response.GetResponseStream()).ReadToEnd();

                NLogger.Log.Info("==============RESPONSE INFO:=============");
                NLogger.Log.Info($"StatusCode: {response.StatusCode}");
                NLogger.Log.Info($"ResponseBody length: {responseBody.Length}");
                NLogger.Log.Info("========================================");

                return response.StatusCode;
            }
            catch (WebException ex)
            {
                NLogger.Log.Error("GetServerConnectionStatus failed\n" + ex.Message);
                var response = (HttpWebResponse)ex.Response;
                return response != null ? response.StatusCode : HttpStatusCode.NotFound;
            }
        }
        /// <summary>
        /// Organizations with PluginType 2 count as licensed without a check. Otherwise the module
        /// id is chosen by biometric type, and the result is true if any device license for this
        /// organization has that module and a Total above zero. GetOrgInfo runs before _apiClient
        /// is read, so a client is set, and it runs again for each license tested; if it returns
        /// null, NullReferenceException reaches the caller.
        /// </summary>
        public static bool CheckServerHasLicense(BiometricType biometricType)
        {
            if (GetOrgInfo().PluginType == 2)
            {
                return true;
            }
            var deviceLicenses = _apiClient.GetDeviceLicense();
            var moduleId = biometricType == BiometricType.Face ? "36029701" : "36050118";
            return deviceLicenses.Any(license =>
                    license.OrganizationId == GetOrgInfo().Id
                    && license.ModuleId == moduleId
                    && license.Total > 0);
        }
    }
}
