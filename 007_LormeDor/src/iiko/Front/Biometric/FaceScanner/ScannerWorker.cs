/*
 * Connects to a face scanner, skips the events it already holds and then polls it every second for
 * new access events. Login builds the client, pages through the stored events to find the newest
 * serial number, then starts a timer that runs Poll. Poll reads events after that serial, matches
 * each person to a cached employee by card, records the attendance status and raises
 * EmployeeCardRolled. Both methods take _locker, and GetAcsEventFromScanner reads the recorded
 * statuses under a separate lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LormeDor.Biometric.ApiClient.Models;
using LormeDor.Biometric.DeviceClient;
using LormeDor.Biometric.DeviceClient.Models;
using LormeDor.iiko.Front.Biometric.Cache;
using Resto.Front.Api;

namespace LormeDor.iiko.Front.Biometric.FaceScanner
{
    /// <summary>
    /// Logged in to the face scanner, reads its access events every second and raises EmployeeCardRolled for each
    /// recognised person who is a cached ACS employee (the scanner's employee number is the card). The button the person
    /// pressed on the scanner (checkIn/checkOut) tells entry from exit.
    /// </summary>
    public class ScannerWorker
    {
        private static readonly ScannerWorker _instance = new ScannerWorker();
        /// <summary>
        /// Maps an employee card to the AttendanceStatus of that card's latest matched event.
        /// </summary>
        private readonly Dictionary<string, string> _lastStatus = new Dictionary<string, string>();
        private readonly object _locker = new object();
        private Client _client;
        private CacheData _cache;
        private Timer _timer;
        private int _lastSerialNo;

        public static ScannerWorker Instance => _instance;

        public delegate void OnEmployeeCardRolled(Employee employee, BiometricType biometricType);
        public static event OnEmployeeCardRolled EmployeeCardRolled;

        /// <summary>True when the scanner answers; then its events are read from the newest one on.</summary>
        public bool Login(string ip, string login, string pass, CacheData cache)
        {
            lock (_locker)
            {
                _timer?.Dispose();
                _client = new Client(ip, login, pass);
                _cache = cache;
                if (!_client.PingScanner())
                    return false;
                _lastSerialNo = 0;
                // Pages of up to 30 are read until one comes back empty. If the pages end at
                // serials 30, 60 and 65, _lastSerialNo ends at 65, so none of these old events is
                // raised.
                for (List<AcsEventInfo> page; (page = Events(_lastSerialNo + 1)).Count > 0;)
                    _lastSerialNo = page.Max(e => e.SerialNo);
                _timer = new Timer(_ => Poll(), null, 1000, 1000);
                return true;
            }
        }

        /// <summary>True when the employee's last recognition was an entry (checkIn).</summary>
        public bool GetAcsEventFromScanner(Employee employee)
        {
            lock (_lastStatus)
                return _lastStatus.TryGetValue(employee.Card ?? "", out var status) && status == "checkIn";
        }

        private List<AcsEventInfo> Events(int from)
        {
            var search = new AcsEventSearch
            {
                AcsEventCond = new AcsEventCond { SearchID = Guid.NewGuid().ToString(), SearchResultPosition = 0, MaxResults = 30, BeginSerialNo = from }
            };
            // A null answer at any level gives an empty list, which also ends the loop in Login.
            return _client.GetAcsEvents(search)?.AcsEvent?.InfoList ?? new List<AcsEventInfo>();
        }

        private void Poll()
        {
            // TryEnter makes a tick that overlaps a running poll or Login return at once instead
            // of waiting.
            if (!Monitor.TryEnter(_locker))
                return;
            try
            {
                foreach (var info in Events(_lastSerialNo + 1).OrderBy(e => e.SerialNo))
                {
                    // The serial advances even for unmatched people, so they are not read again.
                    _lastSerialNo = Math.Max(_lastSerialNo, info.SerialNo);
                    var employee = _cache.Employees.FirstOrDefault(e => e.Card == info.EmployeeNoString);
                    if (employee == null)
                    {
                        PluginContext.Log.Info($"[ScannerWorker] person {info.EmployeeNoString} is no cash-desk employee");
                        continue;
                    }
                    // Locking only _lastStatus lets GetAcsEventFromScanner read it without waiting
                    // for the scanner request that Poll makes under _locker.
                    lock (_lastStatus)
                        _lastStatus[employee.Card] = info.AttendanceStatus;
                    PluginContext.Log.Info($"[ScannerWorker] {info.AttendanceStatus} of card {employee.Card}");
                    EmployeeCardRolled?.Invoke(employee, BiometricType.FaceScanner);
                }
            }
            catch (Exception e)
            {
                // _lastSerialNo keeps the events handled before the failure, and the next tick
                // resumes after them.
                PluginContext.Log.Error($"[ScannerWorker] events: {e.Message}");
            }
            finally
            {
                Monitor.Exit(_locker);
            }
        }
    }
}
