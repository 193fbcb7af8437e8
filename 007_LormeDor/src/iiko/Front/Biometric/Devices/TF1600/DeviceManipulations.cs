/*
 * Drives an access-control device through the native plcommpro.dll library over TCP. Connect opens
 * the handle that all later calls share, and it must succeed before any of them. GetUsers reads
 * the device's user table, and SyncEmployees compares it with employee records. It deletes device
 * users that match no employee, then uploads each missing employee's record, door access and
 * fingerprints. StartEventLog polls the real-time log on a timer thread and raises
 * AuthorizeInfoChanged, tagged with the device Id, for successful authorizations. Disconnect stops
 * the polling and closes the handle.
 */
using LormeDor.Biometric.ApiClient.Models;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Data.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using LormeDor.iiko.Front.Biometric.Properties;

namespace LormeDor.iiko.Front.Biometric.Devices.TF1600
{
    /// <summary>
    /// Carries the parsed log entry and the Id of the DeviceManipulations instance that read it, so
    /// a subscriber watching several devices can tell which one reported the event.
    /// </summary>
    public class UserAuthorizedEventArgs : EventArgs
    {
        public readonly UserAuthorizedEvent Info;
        public readonly int DeviceId;
        public UserAuthorizedEventArgs(UserAuthorizedEvent info, int deviceId)
        {
            this.Info = info;
            this.DeviceId = deviceId;
        }
    }

    internal class DeviceManipulations
    {
        /// <summary>
        /// Created by StartEventLog and null until then.
        /// </summary>
        private Timer tickOnLog;
        /// <summary>
        /// Set by the caller and copied into every UserAuthorizedEventArgs this instance raises.
        /// </summary>
        public int Id;
        /// <summary>
        /// Stored by Connect; after that, ip and port appear only in log messages.
        /// </summary>
        private string ip;
        private string port;
        private string timeout;
        private string password;

        [DllImport("plcommpro.dll",EntryPoint = "Connect")]
        public static extern IntPtr Connect(string Parameters);

        [DllImport("plcommpro.dll", EntryPoint = "PullLastError")]
        public static extern int PullLastError();

        [DllImport("plcommpro.dll", EntryPoint = "Disconnect")]
        public static extern void Disconnect(IntPtr h);

        [DllImport("plcommpro.dll", EntryPoint = "GetDeviceData")]
        public static extern int GetDeviceData(IntPtr h,
            ref byte buffer, int buffersize,
            string tablename, string filename, string filter, string options);

        [DllImport("plcommpro.dll", EntryPoint = "DeleteDeviceData")]
        public static extern int DeleteDeviceData(IntPtr h, string tablename, string data, string options);

        [DllImport("plcommpro.dll", EntryPoint = "SetDeviceData")]
        public static extern int SetDeviceData(IntPtr h, string tablename, string data, string options);

        [DllImport("plcommpro.dll", EntryPoint = "GetRTLog")]
        public static extern int GetRTLog(IntPtr h, ref byte buffer, int buffersize);

        /// <summary>
        /// Stays IntPtr.Zero until Connect succeeds; GetUsers and EventLogs return early while it
        /// is zero.
        /// </summary>
        IntPtr handle = IntPtr.Zero;

        readonly string devtablename = "user";
        readonly string devdatfilter = "";

        /// <summary>
        /// Read once per instance and caps how many times a write is sent while the device keeps
        /// returning -2.
        /// </summary>
        private readonly int _retrys = Settings.Default.RetryCount;

        public DeviceManipulations(int id)
        {
            this.Id = id;
        }

