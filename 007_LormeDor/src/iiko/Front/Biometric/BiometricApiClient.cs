/*
 * Connects the front plugin to a biometric server and to one face scanner. When SettingsLoader
 * publishes settings, InitBioApiClient builds the server client, finds the organization, loads
 * employees and fingerprints into a SettingsCache and hands that cache to GotClientSettings
 * subscribers. If either scanner option is on, it also syncs the device list and faces, logs into
 * the scanner and starts a one-minute ping timer. With the time-control option it also sets the
 * scanner clock and check-in/check-out buttons. Most methods share _apiClient, data,
 * scanerSettings and _controllerId, so UpdateDevicesSettings has to set _controllerId before
 * RenewFace uses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading;
using LormeDor.Biometric.ApiClient;
using LormeDor.Biometric.ApiClient.Models;
using LormeDor.Biometric.DeviceClient;
using LormeDor.Biometric.DeviceClient.Models;
using LormeDor.Biometric.External.FaceHelper;
using LormeDor.iiko.Front.Biometric.Cache;
using LormeDor.iiko.Front.Biometric.FaceScanner;
using LormeDor.iiko.Front.Biometric.Settings;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Controller = LormeDor.Biometric.ApiClient.Models.Controller;

namespace LormeDor.iiko.Front.Biometric
{
    /// <summary>
    /// Process-wide singleton that keeps server, cache and scanner in step; later public calls rely
    /// on state that InitBioApiClient has already set up.
    /// </summary>
    public class BiometricApiClient : IDisposable
    {
        /// <summary>
        /// Created eagerly when the type is first used, so the constructor's subscription to
        /// SettingsLoader.GotSettings is in place before settings are loaded.
        /// </summary>
        private static readonly BiometricApiClient _instance = new BiometricApiClient();
        private readonly SettingsCache _cache;
        private ApiClient _apiClient;
        /// <summary>
        /// Last DeviceSetting picked by GetDevice; RenewFace and PushFaceOnServer read it right
        /// after calling GetDevice instead of using its return value.
        /// </summary>
        private DeviceSetting scanerSettings;
        /// <summary>
        /// Settings from the last GotSettings event; PushFaceOnServer rebuilds the server client
        /// from it and the org-unit and employee code parse its GuidOrg.
        /// </summary>
        private SettingsData data;
        /// <summary>
        /// Static, so each new InitBioApiClient run replaces the reference with a new timer.
        /// </summary>
        private static Timer _syncTimer;
        /// <summary>
        /// Set once per initialization and used by SendEvent and CheckServerHasLicense to tag
        /// events and filter licenses.
        /// </summary>
        private static int _organizationId;
        /// <summary>
        /// Server id of the controller whose connection IP equals the configured scanner IP; the
        /// face download and upload calls use it.
        /// </summary>
        private Guid _controllerId;
        
        public static BiometricApiClient Instance => _instance;

        /// <summary>
        /// Subscribers get the cache after employees and fingerprints have been refreshed.
        /// </summary>
        public delegate void OnGotClientSettings(CacheData cache);
        public static event OnGotClientSettings GotClientSettings;
        
        /// <summary>
        /// These three values are read once, when the singleton is built, from the application
        /// settings; later changes are not seen through these fields.
        /// </summary>
        private readonly bool _scannerMain = Properties.Settings.Default.FaceScannerMain;
        private readonly bool _scannerСontrol = Properties.Settings.Default.FaceScannerTimeControl;
        private readonly string _scannerIp = Properties.Settings.Default.ScannerIp;
        
        /// <summary>
        /// Private so only the static instance exists; all work is put off until settings arrive
        /// through the event.
        /// </summary>
        private BiometricApiClient()
        {
            _cache = new SettingsCache();
            SettingsLoader.GotSettings += InitBioApiClient;
            PluginContext.Log.Info("[BiometricApiClient] Created");
        }

        /// <summary>
        /// Handler for SettingsLoader.GotSettings, and so it can run again each time settings are
        /// published. Any exception from the steps below ends in one catch that clears the cache,
        /// so a partly applied setup leaves no stale devices or employees behind.
        /// </summary>
        private void InitBioApiClient(SettingsData dataSettings)
        {
            try
            {
                PluginContext.Log.Info("[BiometricApiClient:InitBioApiClient] Initializing");
                
                data = dataSettings;
                _apiClient = new ApiClient(new Uri(data.ServerAddress), data.Timeout, data.Login, data.Pas);
                // If no organization has an ExtId equal to SettingsLoader.GuidOrg, FirstOrDefault
                // returns null and reading Id throws, which sends control to the catch below.
                _organizationId =
                    _apiClient.GetOrganization().FirstOrDefault(org => org.ExtId == SettingsLoader.GuidOrg).Id;

                // A failed license update is only logged; initialization goes on.
                if (_apiClient.TryUpdateLicenses(_organizationId))
                {
                    PluginContext.Log.Info("[BiometricApiClient:InitBioApiClient] Licenses count updated from iiko");
                }
                else
                {
                    PluginContext.Log.Error("[BiometricApiClient:InitBioApiClient] Failed to update Licenses count from iiko");
                }

                // Refreshes employees and fingerprints only. The event fires before
                // UpdateDevicesSettings, so the device part of the cache has not been refreshed
                // yet in this call.
                var cacheData = GetSettings();
                GotClientSettings?.Invoke(cacheData);

                
                if ( _scannerСontrol || _scannerMain)
                {
                    // This must run before GetDevice, because GetDevice reads the controller list
                    // that RenewDevices puts into the cache. With an empty cache, GetDevice
                    // returns null and the login below is skipped.
                    UpdateDevicesSettings();
                    // The single-argument Timer constructor creates a stopped timer; Change starts
                    // it with its first tick after 60,000 ms and then every 60,000 ms on a
                    // thread-pool thread.
                    _syncTimer = new Timer(state =>
                    {
                        Sync();
                    });
                    _syncTimer.Change(60000, 60000);
                    
                    var settingDev = GetDevice();
                    if (settingDev == null)
                    {
                        PluginContext.Log.Error("[BiometricApiClient:InitBioApiClient] No controller matches the configured scanner IP");
                        return;
                    }
                    PluginContext.Log.Info("GetDevice status "+settingDev.Ip + " " +settingDev.Login);
                    // ScannerWorker gets its own login plus the cache built above; its status is
                    // only logged.
                    var statusLog = ScannerWorker.Instance.Login(settingDev.Ip, settingDev.Login, settingDev.Pass, cacheData);
                    PluginContext.Log.Info(String.Format("Scanner login status: {0}", statusLog));
                    // A separate device client with the same credentials, used for the clock and
                    // attendance setup below.
                    var dClient = new Client(settingDev.Ip, settingDev.Login, settingDev.Pass);

                    if (_scannerСontrol)
                    {
                        var resultSync = dClient.SyncTime();
                        PluginContext.Log.Info(String.Format("SyncTime status: {0}", resultSync));
                        var resuletSettingScan = dClient.ScanerSettings();
                        PluginContext.Log.Info(String.Format("ScanerSettings status: {0}", resuletSettingScan));
                        // Turns on the scanner's check-in attendance button, with a label taken
                        // from the resources.
                        SetAttendanceStatus checkInStatus = new SetAttendanceStatus()
                        {
                            Attendance = new Attendance
                            {
                                Enable = true,
                                AttendanceStatus = "checkIn",
                                Label = Properties.Resources.AttendanceOpenWithScanner
                            }
                        };
                        var checkInResult = dClient.CheckInConfiguration(checkInStatus);
                        PluginContext.Log.Info(
                            String.Format("CheckInConfiguration checkIn status: {0}, body {1}", checkInResult,
                                JsonConvert.SerializeObject(checkInStatus)));

                        // Turns on the matching check-out button; both results are only logged, so
                        // a refused setting does not stop initialization.
                        SetAttendanceStatus checkInOutStatus = new SetAttendanceStatus()
                        {
                            Attendance = new Attendance
                            {
                                Enable = true,
                                AttendanceStatus = "checkOut",
                                Label = Properties.Resources.CloseBtnTitle
                            }
                        };
                        var checkInOutResult = dClient.CheckInConfiguration(checkInOutStatus);
                        PluginContext.Log.Info(
                            String.Format("CheckInConfiguration checkOut status: {0}, body {1}", checkInOutResult,
                                JsonConvert.SerializeObject(checkInOutStatus)));
                    }
                }   
            }
            catch (Exception e)
            {
                // Any failure here is logged, sent to Sentry and shown to the user, after which
                // ResetSettings empties the cache.
                PluginContext.Log.Error("InitBioApiClient: loaded settings might be incorrect" + $"{e}");
                SentryProvider.Capture(e);
                PluginContext.Operations.AddErrorMessage("Settings might be incorrect!", "Biometric");
                ResetSettings();
            }
         
        }

        /// <summary>
        /// Timer callback that checks whether the scanner is reachable. It reads the controller
        /// list from the cache, so it follows whatever the last RenewDevices stored.
        /// </summary>
        private void Sync()
        {
            try
            {

                // If no cached controller matches the configured IP, GetDevice returns null and
                // reading its fields throws; the catch then reports the scanner as offline, the
                // same as a failed ping.
                var setting = GetDevice();
                
                var d = new Client(setting.Ip, setting.Login, setting.Pass);
                // A false ping result and an exception lead to the same user message, so the user
                // sees no difference between the two.
                var status =d.PingScanner(); 
                if (!status)
                {
                    PluginContext.Operations.AddErrorMessage(Properties.Resources.ScannerOffline ?? "", "Biometric");
                    PluginContext.Log.Error(Properties.Resources.ScannerOffline ?? "");
                }

            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage(Properties.Resources.ScannerOffline ?? "", "Biometric");
                PluginContext.Log.Error($"{Properties.Resources.ScannerOffline}: {e}");
            }
        }

        /// <summary>
        /// Refreshes employee data, then returns the shared cache object itself, not a copy made
        /// here.
        /// </summary>
        private CacheData GetSettings()
        {
            RenewEmployees();
            return _cache.Cache;
        }
        
        /// <summary>
        /// Resolves _controllerId, then refreshes devices and faces in that order, because
        /// RenewFace needs both the controller id and the cached controller list read by GetDevice.
        /// </summary>
        public CacheData UpdateDevicesSettings()
        {
            PluginContext.Log.Info($"UpdateDevicesSettings");
            var controller = _apiClient.GetControllers();
            foreach (var n in controller)
            {
                // ConnectionProperties holds the device's JSON connection data; it is turned back
                // into a DeviceSetting only to compare its Ip.
                var body = JsonConvert.DeserializeObject<DeviceSetting>(Convert.ToString(n.ConnectionProperties));
                // When several controllers share the IP, the last one in the list wins; when none
                // match, _controllerId keeps the value it already had.
                if  (Properties.Settings.Default.ScannerIp == body.Ip)
                {
                    _controllerId = n.ControllerId;
                    PluginContext.Log.Info($"[BiometricApiClient:InitBioApiClient] controller uuid {_controllerId}");
                }
            }
            
            RenewDevices();
            RenewFace();
            return _cache.Cache;
        }
        
        /// <summary>
        /// Stores in the cache only the controllers that belong to the org unit of the configured
        /// organization.
        /// </summary>
        private void RenewDevices()
        {
            try
            {
                var orgDevices = new List<Controller>();
                var controller = _apiClient.GetControllers();
                // The organization list is fetched again here and is not taken from
                // _organizationId.
                var organizations = _apiClient.GetOrganization();
                
                foreach(var organization in organizations) {
                    if (SettingsLoader.GuidOrg == organization.ExtId){
                        
                            var officeList = _apiClient.GetOrgUnit();
                            var getOrg = officeList.FirstOrDefault(x => x.Org == organization.Id);

                            // When the organization has no org unit yet, one is created, keyed by
                            // the configured org GUID, and the list is fetched again to learn the
                            // id the server gave it.
                            if (getOrg == null)
                            {
                                var orgUnit = new OrgUnit()
                                {
                                    ExtKey = new Guid( data.GuidOrg ),
                                    Org = organization.Id,
                                    Title = organization.Title
                                };
                                _apiClient.TryPostOrgUnit(orgUnit);
                                getOrg = _apiClient.GetOrgUnit().FirstOrDefault(x => x.Org == organization.Id);
                            }
                            
                            // For example, with controllers in units 3, 4 and 3 and getOrg.Id
                            // equal to 3, the first and third are kept.
                            foreach (var t in controller)
                            {
                                if (t.OrgUnit == getOrg.Id)
                                {
                                    orgDevices.Add(t);
                                }
                            }
                    }
                }
                // The cache is replaced only on success. Only WebException is caught here, so
                // other errors reach the caller (InitBioApiClient's catch, when called from
                // there).
                _cache.SetDevices(orgDevices);
            }
            catch (WebException e)
            {
                PluginContext.Operations.AddErrorMessage(Properties.Resources.NoConection, "Biometric");
                PluginContext.Log.Error("Can't get devices from server", e);
            }
        }
        
        /// <summary>
        /// Builds the employee and fingerprint lists for the cache, limited to people who exist as
        /// front users.
        /// </summary>
        private void RenewEmployees()
        {
            try
            {
                var employee = _apiClient.GetEmployee();
                var fingerprints = _apiClient.GetFingerprint();
                var users = PluginContext.Operations.GetUsers();
                
                var emplTrueId = new List<Employee>();
                var ownedFingerprints = new List<FingerprintModel>();
                
                PluginContext.Log
                    .Info($" fingers : {fingerprints.Count}");
                PluginContext.Log
                    .Info($"emp: {employee.Count}");
                
                // Keeps a server employee only if its ExtId equals the Id of a front user.
                foreach (var emp in employee)
                {
                    var iiko = users.FirstOrDefault(ie => ie.Id == emp.ExtId);
                    if (iiko != null)
                    {
                        emplTrueId.Add(emp);
                    }
                }
                
                
                // Keeps fingerprints whose Owner is the Id of a kept employee. For example, kept
                // employees {5} and fingerprint owners 5, 7, 5 give two kept fingerprints.
                foreach (var finger in fingerprints)
                {
                    var listsOfWorkersIds = emplTrueId.Select(id => id.Id).ToList();
                    for (var i = 0; i < listsOfWorkersIds.Count; i++)
                    {
                        if (finger.Owner == listsOfWorkersIds[i])
                        {
                            ownedFingerprints.Add(finger);
                        }
                    }
                }
                // On any exception, neither list is written, so the cache keeps its earlier
                // employees and fingerprints.
                _cache.SetFingers(ownedFingerprints);
                _cache.SetEmployees(emplTrueId);
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage(Properties.Resources.NoConection, "Biometric");
                PluginContext.Log.Error($"Can't get fingerprints from server.\n{e}");
                SentryProvider.Capture(e);
            }
        }

        /// <summary>
        /// Two-way face sync for the scanner. PushFaceOnServer first uploads faces that exist only
        /// on the device. Then every server face for this controller leads to a user and card being
        /// created on the device, and any employee whose face is missing from the device library is
        /// sent the stored image.
        /// </summary>
        private void RenewFace()
        {
            try
            {
               
                // Called for its side effect of setting scanerSettings; its return value is not
                // used.
                GetDevice();
                PushFaceOnServer();
                var employee = _apiClient.GetEmployee();
                if (scanerSettings != null)
                {
                    
                    var uClient = new Client(scanerSettings.Ip, scanerSettings.Login, scanerSettings.Pass);
                    // Faces stored on the server for this controller; entries are removed from
                    // this local list as they are uploaded below.
                    var faceOnServer = _apiClient.GetFace(_controllerId);
                    
                    PluginContext.Log.Info($"!!!take license for controller {_controllerId}");
                    
                    // Device user search, first page only, with at most 1500 results starting at
                    // position 0.
                    var search = new SearchEmp()
                    {
                        UserInfoSearchCond = new UserInfoSearchCond
                        {
                            SearchID = Guid.NewGuid().ToString(),
                            MaxResults = 1500,
                            SearchResultPosition = 0
                        }
                    };
                    PluginContext.Log.Info($"Count sync {faceOnServer.Count}");
                    // Creates device users and cards for every owner of a server face before the
                    // search below, so those users can be found there.
                    SendEmployee(faceOnServer, employee, uClient);
                    var result = uClient.SearchEmployee(search);
                    foreach (var emp in employee)
                    {
                        foreach (var searchEmployee in result.UserInfoSearch.UserInfo)
                        {
                            // The employee's Card is used as the device EmployeeNo, as the face id
                            // (FPID) and as the key for encrypting and decrypting the stored
                            // image.
                            if(searchEmployee.EmployeeNo == emp.Card)
                            {
                                var img = new Img()
                                {
                                    SearchResultPosition = 0,
                                    MaxResults = 30,
                                    FaceLibType = "blackFD",
                                    FDID = "1",
                                    FPID = emp.Card
                                };
                                var getImg = uClient.GetImg(img);
                                // A null MatchList means the device has no face for this FPID in
                                // library "1", so the server image is needed.
                                if (getImg.MatchList == null)
                                {
                                    var getFace = faceOnServer.FirstOrDefault(f => f.Owner == emp.Id);
                                    if (getFace != null)
                                    {
                                        // Face images are stored encrypted on the server with the
                                        // employee's card as key, the same key PushFaceOnServer
                                        // uses when encrypting.
                                        var faceBase64 = HelperScaner.DecryptString(getFace.FaceImg, emp.Card);
                                        var putFace = new PutFace()
                                        {
                                            FaceLibType = "blackFD",
                                            FDID = "1",
                                            FPID = emp.Card
                                        };
                                        var jsonMsg = JsonConvert.SerializeObject(putFace);
                                        uClient.SendEmployeeFace(faceBase64, jsonMsg);
                                        // Removing the face stops it being uploaded a second time
                                        // if another employee also matches this device user.
                                        faceOnServer.Remove(getFace);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Can't get fingerprints from server.\n{e}");
                SentryProvider.Capture(e);
            }
        }
        
        /// <summary>
        /// Searches the cached controllers for one whose connection IP equals the configured
        /// scanner IP. It returns it, stores it in scanerSettings, and returns null when there is
        /// no match or when parsing fails.
        /// </summary>
        public DeviceSetting GetDevice()
        {
            try
            {
                var controller = _cache.Cache.Controller;
                // scanerSettings is reset before the search, so a setting matched by an earlier
                // call does not carry over.
                scanerSettings = new DeviceSetting();

                foreach (var t in controller)
                {
                    string json = Convert.ToString(t.ConnectionProperties);
                    var body = JsonConvert.DeserializeObject<DeviceSetting>(json);
                    if (_scannerIp == body.Ip)
                    {
                        scanerSettings = body;
                        return scanerSettings;
                    }
                }
                PluginContext.Log.Info("Controller null");
                return null;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                return null;
            }
           
        }

        /// <summary>
        /// Uploads faces captured on the scanner to the server, creating the server employee first
        /// when needed. Any exception stops the whole pass at the device user that caused it.
        /// </summary>
        private void PushFaceOnServer()
        {
            try
            {
                PluginContext.Log.Info($"PushFaceOnServer");
                GetDevice();
                if (scanerSettings != null)
                {
                    var search = new SearchEmp()
                    {
                        UserInfoSearchCond = new UserInfoSearchCond
                        {
                            SearchID = Guid.NewGuid().ToString(),
                            MaxResults = 1500,
                            SearchResultPosition = 0
                        }
                    };
                    var uClient = new Client(scanerSettings.Ip, scanerSettings.Login, scanerSettings.Pass);
                    var result = uClient.SearchEmployee(search);
                    // Each device user is checked against face library "1" using its EmployeeNo as
                    // FPID.
                    foreach (var empl in result.UserInfoSearch.UserInfo)
                    {
                        var img = new Img()
                        {
                            SearchResultPosition = 0,
                            MaxResults = 30,
                            FaceLibType = "blackFD",
                            FDID = "1",
                            FPID = empl.EmployeeNo
                        };
                        var getImg = uClient.GetImg(img);

                        if (getImg != null)
                        {
                            _apiClient = new ApiClient(new Uri(data.ServerAddress), data.Timeout, data.Login, data.Pas);
                            var faceOnServer = _apiClient.GetFace(_controllerId);
                            var employees = _apiClient.GetEmployee();
                            var employeeOnServer = employees.FirstOrDefault(e => e.Card == empl.EmployeeNo);
                            var pushEmployeeStatus = true;

                            // A device user without a server employee is created from the front
                            // user with the same card; when that fails, the face is skipped.
                            if (employeeOnServer == null)
                            {
                                pushEmployeeStatus = PushEmployeeOnServer(empl);
                            }

                            if (pushEmployeeStatus)
                            {
                                // Employees are fetched again so that a newly created employee's
                                // server Id is available as the face Owner.
                                employees = _apiClient.GetEmployee();
                                employeeOnServer = employees.FirstOrDefault(e => e.Card == empl.EmployeeNo);
                                var getFace = faceOnServer.FirstOrDefault(x => x.Owner == employeeOnServer.Id);
                                if (getFace == null)
                                {
                                    // Only the first match is uploaded: its image is downloaded,
                                    // encrypted with the card, and sent with the device's model
                                    // data.
                                    if (getImg.MatchList != null)
                                    {
                                        var faceUrl = getImg.MatchList[0].FaceURL;
                                        var base64 = uClient.DownloadImg(faceUrl);
                                        var encryptBaseImg = HelperScaner.EncryptString(base64,
                                            employeeOnServer.Card);
                                        var putFaceOnServer = new FaceModel()
                                        {
                                            Face = getImg.MatchList[0].ModelData,
                                            Owner = employeeOnServer.Id,
                                            FaceImg = encryptBaseImg
                                        };
                                        PluginContext.Log.Info(
                                            "send face for employee card " + employeeOnServer.Card);
                                        var elements = _apiClient.TryPostFace(putFaceOnServer, _controllerId);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
           
        }
        
        
        /// <summary>
        /// Creates a server employee for a device user. It needs a front user with the same card
        /// and a zone of the configured organization, and returns true only after posting. It
        /// returns false when there is no such front user or zone, when the card already exists on
        /// the server, or on an exception.
        /// </summary>
        private bool PushEmployeeOnServer(UserInfoEmpl result)
        {
            try
            {
                var organizations = _apiClient.GetOrganization();
                var zones = _apiClient.GetZone();
                
                var users = PluginContext.Operations.GetUsers();
                var userIiko = users.FirstOrDefault(u => u.Card == result.EmployeeNo);
                if (userIiko != null)
                {
                    // The new employee gets the first zone of the configured organization and that
                    // organization's org unit as its only allowed zone and unit.
                    foreach (var organization in organizations)
                    {
                        if (SettingsLoader.GuidOrg == organization.ExtId)
                        {
                            foreach (var zone in zones)
                            {
                                if (organization.Id == zone.Org)
                                {
                                    var employees = _apiClient.GetEmployee();
                                    var sameCardEmployee = employees.FirstOrDefault(ch => ch.Card == userIiko.Card);
                                    PluginContext.Log
                                        .Info($"check {sameCardEmployee}");
                                    var officeList = _apiClient.GetOrgUnit();
                                    var getOrg = officeList.FirstOrDefault(x => x.Org == organization.Id);
                                    if (sameCardEmployee == null)
                                    {
                                        var zoneList = new List<int>() {zone.Id};
                                        var officeIdList = new List<int>() {getOrg.Id};
                                        var em = new Employee
                                        {
                                            Card = userIiko.Card,
                                            ExtId = userIiko.Id,
                                            DefaultUnitId = new Guid( data.GuidOrg ),
                                            Org = organization.Id,
                                            AllowedUnits = officeIdList,
                                            AllowedZones = zoneList,
                                        };
                                        _apiClient.TryPostEmployee(em);
                                        PluginContext.Log
                                            .Info("Send employee with card: " + em.Card);
                                        // True means the post was attempted; the result of
                                        // TryPostEmployee is not checked.
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                return false;
            }
        }

        /// <summary>
        /// Writes a device user and card for every server face whose owner is a known employee with
        /// a matching front user. Per-user failures stop the loop through the single catch.
        /// </summary>
        private void SendEmployee(List<FaceModel> faceOnServer, List<Employee> employees, Client deviceClient)
        {
            try
            {
                PluginContext.Log.Info($"Count after sync {faceOnServer.Count}");
                var isAcs = false;
                var maxTime = new DateTime(2037, 12, 31, 23, 59, 59);
                // For example, faces owned by ids 5 and 9 with employees 5 and 7 give one device
                // user, for employee 5.
                foreach (var face in faceOnServer)
                {
                    foreach (var empl in employees)
                    {
                        if (face.Owner == empl.Id)
                        {
                            var users = PluginContext.Operations.GetUsers();
                            var iiko = users.FirstOrDefault(x => x.Card == empl.Card);
                            if (iiko != null)
                            {
                                var roles = iiko.GetUserRoles();
                                // Front users holding a role named exactly "ACS" get local UI
                                // rights on the device; everyone else does not.
                                isAcs = roles.Any(r => r.Name == "ACS");

                                // The user is valid from now until the fixed maxTime and is
                                // allowed through door 1 with plan template "1".
                                var postEmpl = new LormeDor.Biometric.DeviceClient.Models.EmployeeJson
                                {
                                    UserInfo = new LormeDor.Biometric.DeviceClient.Models.UserInfo
                                    {
                                        EmployeeNo = empl.Card,
                                        Name = iiko.Name,
                                        LocalUIRight = isAcs,
                                        MaxOpenDoorTime = 0,
                                        Valid = new Valid
                                        {
                                            Enable = true,
                                            BeginTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                                            EndTime = maxTime,
                                            TimeType = "local"
                                        },
                                        DoorRight = "1",
                                        RightPlan = new[]
                                        {
                                            new RightPlan
                                            {
                                                DoorNo = 1,
                                                PlanTemplateNo = "1"
                                            }
                                        },
                                        UserType = "normal",
                                        Gender = "unknown",
                                        UserVerifyMode = ""
                                    }
                                };

                                var result = deviceClient.PostEmployee(postEmpl);

                                // The card is only posted after the device has accepted the user,
                                // because it refers to that user's EmployeeNo.
                                if (result == HttpStatusCode.OK)
                                {
                                    var card = new PostCard
                                    {
                                        CardInfo = new CardInfo
                                        {
                                            CardNo = empl.Card,
                                            EmployeeNo = empl.Card,
                                            CardType = "normalCard"
                                        }
                                    };
                                    var p = deviceClient.SendEmployeeCard(card);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }

        /// <summary>
        /// Records a biometric event for the configured organization; failures are logged and
        /// swallowed, so callers get no error signal.
        /// </summary>
        public void SendEvent(int ownerId, BiometricEventType eventType, BiometricType biometricType)
        {
            try
            {
                var biometricEvent = new BiometricEvent
                {
                    OwnerId = ownerId,
                    OrganizationId = _organizationId,
                    EventType = eventType,
                    BiometricType = biometricType
                };
                _apiClient.TryPostEvent(biometricEvent);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"[BiometricApiClient:SendEvent] Failed to send event: {e}");
            }
        }

        /// <summary>
        /// Returns whether the server holds a license with a positive Total for this organization
        /// and for the module that matches the biometric type.
        /// </summary>
        public bool CheckServerHasLicense(BiometricType biometricType)
        {
            // When the plugin's module id equals this fixed id, the server check is skipped and
            // the method returns true.
            var isFree = (int) BiometricPlugin.CurrentModuleId == 21016318;
            if(isFree) return true;
            var deviceLicenses = _apiClient.GetDeviceLicense();
            var moduleId = (biometricType == BiometricType.FaceRecognition
                    ? 36029701
                    : 36050118)
                .ToString();
            // A null license list is treated as having no license, with a hint that the network
            // may be down.
            if (deviceLicenses == null)
            {
                PluginContext.Log.Info(
                    "[BiometricApiClient:CheckServerHasLicense] Failed to get device license, check internet connection!");
                return false;
            }

            return deviceLicenses.Any(license => license.OrganizationId == _organizationId && license.ModuleId == moduleId && license.Total > 0);
        }

        /// <summary>
        /// Replaces all three cached lists with empty ones; InitBioApiClient calls this after a
        /// failed initialization.
        /// </summary>
        public void ResetSettings()
        {
            _cache.SetDevices(new List<Controller>());
            _cache.SetEmployees(new List<Employee>());
            _cache.SetFingers(new List<FingerprintModel>());
        }

        /// <summary>
        /// Disposes only the cache.
        /// </summary>
        public void Dispose()
        {
            _cache?.Dispose();
        }
    }
}
