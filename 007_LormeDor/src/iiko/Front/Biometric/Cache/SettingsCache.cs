using System;
using System.Collections.Generic;
using LormeDor.Biometric.ApiClient.Models;

namespace LormeDor.iiko.Front.Biometric.Cache
{
    /// <summary>
    /// The ACS data the plugin works from: the face-scanner controllers, the employees who are cash-desk users and their
    /// fingerprints. Lists start empty.
    /// </summary>
    public class CacheData
    {
        public List<Controller> Controller { get; set; } = new List<Controller>();
        public List<Employee> Employees { get; set; } = new List<Employee>();
        public List<FingerprintModel> Fingerprint { get; set; } = new List<FingerprintModel>();
    }

    /// <summary>
    /// In-memory holder of the ACS data; BiometricApiClient replaces each list after a load.
    /// </summary>
    public class SettingsCache : IDisposable
    {
        public CacheData Cache { get; } = new CacheData();

        public void SetDevices(List<Controller> controllers) => Cache.Controller = controllers;

        public void SetEmployees(List<Employee> employees) => Cache.Employees = employees;

        public void SetFingers(List<FingerprintModel> fingerprints) => Cache.Fingerprint = fingerprints;

        public void Dispose()
        {
            Cache.Controller = new List<Controller>();
            Cache.Employees = new List<Employee>();
            Cache.Fingerprint = new List<FingerprintModel>();
        }
    }

    /// <summary>
    /// A face scanner's connection settings: the JSON in Controller.ConnectionProperties.
    /// </summary>
    public class DeviceSetting
    {
        public string Ip { get; set; }
        public string Login { get; set; }
        public string Pass { get; set; }
    }
}
