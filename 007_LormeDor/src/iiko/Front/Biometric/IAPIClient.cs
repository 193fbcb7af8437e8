/*
 * Contract for a client that reads employee, fingerprint and device lists from the biometric API
 * and exposes its underlying ApiClient.
 */
using LormeDor.Biometric.ApiClient;
using LormeDor.Biometric.ApiClient.Models;
using System.Collections.Generic;

namespace LormeDor.iiko.Front.Biometric
{
    internal interface IAPIClient
    {
        List<EmployeeModelGet> GetEmployees();
        List<EmployeeModel> GetEmployeesWithFingerprints();
        List<FingerprintModel> GetFingerprints();
        List<DeviceModel> GetDevices();
        ApiClient GetApiClient();
    }
}
