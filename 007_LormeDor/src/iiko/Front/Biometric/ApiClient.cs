/*
 * Serves devices, employees and fingerprints from a biometric server and falls back to a local
 * JSON cache. The constructor tries to fetch employees with fingerprints and devices and write
 * them to biometricCache.json in the plugin's data directory. If that fails it reads the file, and
 * if that also fails it starts with empty lists. Each getter calls the server until the first
 * WebException; after that WasLostConnection stays set and every later call on this instance
 * answers from the in-memory cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using LormeDor.Biometric.ApiClient;
using LormeDor.Biometric.ApiClient.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.V4;

namespace LormeDor.iiko.Front.Biometric
{
    /// <summary>
    /// Implements IAPIClient over the real ApiClient; the cache is filled only during construction,
    /// so offline answers reflect the data available at that moment.
    /// </summary>
    internal class ApiClientMock : IAPIClient
    {
        #region PrivateFields
        CacheBase cache;
        /// <summary>
        /// Set only after the constructor's file load succeeds; LoadCache returns early while it is
        /// true.
        /// </summary>
        bool IsCacheLoaded;
        /// <summary>
        /// Once set to true it is never cleared in this class, so the server is not tried again.
        /// </summary>
        bool WasLostConnection;
        LormeDor.Biometric.ApiClient.ApiClient apiClient;

        readonly string cacheFilePath;
        #endregion

        public ApiClientMock(string serverAddress, int timeout = 10000)
        {
            apiClient = new LormeDor.Biometric.ApiClient.ApiClient(serverAddress, timeout);
                                
            IsCacheLoaded = false;
            WasLostConnection = false;

            // The cache file sits in the plugin data directory supplied by
            // PluginContext.Integration.
            cacheFilePath = System.IO.Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "biometricCache.json");

            if (TryToLoadData())
            {
                // TryToLoadData has already saved the cache, so this writes the same data a second
                // time.
                SaveCache();
            }
            else
            {
                // A readable file sets IsCacheLoaded; without one, empty lists keep the later
                // fallbacks from failing on null.
                if (TryToLoadCache())
                    IsCacheLoaded = true;
                else
                    cache = new CacheBase { Devices = new List<DeviceModel>(), Employees = new List<EmployeeModel>() };
            }

            PluginContext.Log.Info("Api Client Mock Created");
        }

        public LormeDor.Biometric.ApiClient.ApiClient GetApiClient() => apiClient;

        public List<DeviceModel> GetDevices()
        {
            PluginContext.Log.Info("GetDevices() Invoked");

            try
            {
                // Only a WebException switches this instance to the cache; any other exception
                // reaches the caller.
                if (!WasLostConnection)
                    return apiClient.GetDevices();
                else
                    return cache.Devices;
            }
            catch (WebException e)
            {
                WasLostConnection = true;
                // If neither the server nor the cache file loaded at start-up, cache holds empty
                // lists.
                return cache.Devices;
            }
        }

        public List<EmployeeModelGet> GetEmployees()
        {
            PluginContext.Log.Info("GetEmployees() Invoked");

            try
            {
                if (!WasLostConnection)
                    return apiClient.GetEmployees();
                else
                    return ToEmployeeGetModels(cache.Employees);
            }
            catch (WebException e)
            {
                WasLostConnection = true;
                return ToEmployeeGetModels(cache.Employees);
            }
        }

        public List<EmployeeModel> GetEmployeesWithFingerprints()
        {
            PluginContext.Log.Info("GetEmployeesWithFingerprints() Invoked");

            try
            {
                if (!WasLostConnection)
                {
                    var g = apiClient.GetEmployeesWithFingerprints();
                    // Logs the id of every fingerprint of every employee before returning the
                    // list.
                    foreach (var fp in g.SelectMany(x => x.fingers))
                    {
                        PluginContext.Log.Info("PRINT:" + fp.id);
                    }
                    return g;
                }
                else
                    return cache.Employees;
            }
            catch (WebException e)
            {
                WasLostConnection = true;
                return cache.Employees;
            }
        }

        public List<FingerprintModel> GetFingerprints()
        {
            PluginContext.Log.Info("GetFingerprints() Invoked");

            try
            {
                if (!WasLostConnection)
                    return apiClient.GetFingerprints();
                else
                {
                    // Offline fingerprints are rebuilt by flattening the fingers list of every
                    // cached employee.
                    var fingers = new List<FingerprintModel>();
                    foreach (var e in cache.Employees)
                        foreach (var fp in e.fingers)
                            fingers.Add(fp);
                    return fingers;
                }
            }
            catch (WebException)
            {
                WasLostConnection = true;
                var fingers = new List<FingerprintModel>();
                foreach (var e in cache.Employees)
                    foreach (var fp in e.fingers)
                        fingers.Add(fp);
                return fingers;
            }
        }

        private void LoadCache()
        {
            if (IsCacheLoaded)
                return;
            try
            {
                using (StreamReader sr = new StreamReader(new System.IO.FileStream(cacheFilePath,
                    System.IO.FileMode.Open,
                    System.IO.FileAccess.Read)))
                {
                    String json = sr.ReadToEnd();
                    // This local variable shadows the field, and it replaces this.cache only after
                    // deserialization and the count log both succeed.
                    var cache = JsonConvert.DeserializeObject<CacheBase>(json);
                    PluginContext.Log.Info($"DEVICES COUNT:{cache.Devices.Count}");
                    this.cache = cache;
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                PluginContext.Log.Info($"Cache file not found!{'\n'}File path: {cacheFilePath}");
                // The exception is rethrown after logging so that TryToLoadCache reports failure;
                // other errors propagate the same way.
                throw;
            }
        }

        private void SaveCache()
        {
            string json = JsonConvert.SerializeObject(cache);
            // FileMode.Create truncates an existing file, so each save overwrites the previous
            // cache.
            using (StreamWriter sw = new StreamWriter(new System.IO.FileStream(cacheFilePath,
                    System.IO.FileMode.Create,
                    System.IO.FileAccess.Write)))
            {
                sw.Write(json);
            }
            PluginContext.Log.Info("Cache file created");
        }

        private bool TryToLoadData()
        {
            bool success = false;
            try
            {
                // cache is replaced before the server calls, so if the second call fails it may
                // hold employees with null Devices until the constructor's fallback replaces it.
                cache = new CacheBase();
                cache.Employees = apiClient.GetEmployeesWithFingerprints();
                cache.Devices = apiClient.GetDevices();
                success = true;
                // success is already true at this point, so an exception while writing the file is
                // caught and logged but the method still returns true.
                SaveCache();
            }
            catch
            {
                // The bare catch turns any failure, not only a network error, into a false result.
                PluginContext.Log.Info("Failed to init data");
            }
            return success;
        }

        private bool TryToLoadCache()
        {
            bool success = false;
            try
            {
                LoadCache();
                success = true;
            }
            catch(Exception e)
            {
                PluginContext.Log.Error("Failed to load cache \n " + e.Message + " \n " + e.StackTrace);
            }           

            return success;
        }

        private List<EmployeeModelGet> ToEmployeeGetModels(List<EmployeeModel> employees)
        {
            // Each EmployeeModel is added as an EmployeeModelGet, relying on the conversion
            // between the two model types.
            var result = new List<EmployeeModelGet>(employees.Count);

            foreach (var e in employees)
            {
                result.Add(e);
            }

            return result;
        }
    }

    /// <summary>
    /// Shape written to and read from the cache file with Newtonsoft.Json: one Devices list and one
    /// Employees list.
    /// </summary>
    [Serializable]
    class CacheBase
    {
        public List<DeviceModel> Devices { get; set; }
        public List<EmployeeModel> Employees { get; set; }
    }   
}
