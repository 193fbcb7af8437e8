using System;
using System.Collections.Generic;
using LormeDor.Biometric.ApiClient.Models;
using LormeDor.iiko.Front.Biometric.Cache;
using LormeDor.iiko.Front.Biometric.Settings;
using Resto.Front.Api;
using ZKFPEngXControl;

namespace LormeDor.iiko.Front.Biometric
{
    /// <summary>
    /// The rest of the fingerprint listener: it starts the reader, puts the ACS templates of the cash-desk users into the
    /// reader's 1:N cache whenever the ACS data are loaded, and raises EmployeeCardRolled for the employee whose finger
    /// was recognised (ZK_OnCapture).
    /// </summary>
    partial class FingerprintListener
    {
        private static FingerprintListener _instance;
        private static readonly object _locker = new object();
        private List<FingerprintModel> _fingers = new List<FingerprintModel>();

        public delegate void OnEmployeeCardRolled(Employee employee, BiometricType biometricType);
        public static event OnEmployeeCardRolled EmployeeCardRolled;

        /// <summary>
        /// The lock ensures that only one listener and one reader engine are created, even on
        /// concurrent first access.
        /// </summary>
        public static FingerprintListener Instance
        {
            get
            {
                lock (_locker)
                    return _instance ?? (_instance = new FingerprintListener());
            }
        }

        private FingerprintListener()
        {
            _employees = new List<Employee>();
            _ZK = new ZKFPEngX();
            _ZK.OnCapture += ZK_OnCapture;
            // The InitEngine result is only logged; the cache is created whatever it returned.
            PluginContext.Log.Info($"[FingerprintListener] reader started: {_ZK.InitEngine()}");
            _zkDBHandle = _ZK.CreateFPCacheDB();
            // currentEmployee is read when the event fires, not when it is subscribed.
            FingerRolled += (sender, e) => EmployeeCardRolled?.Invoke(currentEmployee, BiometricType.Finger);
            BiometricApiClient.GotClientSettings += LoadTemplates;
        }

        private void LoadTemplates(CacheData cache)
        {
            // The new cache is filled completely before the old one is freed, so the swap replaces
            // the old templates instead of merging with them. finger.Id is the template id, so a
            // match yields a FingerprintModel Id.
            var handle = _ZK.CreateFPCacheDB();
            foreach (var finger in cache.Fingerprint)
                _ZK.AddRegTemplateStrToFPCacheDB(handle, finger.Id, finger.Fingerprint);
            _ZK.FreeFPCacheDB(_zkDBHandle);
            _zkDBHandle = handle;
            _fingers = cache.Fingerprint;
            _employees = cache.Employees;
            // Read on every load, so a new threshold applies from the next load.
            _threshold = SettingsLoader.Threshold;
            PluginContext.Log.Info($"[FingerprintListener] {_fingers.Count} fingerprints of {_employees.Count} employees loaded");
        }

        public void Dispose()
        {
            // Unhooked before the engine is freed, so no load or capture reaches a freed cache.
            BiometricApiClient.GotClientSettings -= LoadTemplates;
            _ZK.OnCapture -= ZK_OnCapture;
            _ZK.FreeFPCacheDB(_zkDBHandle);
            _ZK.EndEngine();
            // Cleared, so the next Instance builds a new listener.
            lock (_locker)
                _instance = null;
        }
    }
}