        /// <summary>
        /// Builds the comma-separated key=value parameter string for the native Connect. A non-zero
        /// handle counts as success; on failure the native last-error code is logged and the handle
        /// stays zero.
        /// </summary>
        public bool Connect(string ip, string port, string timeout, string password)
        {
            this.ip = ip;
            this.port = port;
            this.timeout = timeout;
            this.password = password;

            var parameters = $"protocol=TCP,ipaddress={ip},port={port},timeout={timeout},passwd={password}";
            handle = Connect(parameters);

            if (handle != IntPtr.Zero)
            {
                PluginContext.Log.Info("Connection success");
                return true;

            }

            PluginContext.Log.Error($"Connection Error: {GetLastError()}");
            return false;

        }

        public int GetLastError()
        {
            return PullLastError();
        }

        /// <summary>
        /// tickOnLog is only created by StartEventLog, so it may still be null here.
        /// </summary>
        public void Disconnect()
        {
            this.tickOnLog?.Dispose();
            Disconnect(handle);
        }

        /// <summary>
        /// Reads the whole user table into a 1 MiB buffer and parses it. Returns null when not
        /// connected or when the native call returns a negative code, and SyncEmployees then leaves
        /// the device unchanged.
        /// </summary>
        public List<UserInfo> GetUsers()
        {
            PluginContext.Log.Info("Getting Users from device " + ip + ":" + port);
            int ret;
            string strFileName = "*";
            int len = 1024 * 1024;
            byte[] buffer = new byte[len];
            string options = "";
            List<UserInfo> users = new List<UserInfo>();
            if (IntPtr.Zero != handle)
                ret = GetDeviceData(handle, ref buffer[0], len, devtablename, strFileName, devdatfilter, options);
            
            else 
                return null;

            if (ret >= 0)
            {
                users = GetUsersFromBuffer(buffer, ret);
                return users;
            }
            else
            {
                PluginContext.Log.Error("Get data failed." + "The error is " + ret);
                return null;
            }   
        }

        /// <summary>
        /// Decodes with the system default encoding, strips NUL padding and splits on '\n', then
        /// skips the first line and the last piece. For "h\na\nb\n" the pieces are "h", "a", "b"
        /// and "", so only "a" and "b" become users. numberOfUsers is the native return value and
        /// is only logged.
        /// </summary>
        private List<UserInfo> GetUsersFromBuffer(byte[] buffer, int numberOfUsers)
        {
            var userList = new List<UserInfo>();
            var rawData = Encoding.Default.GetString(buffer).Replace("\0", string.Empty);
            string[] lines = rawData.Split('\n');

            for (int line = 1; line < lines.Length - 1; line++)
            {
                // The split on commas has no quote handling, and UserInfo needs at least ten
                // fields or its constructor throws.
                var rawUserInfo = lines[line].Split(',');
                var user = new UserInfo(rawUserInfo);
                userList.Add(user);
            }
           
            PluginContext.Log.Info($"Got {numberOfUsers} users");
            return userList;
        }

        /// <summary>
        /// Selects the device user by card number and PIN, tab-separated; SyncEmployees only logs
        /// the returned status.
        /// </summary>
        private int DeleteUser(UserInfo user)
        {
            string data = $"CardNo={user.CardNumber}\tPin={user.Pin}";
            var options = "";
            int ret = DeleteDeviceData(handle, "user", data, options);
            return ret;
        }

        /// <summary>
        /// Sends the tab-separated row from UserInfo.ToString; SetUserData retries it when the
        /// device returns -2.
        /// </summary>
        private int SetData(UserInfo user)
        {
            int ret = 0;
            var dataStr = user.ToString();
            var options = "";

            ret = SetDeviceData(handle, "user", dataStr, options);
            return ret;
        }

        /// <summary>
        /// Writes one template, marked valid, keyed by the user's PIN and the finger number.
        /// </summary>
        private int UploadFP(UserInfo user, int fingerId, string base64TempOfFinger)
        {
            var tableName = "templatev10";
            var data = "";
            var options = "";

            data = $"Pin={user.Pin}\t" +
                   $"FingerID={fingerId}\t" +
                   $"Valid=1\t" +
                   $"Template={base64TempOfFinger}";

            return SetDeviceData(handle, tableName, data, options);
        }

