using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LormeDor.iiko.Back.Plugins.Biometric.Helpers;
using LormeDor.iiko.Back.Plugins.Biometric.Properties;
using Newtonsoft.Json;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Data;
using Resto.UI.Common;
using TextBox = Resto.Common.Plugins.TextBox;

namespace LormeDor.iiko.Back.Plugins.Biometric.Settings
{
    /// <summary>
    /// The plugin's settings: the biometric server, the POS server and the front settings. The front plugin reads the
    /// same record (its SettingsLoader, SettingId ...1e36), so the field names are the JSON keys it expects.
    /// </summary>
    public class SettingsData
    {
        public Uri ServerAddress;
        public string ServerToken;
        public int Timeout;
        public string Version;
        public string Login;
        public string Pas;
        public string GuidOrg;
        public int Threshold;
        public string IikoServerAddress;
        public int RetryCount;
        public int SyncMinutesCount;
        public string SentryKey;
        public string UserName;
        public string Password;
        public string Chain;
        public bool TimeControlCheck;
    }

    /// <summary>
    /// The last change of the settings made in the settings dialog, shown on the monitoring tab.
    /// </summary>
    public static class SettingsChanges
    {
        public static string RecentLog { get; set; }
    }

    /// <summary>
    /// Reads and writes the plugin settings record; the static values are those of the last load.
    /// </summary>
    public static class SettingsLoader
    {
        public static Guid SettingId = new Guid("47bb7fbc-a521-48e0-8bab-c0fde49d1e36");

        private static SettingsData instance;

        public static Uri ServerAddress => instance?.ServerAddress;
        public static int Timeout => instance?.Timeout ?? 0;
        public static string Login => instance?.Login;
        public static string Pas => instance?.Pas;
        public static string ServerToken => instance?.ServerToken;
        public static string IikoServerAddress => instance?.IikoServerAddress;
        public static string UserName => instance?.UserName;
        public static string Password => instance?.Password;
        public static string Chain => instance?.Chain;
        public static int Threshold => instance?.Threshold ?? 0;
        public static int RetryCount => instance?.RetryCount ?? 0;
        public static int SyncMinutesCount => instance?.SyncMinutesCount ?? 0;
        public static string SentryKey => instance?.SentryKey;
        public static string GuidOrg => instance?.GuidOrg;
        public static bool TimeControlCheck => instance?.TimeControlCheck ?? false;

        /// <summary>
        /// Set when the user dismisses the settings dialog.
        /// </summary>
        public static bool exit;

        static SettingsLoader()
        {
            LoadConfig(false);
        }

        public static void LoadConfig(bool showMessage)
        {
            instance = GetCurrentConfig();
            if (instance != null && showMessage)
                MessageBox.Show(Resources.SettingsApplied);
        }

        /// <summary>
        /// Returns null when nothing is stored yet or the stored value cannot be read.
        /// </summary>
        public static SettingsData GetCurrentConfig()
        {
            var pluginSettings = EntityManager.INSTANCE.GetAll<PluginSettings>().FirstOrDefault(s => s.PluginKey == SettingId && !s.Deleted);
            if (pluginSettings == null)
                return null;
            var value = (PluginSettingsService.Deserialize(pluginSettings.RawValue).FirstOrDefault(s => s.Key == "CoreSettings") as TextBox)?.Value;
            try
            {
                return JsonConvert.DeserializeObject<SettingsData>(value);
            }
            catch (Exception e)
            {
                NLogger.Log.Error($"Could not Deserialize SettingsData: {e}");
                return null;
            }
        }

        /// <summary>
        /// Stores the settings with this server's organisation key (GuidOrg) and makes them the current ones.
        /// </summary>
        public static void SaveSettings(SettingsData config)
        {
            config.GuidOrg = Helper.GetServerGuid();
            var settings = new List<Setting>
            {
                new TextBox { LabelText = "CoreSettings", Key = "CoreSettings", IsReadonly = false, Value = JsonConvert.SerializeObject(config) }
            };
            var pluginSettings = new PluginSettings(SettingId, SettingId, "BiometricSettings", PluginSettingsService.Serialize(settings));
            var call = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new[] { new ByValue<PluginSettings>(pluginSettings) });
            new AsyncCallHelper<object>().Call(call);
            instance = config;
            NLogger.Log.Info("Settings saved");
        }
    }
}
