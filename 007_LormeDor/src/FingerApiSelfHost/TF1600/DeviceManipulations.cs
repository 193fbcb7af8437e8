/*
 * Talks to one access-control terminal through the native plcommpro library. ConnectDevice opens a
 * handle that every other call reads from the shared field h, so it must run first and
 * DisconnectDevice must run last. User records are pulled as one text buffer and split into
 * UserInfo objects, while user rows, fingerprint templates and door rights are written as
 * tab-separated key=value strings. StartEventLog starts a timer that polls the real-time log every
 * five seconds and raises OrderInfoChanged, tagged with this instance's ID, for each record that
 * parses as a successful authorization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Resto.Front.Api.V4;

namespace FingerApiSelfHost.TF1600
{
    /// <summary>
    /// Carries one parsed authorization record together with the ID of the DeviceManipulations
    /// instance that read it, so subscribers handling several terminals can tell them apart.
    /// </summary>
    public class UserAuthorizedEventArgs : EventArgs
    {

        public readonly LormeDor.iiko.Front.Biometric.TF1600.UserAuthorizedEvent Info;
        public readonly int DeviceId;

        public UserAuthorizedEventArgs (LormeDor.iiko.Front.Biometric.TF1600.UserAuthorizedEvent info, int deviceId)
        { 
            Info = info;
            DeviceId = deviceId;
        }
    }

    class DeviceManipulations
    {
        /// <summary>
        /// Polling timer created by StartEventLog; its callbacks run on thread-pool threads, not on
        /// the caller's thread.
        /// </summary>
        Timer tickOnLog;
        /// <summary>
        /// Copied into every UserAuthorizedEventArgs this instance raises.
        /// </summary>
        public int ID;

        [DllImport("plcommpro.dll", EntryPoint = "Connect")]
        public static extern IntPtr Connect(string Parameters);

        [DllImport("plcommpro.dll", EntryPoint = "PullLastError")]
        public static extern int PullLastError();

        [DllImport("plcommpro.dll", EntryPoint = "Disconnect")]
        public static extern void Disconnect(IntPtr h);

        [DllImport("plcommpro.dll", EntryPoint = "GetDeviceData")]
        public static extern int GetDeviceData(IntPtr h, ref byte buffer, int buffersize,
            string tablename, string filename, string filter, string options);

        [DllImport("plcommpro.dll", EntryPoint = "DeleteDeviceData")]
        public static extern int DeleteDeviceData(IntPtr h,
            string tablename, string data, string options);

        [DllImport("plcommpro.dll", EntryPoint = "SetDeviceData")]
        public static extern int SetDeviceData(IntPtr h, string tablename, string data, string options);

        [DllImport("plcommpro.dll", EntryPoint = "GetRTLog")]
        public static extern int GetRTLog(IntPtr h, ref byte buffer, int buffersize);



        /// <summary>
        /// Native connection handle, where IntPtr.Zero means not connected; GetUsers and EventLogs
        /// return early on it, while the write methods pass it to the library unchecked.
        /// </summary>
        private IntPtr h = IntPtr.Zero;
        string devtablename = "user";
        string devdatfilter = "";
        string strcount = "";

        private string ipDevice;
        private string portDevice;
        private string timeoutDevice;
        private string passwordDevice;

        public event EventHandler<UserAuthorizedEventArgs> OrderInfoChanged;

        public DeviceManipulations(int id)
        {
            ID = id;
        }

        //Подключиться к устроству
        public IntPtr ConnectDevice(string ip, string port, string timeout, string password)
        {
            // A null password argument is sent as an empty passwd in the connection string.
            password = password ?? "";
            ipDevice = ip;
            portDevice = port;
            timeoutDevice = timeout;
            passwordDevice = password;

            //установить соединение с устройством
            string ConnetcStrOPtimize = string.Format(@"protocol=TCP,ipaddress={0},port={1},timeout={2},passwd={3}",
                ip, port, timeout, password);
            PluginContext.Log.Info("Connect string: " + ConnetcStrOPtimize);
            // h is set only here, and it stays IntPtr.Zero when the connection fails.
            h = Connect(ConnetcStrOPtimize);
            PluginContext.Log.Info(string.Format("Connect result: {0}", h.ToString()));
            if (h != IntPtr.Zero)
            {
                return h;
            }
            else
            {
                // On failure the library's last error code is returned cast to IntPtr, so a
                // non-zero result may be either a handle or an error code.
                return (IntPtr)PullLastError();
            }
        }
        //Отключиться
        public void DisconnectDevice()
        {
            PluginContext.Log.Info(h.ToString());
            // tickOnLog is only created by StartEventLog, so it may still be null here.
            tickOnLog?.Dispose();
            Disconnect(h);
        }
        //Получить всех пользователей
        public List<UserInfo> GetUsers()
        {
            string tablename = "user";
            int ret = 0;
            string fileName = "*";
            // A one-MiB buffer holds the whole table; the library fills it with text and returns a
            // non-negative count on success.
            int bufferLength = 1 * 1024 * 1024;
            byte[] bankFileBuffer = new byte[bufferLength];
            string filter = "";
            bool bResult = false;
            List<UserInfo> users = new List<UserInfo>();

            if (IntPtr.Zero != h)
            {
                // The fields devtablename and devdatfilter supply the table name and the filter,
                // and the empty local filter goes in the options argument.
                ret = GetDeviceData(h, ref bankFileBuffer[0], bufferLength, devtablename, fileName, devdatfilter, filter);
            }
            else
            {
                // A null result, not an empty list, signals that there is no connection, and below
                // it also signals a library error, so callers must check for null.
                return null;
            }
            if (ret >= 0)
            {
                // The count returned by the library is passed on only for the log line.
                users = GetUsersFromBuffer(bankFileBuffer, ret);
                return users;
            }
            else
            {
                PluginContext.Log.Error("Get data failed." + "The error is " + ret);
                return null;
            }
        }
        //Получить пользователей с буффера цедентера
        public List<UserInfo> GetUsersFromBuffer(byte[] buffer, int numberOfUsers)
        {
            List<UserInfo> users = new List<UserInfo>();
            // The buffer is decoded with the system's default code page, the NUL padding from its
            // unused tail is removed, and the text is split into lines.
            string[] arryBuffer = System.Text.Encoding.Default.GetString(buffer).Replace("\0", string.Empty).Split('\n');

            // The loop skips the first and the last element: for the text "a\nb\nc\n" the split
            // gives ["a","b","c",""] and only "b" and "c" are read.
            for (int i = 1; i < arryBuffer.Length - 1; i++)
            {
                // Fields are read by position, so a line with fewer than ten comma-separated
                // values throws IndexOutOfRangeException and aborts the whole list.
                string[] bufferSplitted = arryBuffer[i].Split(',');
                UserInfo user = new UserInfo();
                user.UID = bufferSplitted[0];
                user.CardNumber = bufferSplitted[1];
                user.Pin = bufferSplitted[2];
                user.Password = bufferSplitted[3];
                user.Group = bufferSplitted[4];
                user.StartTime = bufferSplitted[5];
                user.EndTime = bufferSplitted[6];
                user.Name = bufferSplitted[7];
                user.Privilege = bufferSplitted[8];
                user.SuperAuthorize = bufferSplitted[9];

                users.Add(user);
            }
            PluginContext.Log.Info("Got " + numberOfUsers + " records");
            return users;
        }
        //Удалить юзера по пин- коду
        public int DeleteUser(string userPin)
        {
            string tableName = "user";
            // The user is deleted by Pin alone, and the library's return code is passed back
            // unchanged.
            string data = string.Format("Pin={0}", userPin);
            string options = "";
            int ret = DeleteDeviceData(h, tableName, data, options);
            return ret;
        }
        //Добавить данные пользователя(карту)
        public int SetData(UserInfo user)
        {
            int ret = 0;
            string tableName = "user";
            // UserInfo.ToString supplies the tab-separated row that is written to the user table.
            string data = user.ToString();
            string options = "";
            ret = SetDeviceData(h, tableName, data, options);
            return ret;
        }
        //Загрузить пользователя на терминал
        public int UploadFP(UserInfo user, int fingerId, string base64TempOfFinger)
        {
            int ret = 0;
            string tableName = "templatev10";
            string data = "";
            string options = "";
            byte valid = 1;

            PluginContext.Log.Info("USER PIN:" + user.Pin + ", USER CARD:" + user.CardNumber);
            // Example: Pin 12 and finger 3 give "Pin=12\tFingerID=3\tValid=1\tTemplate=" followed
            // by the Base64 template; Valid is always 1 here.
            data = "Pin=" + user.Pin + "\t" + "FingerID=" + fingerId.ToString() + "\t" + "Valid=" + valid +
                "\t" + "Template=" + base64TempOfFinger;

            return SetDeviceData(h, tableName, data, options);
        }
        //Задать доступ юзеру
        public int SetUserPrivilege(UserInfo user)
        {
            string tableName = "userauthorize";
            // ToAccessDoor fixes the time zone and the door to 1 for every user.
            string data = user.ToAccessDoor();
            string options = "";
            return SetDeviceData(h, tableName, data, options); ;
        }

        public void StartEventLog()
        {
            // A due time of 0 runs the first poll at once, and later polls follow every 5000 ms.
            tickOnLog = new Timer(EventLogs, null, 0, 5000);
        }

        public void EventLogs(object sender)
        {
            int ret = 0;
            int count = 0;
            // A 4 KiB buffer receives the pending real-time records of one poll.
            int bufferLength = 1 * 1024 * 4;
            string strInfo = "";
            byte[] bufferForName = new byte[1 * 1024 * 4];
            
            if (IntPtr.Zero != h)
            {
                ret = GetRTLog(h, ref bufferForName[0], bufferLength);
                if (ret >= 0)// 返回0则表示没有新的记录
                {
                    // The whole buffer is decoded with its NUL padding, and nothing here strips
                    // it, so the last split element carries that padding.
                    strInfo = Encoding.Default.GetString(bufferForName); 
                    string[] records = strInfo.Split('\n');  

                    if(ret > 0)
                    {
                        // ret is the record count, so for text ending in a newline a match means
                        // the split has ret+1 elements; a mismatch is only logged and processing
                        // goes on.
                        if (ret != records.Length - 1)
                        {
                            PluginContext.Log.Info("Something went wrong: ");
                            PluginContext.Log.Info(string.Format("Got {0} events", (object)ret));
                            PluginContext.Log.Info(string.Format("Got {0} datas", (object)(records.Length - 1)));
                        }
                    }

                    // Every line is parsed, empty or padded ones included, and
                    // UserAuthorizedEvent.Success decides which of them are raised.
                    foreach (var record in strInfo.Split('\n'))
                    {
                        var auth = new LormeDor.iiko.Front.Biometric.TF1600.UserAuthorizedEvent(record);
                        if (!auth.Success) continue;
                        
                        OnUserAuthorized(new UserAuthorizedEventArgs(auth, ID));
                    }
                }
                count++;
            }
            else
            {
                return;
            }
            // After each poll on a connected handle this holds the timer's thread-pool thread for
            // one more second; the early return above skips the wait.
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Logs, then raises OrderInfoChanged with this instance as sender; nothing is raised when
        /// there are no subscribers.
        /// </summary>
        protected virtual void OnUserAuthorized(UserAuthorizedEventArgs e)
        {
            PluginContext.Log.Info("SUCCESS CALL");
            OrderInfoChanged?.Invoke(this, e);
        }
    }
}
