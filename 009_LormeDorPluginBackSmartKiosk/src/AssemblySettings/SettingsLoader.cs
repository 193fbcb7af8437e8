using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;

using System.Runtime.InteropServices;
using Resto.Framework.Data;
using Resto.Data;
using Resto.Common.Plugins;
using Resto.UI.Common;
using TextBox = Resto.Common.Plugins.TextBox;

// Joined from 021 (AssemblySettings/SettingsData.cs, class SettingsLoader): writes and checks the version record that
// the front half (008) reads; SettingsData itself is built in the shared LormeDor.SST.Data.
namespace LormeDor.Plugin.Back.SmartKiosk.AssemblySettings
{
    /// <summary>
    /// Loads, creates and saves the add-on's settings as one JSON text under the "SSTAssembly" key
    /// inside the host plugin settings.
    /// </summary>
    public static class SettingsLoader
    {
        private static Guid assemblyId = new Guid("be6d79c4-5ee7-4473-a5ac-1fbea3117339");

        private static Guid settingId = new Guid("be6d79c4-5ee7-4473-a5ac-1fbea3117339");

        private static SettingsData instance { get; set; } = new SettingsData();

        public static string VersionMajor { get; private set; }
        public static string VesrionMinor { get; private set; }
        public static string VesrionBuild { get; private set; }
        public static string VesrionPatch { get; private set; }

        static private string[] versioninfo;

        static SettingsLoader()
        {
            var attAssemlbyAttribute = typeof(System.Reflection.Assembly).Assembly.GetCustomAttributes(typeof(GuidAttribute), true)[0] as GuidAttribute;
        }

        /// <summary>
        /// Returns false and leaves instance null on any failure, including a stored version newer
        /// than the running assembly.
        /// </summary>
        public static bool LoadConfig()
        {
            try
            {
                //Здесь точка для проверки и обновления настроек
                SettingsData config = null;
                // Creates default settings first if none are stored, so config is only null if the
                // stored JSON itself is null.
                config = CheckAndUpdate();

                if (!AreVersionsEquals(config))
                {
                    // Reached only when the stored version is higher than the installed assembly
                    // version.
                    throw new Exception("ERROR:\nThe installed version of the LormeDor.Plugin.Back.SmartKiosk plugin is outdated.\nRequired version: " + config.Version + "\nInstalled version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString());
                }

                instance = config;

                return true;
            }
            catch (Exception e)
            {
                // Callers must not read instance after a false result.
                instance = null;
                MessageBox.Show(e.Message);

                return false;
            }
        }

        /// <summary>
        /// Replaces the whole settings entry; the update is handed to AsyncCallHelper rather than
        /// awaited here.
        /// </summary>
        public static void SaveSettings(SettingsData config)
        {

            List<Setting> settings = new List<Setting>();

            TextBox assemblySetting = new TextBox
            {
                LabelText = "SSTAssembly",
                Key = "SSTAssembly",
                IsReadonly = false,
                Value = JsonConvert.SerializeObject(config)
            };

            settings.Add(assemblySetting);

            string serializedString = PluginSettingsService.Serialize(settings);

            var pluginSettings = new PluginSettings(assemblyId, settingId, "SSTAssemblyConfig", serializedString);
            var updateOpertationObject = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>>() { new ByValue<PluginSettings>(pluginSettings) });
            new AsyncCallHelper<object>().Call(updateOpertationObject);

        }
        /// <summary>
        /// Defaults carry only the running assembly version, so numeric fields start at 0 and
        /// strings at null.
        /// </summary>
        public static PluginSettings CreateNewSettings()
        {
            List<Setting> settings = new List<Setting>();

            TextBox assemblySetting = new TextBox
            {
                LabelText = "SSTAssembly",
                Key = "SSTAssembly",
                IsReadonly = false,
                Value = JsonConvert.SerializeObject(new SettingsData { Version = Assembly.GetExecutingAssembly().GetName().Version.ToString() })
            };

            settings.Add(assemblySetting);

            string serializedString = PluginSettingsService.Serialize(settings);
            PluginSettings pluginSettings = new PluginSettings(assemblyId, settingId, "SSTAssemblyConfig", serializedString);
            var updateOpertationObject = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>>() { new ByValue<PluginSettings>(pluginSettings) });
            new AsyncCallHelper<object>().Call(updateOpertationObject);
            MessageBox.Show($"New setup assemblies were created.\n" +
                            $"ID: {assemblyId}\n" +
                            $"Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString());

            return pluginSettings;
        }

        /// <summary>
        /// Reads the stored entry, creating it when missing, and returns the parsed settings.
        /// </summary>
        public static SettingsData CheckAndUpdate()
        {
            SettingsData config = null;
            PluginSettings importedSettings = null;
            var allSettings = EntityManager.INSTANCE.GetAll<PluginSettings>();

            try
            {
                // Any failure in the lookup, not just an absent entry, leads to writing fresh
                // defaults.
                importedSettings = allSettings.FirstOrDefault(s => s.PluginKey == settingId);
                if (importedSettings == null)
                {
                    throw new InvalidOperationException();
                }
            }
            catch (Exception)
            {
                importedSettings = CreateNewSettings();
            }


            List<Setting> assemblySettingList = PluginSettingsService.Deserialize(importedSettings.RawValue);
            // Throws if the "SSTAssembly" entry is absent; the cast yields null if the entry is
            // not a TextBox.
            string serializedSetting = (assemblySettingList.First(s => s.Key == "SSTAssembly") as TextBox).Value;
            try
            {
                // A value stored as a quoted, escaped JSON string is unwrapped below and saved
                // again in plain form.
                config = JsonConvert.DeserializeObject<SettingsData>(serializedSetting);
            }
            catch (JsonException)
            {
                //пришлось обрабатывать обратный слэш. Теоретически можно обойтись без двойного конвертирования
                serializedSetting = serializedSetting.Substring(1, serializedSetting.Length - 2).Replace("\\", "");
                config = JsonConvert.DeserializeObject<SettingsData>(serializedSetting);
                SaveSettings(config);
            }

            return config;
        }

        /// <summary>
        /// Compares only major, minor and build; revision is ignored. A newer assembly upgrades the
        /// stored version and saves it.
        /// </summary>
        private static bool AreVersionsEquals(SettingsData config)
        {
            // Stored version needs at least three dot-separated numeric parts, otherwise Split or
            // int.Parse throws.
            versioninfo = config.Version.Split('.');
            // Each part is padded to three digits and concatenated, e.g. "1.2.3" gives
            // "001002003", which is 1002003. Order holds only while each part stays below 1000.
            int storedDllVer = int.Parse(int.Parse(versioninfo[0]).ToString("000")
                                       + int.Parse(versioninfo[1]).ToString("000")
                                       + int.Parse(versioninfo[2]).ToString("000"));
            int actualDllVer = int.Parse(Assembly.GetExecutingAssembly().GetName().Version.Major.ToString("000")
                                       + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString("000")
                                       + Assembly.GetExecutingAssembly().GetName().Version.Build.ToString("000"));
            if (actualDllVer != storedDllVer)
            {
                if (actualDllVer > storedDllVer)
                {
                    config.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    SaveSettings(config);
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
    }
}
