/*
 * Holds device and employee lists together; both start as empty lists rather than null.
 */
using System.Collections.Generic;
using LormeDor.Biometric.ApiClient.Models;

namespace LormeDor.iiko.Front.Biometric.Cache
{
    public class SettingsData
    {
        public List<DeviceModel> Devices { get; set; } = new List<DeviceModel>();
        public List<EmployeeModel> Employees { get; set; } = new List<EmployeeModel>();
    }
}
