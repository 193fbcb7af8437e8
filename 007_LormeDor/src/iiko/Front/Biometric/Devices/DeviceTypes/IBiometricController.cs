/*
 * Declares the contract for a biometric device controller: connecting, reading error codes and
 * device users, pushing employee records, and reporting user authorizations through the
 * AuthHandler event.
 */
using System.Collections.Generic;
using LormeDor.iiko.Front.Biometric.Cache;
using LormeDor.iiko.Front.Biometric.Devices.Users;

namespace LormeDor.iiko.Front.Biometric.Devices.DeviceTypes
{
  public delegate void AuthHandler(UserAuthorizedEvent auth);

  interface IBiometricController
  {
    int Id { get; }
    bool Connect();
    void Disconnect();
    int GetLastError();
    List<UserInfo> GetUsers();

    void StartEventLog();

    void SyncEmployees(List<EmployeeModelExtended> employees);
    void UploadEmployee(EmployeeModelExtended employee);

    event AuthHandler GotAuthEvent;
  }
}
