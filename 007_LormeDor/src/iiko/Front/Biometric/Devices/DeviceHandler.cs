/*
 * Keeps one process-wide handler that reacts to client settings from the biometric API. The static
 * constructor creates it, and the private constructor subscribes Resync to
 * BiometricApiClient.GotClientSettings. Each settings push stores the cache and scans its
 * controllers for the one whose IP equals the locally configured scanner IP, then logs in to that
 * device through ScannerWorker.
 */
using System;
using LormeDor.Biometric.ApiClient;
using LormeDor.Biometric.ApiClient.NewDTOs;
using LormeDor.Biometric.DeviceClient.Models;
using LormeDor.iiko.Front.Biometric.Cache;
using LormeDor.iiko.Front.Biometric.FaceScanner;
using LormeDor.iiko.Front.Biometric.Logging;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace LormeDor.iiko.Front.Biometric.Devices
{
    public class DeviceHandler : IDisposable
    {
        static NewApiClient _apiClient;
        /// <summary>
        /// Both field initializers run when the static constructor builds the instance, so
        /// PluginContext must already be usable the first time DeviceHandler is touched.
        /// </summary>
        private Guid _departmentId = PluginContext.Operations.GetHostRestaurant().DepartmentId;
        private readonly string _scannerIp = Properties.Settings.Default.ScannerIp;

        private CacheData _settings;
        private SerialQueue _queue;

        private DeviceHandler()
        {
            _queue = new SerialQueue();

            BiometricApiClient.GotClientSettings += Resync;
        }
        private static readonly DeviceHandler _instanse;

        public static DeviceHandler Instance
        {
            get { return _instanse; }
        }

        static DeviceHandler()
        {
            _instanse = new DeviceHandler();
        }
        /// <summary>
        /// The single try wraps the whole loop, so one controller whose properties fail to
        /// deserialize stops the scan of all later controllers. The error is logged and not
        /// rethrown.
        /// </summary>
        public void Resync(CacheData settings)
        {
            _settings = settings;

            try
            {
                var controllers = settings.Controller;

                foreach (var controller in controllers)
                {
                    // ConnectionProperties is turned into a string and then parsed as JSON into
                    // DeviceSetting, so its string form must be the device JSON.
                    string str = Convert.ToString(controller.ConnectionProperties);
                    PluginContext.Log.Info("value ConnectionProperties " + str);

                    var dv = JsonConvert.DeserializeObject<DeviceSetting>(str);
                    PluginContext.Log.Info("scanner ip " + dv.Ip);

                    
                    if (_scannerIp == dv.Ip)
                    {
                        var result = ScannerWorker.Login(dv.Ip, dv.Login, dv.Pass, _settings);
                        PluginContext.Log.Info(result.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("ex" + e.Message);
            }
        }

        public void Dispose()
        {
            _queue.Dispose();
        }
    }
}
