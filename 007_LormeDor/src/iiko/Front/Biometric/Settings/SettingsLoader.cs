/*
 * Loads the biometric plugin's configuration from a front plugin setting, checks its version
 * against this assembly, and reloads it on a timer. Nothing loads until Resync is called, which
 * fires the timer once right away. Sync then calls LoadSettings, which parses the JSON, checks the
 * version and reschedules the timer for periodic reloads, and Sync raises GotSettings when the new
 * data is valid. The static properties read through the private instance field, which is null
 * whenever loading or validation fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using LormeDor.iiko.Front.Biometric.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Settings;

namespace LormeDor.iiko.Front.Biometric.Settings
{
    public class SettingsLoader
        {

        /// <summary>
        /// _instance is the loader object itself; the loaded data lives in the separate static
        /// field instance near the end of the class.
        /// </summary>
        private static readonly SettingsLoader _instance;
        
        public static Guid AssemblyId;
        public static Guid SettingId;
        public static SettingsLoader Instance => _instance;

        /// <summary>
        /// These accessors dereference instance directly and throw NullReferenceException while no
        /// valid settings are loaded, so check Loaded first.
        /// </summary>
        public static string ServerAddress => instance.ServerAddress;
        public static string PipeName => instance.PipeName;
        public static int Threshold => instance.Threshold;
        public static string Login => instance.Login;
        public static string Pas => instance.Pas;
        public static string GuidOrg => instance.GuidOrg;
        public static string IikoServerAddress => instance.IikoServerAddress;
        public static string ServerToken => instance.ServerToken;
        public static int RetryCount => instance.RetryCount;
        public static int SyncMinutesCount => instance.SyncMinutesCount;
        public static string SentryKey => instance.SentryKey;
        public static string UserName => instance.UserName;
        public static string Password => instance.Password;
        public static string Version => instance.Version;
        public static string Chain => instance.Chain;

        public static bool Loaded => instance != null;
        public static bool TimeControlCheck => instance.TimeControlCheck;

        private static readonly bool _scannerMain;
        private static readonly bool _scannerСontrol;
        /// <summary>
        /// Scratch fields that each AreVersionsEquals call overwrites.
        /// </summary>
        private static string[] versioninfo;
        private static string versionMajor;
        private static string vesrionMinor;
        static SettingsLoader()
        {
            _instance = new SettingsLoader();
            _scannerMain = Properties.Settings.Default.FaceScannerMain;
            _scannerСontrol = Properties.Settings.Default.FaceScannerTimeControl;
        }
        SettingsLoader() { 
            
            AssemblyId = new Guid("47bb7fbc-a521-48e0-8bab-c0fde49d1e30");
            SettingId = new Guid("47bb7fbc-a521-48e0-8bab-c0fde49d1e36");
            PluginContext.Log.Info($"assemblyId - {AssemblyId}");
            // Timer(callback) starts with an infinite due time, so it does not fire until Resync
            // or LoadSettings calls Change. Its callbacks run on thread-pool threads.
            _syncTimer = new Timer(state =>
            {
                Sync();
            });
        }

        public void Resync()
        {
            // A due time of 0 and a period of -1 run Sync once right away; LoadSettings then sets
            // the periodic schedule.
            _syncTimer.Change(0, -1);
        }

        /// <summary>
        /// The attribute lets this method's catch blocks also receive corrupted-state exceptions
        /// such as access violations, which .NET Framework otherwise does not deliver to managed
        /// catch blocks.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        static private void Sync()
        { 
            PluginContext.Log.Info("Sync started!");
            LoadSettings();
            try
            {
                if (instance != null)
                {
                    PluginContext.Log.Info("Sync: invoke GotSettings event");
                    // An exception from a subscriber is caught below and shown to the front user
                    // as an error message. The Sync ended notification is posted in both cases.
                    GotSettings?.Invoke(instance);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddErrorMessage(Resources.WentWrong, "Biometric");
                PluginContext.Log.Error(ex.Message);
                PluginContext.Log.Error(ex.StackTrace);
            }
            PluginContext.Operations.AddNotificationMessage("Sync ended!", "Biometric");
            PluginContext.Log.Info("Sync ended!");
        }

        static void LoadSettings()
        {
            try
            {
                IPluginSettings settings = PluginContext.Integration.GetPluginSettings(SettingId);

                IList<ISetting> settingsList = settings.GetSettings();

                var data = settingsList.FirstOrDefault() as TextBox;
                SettingsData deserializedSettingsData = null;

                try
                {
                    try
                    {
                        // The first attempt assumes the value was stored as a quoted JSON string:
                        // it cuts off the first and last characters and removes every backslash.
                        // For example, "{\"Timeout\":30}" becomes {"Timeout":30}. Backslashes
                        // inside values are removed too. If this parse fails, the raw value is
                        // parsed as it is.
                        deserializedSettingsData = JsonConvert.DeserializeObject<SettingsData>(data.Value.Substring(1, data.Value.Length - 2).Replace("\\", ""));
                    }
                    catch (Exception) {
                        deserializedSettingsData = Newtonsoft.Json.JsonConvert.DeserializeObject<SettingsData>(data.Value);
                    }
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"Error while deserializing settings: {ex}");
                }

                PluginContext.Log.Info("Biometric settings loaded");

                // If both parses failed, this is null and the Version check throws
                // NullReferenceException. The outer catch turns that into a 30-minute retry with
                // no settings.
                instance = deserializedSettingsData;

                // A missing or empty Version discards the settings without a message; a mismatched
                // one discards them and shows an error in the front.
                if (!string.IsNullOrEmpty(instance.Version))
                {
                    if (!AreVersionsEquals(instance.Version))
                    {
                        instance = null;
                        PluginContext.Operations.AddErrorMessage("Версии биометрии не совпадают. свяжитесь с поддержкой", "Biometric");
                    }
                }
                else
                {
                    instance = null;
                }

                try
                {
                    // SyncMinutesCount reads instance, so when the settings were just discarded it
                    // throws and the catch falls back to 30 minutes (1,800,000 ms). Otherwise,
                    // values below 1 also mean 30 minutes, and e.g. 5 gives 300,000 ms. Values
                    // above 35791 overflow int; if the result is negative, Change throws and the
                    // same fallback applies, which also clears the settings.
                    if (SyncMinutesCount < 1)
                    {
                        _syncTimer.Change(30 * 60 * 1000, 30 * 60 * 1000);
                    }
                    else
                    {
                        _syncTimer.Change(60 * 1000 * SyncMinutesCount, 60 * 1000 * SyncMinutesCount);
                    }
                }
                catch (Exception)
                {
                    _syncTimer.Change(30 * 60 * 1000, 30 * 60 * 1000);
                    instance = null;
                }
            }
            catch (Exception ex)
            {
                // Reached when the setting is missing, when the first setting is not a TextBox, or
                // when parsing or the version check throws. The loader then retries every 30
                // minutes.
                PluginContext.Log.Error($"Settings Loader: Check setting in Biometric properties in BackOffice.Setting not found! Trying save setting in iikoOffice, and manual Sync on Front Plugin solution: {ex}");
                _syncTimer.Change(30 * 60 * 1000, 30 * 60 * 1000);
                instance = null;
            }
        }
        public static bool AreVersionsEquals(string Version)
        {
            versioninfo = Version.Split('.');
            versionMajor = versioninfo[0];
            vesrionMinor = versioninfo[1];

            if (!(Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() == versionMajor && Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() == vesrionMinor))
            {
                PluginContext.Log.Error("BiometricPlugin: Versions are not equal: front version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + ", version from settings:  " + versionMajor + "." + vesrionMinor);
                return false;
            }
            else
            {
                PluginContext.Log.Info("BiometricPlugin: Versions are equal: front version: " + Assembly.GetExecutingAssembly().GetName().Version.Major.ToString()
                    + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() + ", version from settings:" + versionMajor + "." + vesrionMinor);
                return true;
            }
        }

        /// <summary>
        /// Null until a load succeeds, and reset to null whenever a load or version check fails;
        /// Loaded reports whether it is set.
        /// </summary>
        private static SettingsData instance;

        public delegate void OnGotSettings(SettingsData data);
        /// <summary>
        /// Raised from Sync on a thread-pool thread, and only after a load that left valid
        /// settings.
        /// </summary>
        public static event OnGotSettings GotSettings;
        private static Timer _syncTimer;
    }
}