        /// <summary>
        /// Writes the row from UserInfo.ToAccessDoor, which grants a fixed time zone and door.
        /// </summary>
        private int SetUserPrivilege(UserInfo user)
        {
            var tableName = "userauthorize";
            var data = user.ToAccessDoor();
            var options = "";

            return SetDeviceData(handle, tableName, data, options);
        }

        /// <summary>
        /// Fires at once and then every 5000 ms on a thread-pool thread, so AuthorizeInfoChanged
        /// handlers run on that thread.
        /// </summary>
        public void StartEventLog() 
        {
            tickOnLog = new Timer(EventLogs, null, 0, 5000);
        }

        /// <summary>
        /// Reads pending real-time log lines into a 4 KB buffer and dispatches each line by its
        /// event code.
        /// </summary>
        void EventLogs(object sender)
        {
            int re;
            int nCount = 0;
            int len = 4096;
            string strRTLogs = "";
            byte[] buffer = new byte[4096];

            if (IntPtr.Zero != handle)
                re = GetRTLog(handle, ref buffer[0], len);
            else 
                return;

            if (re >= 0)
            {
                strRTLogs = Encoding.Default.GetString(buffer);

                var events = strRTLogs.Split('\n');
                // Compares the native return value with the number of newline-terminated lines.
                // For example, re = 2 with "x\ny\n" plus NUL padding splits into three pieces; 2
                // equals 3 - 1, so nothing is logged.
                if (re > 0 && re != events.Length - 1)
                {
                    PluginContext.Log.Error("Events are unequal to datas");
                    PluginContext.Log.Error("Data: " + strRTLogs);
                }

                foreach (string events_splited in strRTLogs.Split('\n'))
                {
                    // A parse exception on one line is caught here, so the remaining lines and
                    // later timer ticks still run.
                    try
                    {
                        var eventSplitted = events_splited.Split(',');
                        // Lines with fewer than five fields are skipped, including the NUL-padded
                        // tail after the last newline.
                        if (eventSplitted.Length < 5)
                            continue;

                        var eventCode = eventSplitted[4];
                        
                        // Code 255 lines are dropped without logging.
                        if (eventCode == "255")
                            continue;

                        // Only these four codes become a UserAuthorizedEvent: 0 and 14 parse as
                        // successes, and 27 and 34 as failures.
                        if (eventCode == "0" || eventCode == "14" || eventCode == "27" || eventCode == "34")
                        {
                            var info = new UserAuthorizedEvent(eventSplitted);
                            OnUserAuthorized(new UserAuthorizedEventArgs(info, Id));
                        }
                        else
                        {
                            PluginContext.Log.Warn("Got unrecognized event " + events_splited);
                        } 
                           

                    }
                    catch (Exception)
                    {

                    }

                }
            }

            nCount++;
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Matches device users to employees by PIN and by card number equal to the employee id,
        /// both compared as strings. Each matched device user is removed from the working list, and
        /// whatever remains is deleted before any upload. If two employees match the same device
        /// user, the second one is uploaded again. If the device list cannot be read, nothing
        /// changes.
        /// </summary>
        public void SyncEmployees(List<EmployeeModel> employees)
        {
            List<UserInfo> usersInDevice = GetUsers();
            List<EmployeeModel> usersToAdd = new List<EmployeeModel>();

            if (usersInDevice == null)
            {
                PluginContext.Log.Info("Couldn`t get users from device");
                return;
            }


            foreach (var employee in employees)
            {
                var findEmployee = usersInDevice.FirstOrDefault(u => u.Pin == employee.pin.ToString() && 
                                                                     u.CardNumber == employee.id.ToString());
                if (findEmployee == null)
                {
                    usersToAdd.Add(employee);
                }
                // When findEmployee is null, Remove finds no null entry and leaves the list
                // unchanged.
                usersInDevice.Remove(findEmployee);
            }

            foreach (var userToDelete in usersInDevice)
            {
                PluginContext.Log.Info("Deleting Employee with Device Pin " + userToDelete.Pin);
                int deleteStatus =  DeleteUser(userToDelete);
                PluginContext.Log.Info($"User Delete Status {deleteStatus}");
            }

            foreach (var userToadd in usersToAdd)
            {
                UploadEmployee(userToadd);
            }   
        }

        /// <summary>
        /// Writes the user row first, then door access, then each fingerprint. The user lookup only
        /// feeds the log line, which falls back to the card value when no user is found.
        /// </summary>
        public void UploadEmployee(EmployeeModel employee)
        {
            IUser user = PluginContext.Operations.TryGetUserById(employee.employeeId);
            PluginContext.Log.Info($"Uploading Employee with Device Pin {employee.pin} ({(user == null ? employee.card : user.Name)})");
            // A fingerprint containing a space stops the upload before anything is written, so the
            // device gets no partial record for this employee.
            if (employee.fingers.Any(f => f.fingerprint.Contains(' ')))
            {
                PluginContext.Log.Error("Employee has bad fingerprints, exiting upload");
                return;
            }

            var user_info = new UserInfo(employee);
            SetUserData(user_info);
            SetUserPrivelege(user_info);
            foreach (var finger in employee.fingers)
            {
                SetFinger(user_info, finger);
            }

            
        }

        /// <summary>
        /// Resends only while the device returns -2, up to _retrys calls. With RetryCount 3 and
        /// results -2 then 0, it makes two calls and logs 0. With RetryCount 0 it makes no call and
        /// logs the initial -100.
        /// </summary>
        private void SetUserData(UserInfo user)
        {
            int retrysLeft = _retrys;
            int uploadStatus = -100;
            while (retrysLeft != 0)
            {
                uploadStatus = SetData(user);
                if (uploadStatus != -2)
                {
                    break;
                }
                retrysLeft--;
            }
            PluginContext.Log.Info($"User Upload Status {uploadStatus}");
        }

        /// <summary>
        /// Applies the same retry rule as SetUserData to each finger separately.
        /// </summary>
        private void SetFinger(UserInfo user, FingerprintModel finger)
        {
            int retrysLeft = _retrys;
            int uploadStatus = -100;
            while (retrysLeft != 0)
            {
                uploadStatus = UploadFP(user, (int)finger.number, finger.fingerprint);
                if (uploadStatus != -2)
                {
                    break;
                }
                retrysLeft--;
            }
            PluginContext.Log.Info($"Finger Upload Status {uploadStatus}");
        }

        /// <summary>
        /// Applies the same retry rule as SetUserData to the door-access row.
        /// </summary>
        private void SetUserPrivelege(UserInfo user)
        {
            int retrysLeft = _retrys;
            int uploadStatus = -100;
            while (retrysLeft != 0)
            {
                uploadStatus = SetUserPrivilege(user);
                if (uploadStatus != -2)
                {
                    break;
                }
                retrysLeft--;
            }
            PluginContext.Log.Info($"User Privilege Setting Status {uploadStatus}");
        }

        /// <summary>
        /// Raised only for successful authorizations, from the timer thread.
        /// </summary>
        public event EventHandler<UserAuthorizedEventArgs> AuthorizeInfoChanged;

        /// <summary>
        /// Failed attempts, codes 27 and 34, are logged and never reach subscribers.
        /// </summary>
        protected virtual void OnUserAuthorized(UserAuthorizedEventArgs e)
        {
            PluginContext.Log.Info($"Device with {ip}:{port} had Authorization attempt on {e.Info.Time}");
            if (e.Info.Success)
            {
                PluginContext.Log.Info($"User with Pin {e.Info.Pin} was authorized");
                AuthorizeInfoChanged?.Invoke(this, e);
            }
            else
            {
                PluginContext.Log.Info("Couldn`t authorize user");
            }
            
        }
    }
}
