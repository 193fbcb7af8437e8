/*
 * Drives one biometric controller over the network through a single zkemkeeper CZKEM handle, with
 * the address taken from the controller's JSON connection properties. SyncEmployees reads the
 * device's user table through GetUsers and GetUsersFromBuffer, deletes device users with no
 * matching employee, then uploads the missing ones. Each write goes through a wrapper that retries
 * the raw SDK call and logs the final status instead of throwing. Attendance callbacks turn device
 * timestamps into UserAuthorizedEvent objects and raise GotAuthEvent. Every call uses the one
 * handle opened by Connect and closed by Disconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using zkemkeeper;
using LormeDor.iiko.Front.Biometric.Devices.Users;
using LormeDor.iiko.Front.Biometric.Cache;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using LormeDor.iiko.Front.Biometric.Tools;
using LormeDor.Biometric.ApiClient.NewDTOs;

namespace LormeDor.iiko.Front.Biometric.Devices.DeviceTypes
{
    internal class SF100 : IBiometricController
    {
        /// <summary>
        /// Single SDK connection object shared by every method here; its state depends on Connect
        /// and Disconnect.
        /// </summary>
        private readonly CZKEM handle = new CZKEM();
        private Timer tickOnLog;
        private readonly int id;
        private readonly ControllerModelEnum controllermodel;
        private readonly string ip;
        private readonly string connection_properties;
        private readonly int port;
        private readonly int _retrys = 5;
        private CacheData _settings;
        /// <summary>
        /// Expects ConnectionProperties to be a JSON object with "ip" and "port" members, read
        /// through dynamic access and cast to string and int.
        /// </summary>
        public SF100(Controller model)
        {
            connection_properties = model.ConnectionProperties;
            dynamic req = JObject.Parse(connection_properties);
            ip = (string)req.ip;
            port = (int)req.port;
            id = (int)model.Id;
        }

        public int get_Id()
        {
            return id;
        }

        /// <summary>
        /// Connect_Net only reports true or false, so on failure the SDK error code is read and
        /// logged; nothing is thrown.
        /// </summary>
        public bool Connect()
        {
            var ConnectionStatus = handle.Connect_Net(ip, port);

            if (ConnectionStatus)
            {
                PluginContext.Log.Info("Connection success");
                return true;
            }
            
            PluginContext.Log.Info($"Connection Error: {GetLastError()}");
            
            return false;
        }

        /// <summary>
        /// Disposes the timer only if one was assigned, then closes the SDK connection.
        /// </summary>
        public void Disconnect()
        {
            tickOnLog?.Dispose();
            handle.Disconnect();
        }


        /// <summary>
        /// The SDK writes the code into the ref argument, so 0 is what comes back if it leaves the
        /// value untouched.
        /// </summary>
        public int GetLastError()
        {
            int idwErrorCode = 0;
            handle.GetLastError(ref idwErrorCode);
            return idwErrorCode;
        }


        /// <summary>
        /// Returns null, not an empty list, when the SDK read fails, so callers must tell "no
        /// users" apart from "read failed".
        /// </summary>
        public List<UserInfo> GetUsers()
        {
            PluginContext.Log.Info($"Getting Users from device {ip}:{port}");

            // A 1 MiB buffer for the whole "user" table; the "*" option asks for every field.
            var buffersize = 1 * 1024 * 1024;
            var arg = "user";
            var backupNumber = "";
            var buffer = "";
            var options = "*";
            var tmpFolder = "";
            var ret = handle.SSR_GetDeviceData(id, out buffer, buffersize, arg, options, backupNumber,
                tmpFolder);

            var userInfos = new List<UserInfo>();
            if (ret)
            { 
                userInfos = GetUsersFromBuffer(buffer);
                return userInfos;
            }

            else return null;
        }
        
        /// <summary>
        /// Works in three phases: match, delete leftovers, upload missing. All deletes run before
        /// any upload.
        /// </summary>
        public void SyncEmployees(List<EmployeeModelExtended> employees)
        {

            List<UserInfo> usersOnDevice = this.GetUsers();
            List<EmployeeModelExtended> needToBeUploaded = new List<EmployeeModelExtended>();

     

            // A failed read aborts the sync, so nothing is deleted on the strength of a device
            // list that could not be read.
            if (usersOnDevice == null)
            {
                PluginContext.Log.Info("Couldn`t get users from device");
                return;
            }
            foreach (var employee in employees)
            {
                // A device user matches only when both Pin and CardNumber agree with the
                // employee's Pin and Id.
                var user = usersOnDevice.FirstOrDefault(u => u.Pin == employee.Pin && u.CardNumber==employee.Id.ToString());
            

        
                if (user == null)
                {
                    
                    needToBeUploaded.Add(employee);

                }
                else
                {
                    // Removing each matched user leaves only unmatched device users in the list.
                    // For example, with device users A and B and employees A and C, B is deleted
                    // and C uploaded. A second employee that matches the same, already removed
                    // user counts as missing and is uploaded.
                    usersOnDevice.Remove(user);
                }
            }

            foreach (var user in usersOnDevice)
            {
                this.DeleteUser(user);
            }

            foreach (var employee in needToBeUploaded)
            {
                this.UploadEmployee(employee);
            }
        }

        /// <summary>
        /// The fingerprint templates come from _settings, not from the employee. If any template
        /// contains a space, the whole upload stops before the user record is written.
        /// </summary>
        public void UploadEmployee(EmployeeModelExtended employee)
        {
            foreach (var fp in this._settings.Fingerprint)
            {
                PluginContext.Log.Info($"Uploading Employee with Device Pin {employee.Pin}");
                if (fp.Fingerprint.Contains(' '))
                {
                    PluginContext.Log.Info("Employee has bad fingerprints, exiting upload");
                    return;
                }
            }


            // The user record is written first, then the privilege, then each finger template, all
            // keyed by the same UID.
            var user = new UserInfo(employee);
            this.SetUserData(user);
            this.SetUserPrivelege(user);
            foreach (var finger in this._settings.Fingerprint)
            {
                this.SetUserFinger(user, finger);
            }

        }


        public event AuthHandler GotAuthEvent;


        /// <summary>
        /// Strips NUL characters, then splits on newlines and skips the first line and the last
        /// element. For example, "hdr\nr1\nr2\n" gives four parts, so only r1 and r2 (i = 1..2) are
        /// parsed. Each row must have at least 12 comma-separated fields, because the SF100 mapping
        /// reads index 11.
        /// </summary>
        private List<UserInfo> GetUsersFromBuffer(string buffer)
        {
            var userInfos = new List<UserInfo>();

            var bufferSplitted = buffer.Replace("\0", string.Empty).Split('\n');
            string[] dataSplitted;

            for (int i = 1; i < bufferSplitted.Length - 1; i++)
            {
                dataSplitted = bufferSplitted[i].Split(',');
                UserInfo tmp = new UserInfo(dataSplitted, ControllerModelEnum.SF100);

                userInfos.Add(tmp);
            }
            
            PluginContext.Log.Info($"Got {userInfos.Count} users");
            return userInfos;
        }

        /// <summary>
        /// Calls SetData up to _retrys times, stopping at the first success; a failure after every
        /// try is only logged.
        /// </summary>
        private void SetUserData(UserInfo user)
        {
            var tries = this._retrys;
            var result = false;
            while (tries != 0)
            {
                result = SetData(user);
                if (result)
                {
                    break;
                }
                else
                {
                    tries--;
                }
            }
            PluginContext.Log.Info($"User Upload Status {result}");

        }

        /// <summary>
        /// Same retry pattern, applied to one finger template at a time.
        /// </summary>
        private void SetUserFinger(UserInfo user, EmployeeFingerprint finger)
        {
            var tries = this._retrys;
            var result = false;
            while (tries != 0)
            {
                result = this.UploadFP(user, finger.Number, finger.Fingerprint);
                if (result)
                {
                    break;
                }
                else
                {
                    tries--;
                }
            }
            PluginContext.Log.Info($"Finger Upload Status {result}");

        }

        private void SetUserPrivelege(UserInfo user)
        {
            var tries = this._retrys;
            var result = false;
            while (tries != 0)
            {
                result = this.SetPrivilege(user);
                if (result)
                {
                    break;
                }
                else
                {
                    tries--;
                }
            }
            PluginContext.Log.Info($"User Privilege Setting Status {result}");

        }


        /// <summary>
        /// Same retry pattern; a user that cannot be deleted stays on the device and is only
        /// logged.
        /// </summary>
        private void DeleteUser(UserInfo user)
        {
            PluginContext.Log.Info($"Deleting Employee with Device Pin {user.Pin}");
            var tries = this._retrys;
            var result = false;
            while (tries != 0)
            {
                result = this.DeleteData(user);
                if (result)
                {
                    break;
                }
                else
                {
                    tries--;
                }
            }

            PluginContext.Log.Info($"User Delete  Status {result}");

        }

        private bool SetData(UserInfo user)
        {
            // Writes the user under its UID with an empty name and Pin as the password. The 1 is
            // passed as the privilege and true as the enabled flag.
            return handle.SSR_SetUserInfo(id, user.UID, "", user.Pin, 1, true);
        }

        private bool UploadFP(UserInfo user, int fingerId, string base64TempOfFinger)
        {
            return handle.SetUserTmpExStr(id, user.UID, fingerId, 1, base64TempOfFinger);
        }

        private bool SetPrivilege(UserInfo user)
        {
            var temp = (byte)0;
            // int.Parse throws FormatException when UID is not numeric, and that exception escapes
            // the retry loop.
            return handle.SetUserInfoEx(id, int.Parse(user.UID), 0, ref temp);
        }

        private bool DeleteData(UserInfo user)
        {
            string tableName = "user";
            // The device row is selected by its Pin field, but the value compared is this user's
            // UID.
            string condition = $"Pin={user.UID}";
            string tmpPath = "";
            return handle.SSR_DeleteDeviceData(id, tableName, condition, tmpPath);
        }


        private void EventLogs(object sender)
        {
           handle.GetRTLog(id);

        }

        /// <summary>
        /// The DateTime constructor throws ArgumentOutOfRangeException if the device sends invalid
        /// date parts.
        /// </summary>
        private void OnAttendanceEx(string enrollNumber, int isInValid , int attState, int verifyMethod,int year, int month, int day, int hour, int minute, int second, int workCode)
        {
            var currentdate = new DateTime(year, month, day, hour, minute, second);
            PluginContext.Log.Info($"Device with {ip}:{port} had Authorization attempt on {currentdate}");
           
            UserAuthorizedEvent UserEvent = new UserAuthorizedEvent(currentdate, enrollNumber);
            // The null-conditional call means the event is built and logged even when nobody has
            // subscribed.
            GotAuthEvent?.Invoke(UserEvent);
        }
        private void OnAttendance(int enrollNumber, int isInValid, int attState, int verifyMethod, int year, int month, int day, int hour, int minute, int second)
        {
            var currentdate = new DateTime(year, month, day, hour, minute, second);
            PluginContext.Log.Info($"Device with {ip}:{port} had Authorization attempt on {currentdate}");
            // This variant receives an integer enroll number, which is turned into a string so
            // both callbacks raise the same event type.
            UserAuthorizedEvent UserEvent = new UserAuthorizedEvent(currentdate, enrollNumber.ToString());
            GotAuthEvent?.Invoke(UserEvent);
         
        }
    }
}
