/*
 * Loads this plugin's settings from the iiko front integration and checks them against the running
 * assembly's version. CheckSettingsVersion fetches the plugin settings by settingId, reads the
 * first setting as a TextBox and parses its JSON into SettingsData. It then hands the Version
 * string to AreVersionsEquals. The parsed result is kept in the shared static settingsData only
 * when the versions match. Any exception, including a version mismatch, is logged and turns into a
 * false return.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api;
using LormeDor.Front.Plugins.JsonRPC.DTO;
using Resto.Front.Api.Data.Settings;

namespace LormeDor.Front.Plugins.JsonRPC.iiko
{
    public class SettingsLoader
    {
        public static SettingsLoader Instance
        {
            get { return _instance; }
        }
        /// <summary>
        /// The two Guids are static, but only this instance constructor assigns them. The static
        /// _instance initializer runs it, so settingId is set before CheckSettingsVersion reads it.
        /// </summary>
        public SettingsLoader()
        {
            assemblyId = new Guid("be6d79c4-5ee7-4473-a5ac-1fbea3117339");
            settingId = new Guid("be6d79c4-5ee7-4473-a5ac-1fbea3117339");
        }

        public static bool CheckSettingsVersion()
        {
            try {
                PluginContext.Log.Info("Plugin versioning check has been started.");

                PluginContext.Log.Info($"assemblyId - {assemblyId}");

                IPluginSettings sst_settings = PluginContext.Integration.GetPluginSettings(settingId);
                if (sst_settings == null) {
                    PluginContext.Operations.AddErrorMessage("Plugin has no configuration. Please run BackOffice with the LormeDor.Back.Plugins.SST plugin to create a config file.", "JsonRPC");
                    throw new Exception("Plugin has no configuration. Please run BackOffice with the LormeDor.Back.Plugins.SST plugin to create a config file.");
                }

                // First() throws on an empty settings list, and a non-TextBox gives null. Either
                // case ends in the outer catch and a false return.
                TextBox settingsTextBox = sst_settings.GetSettings().First() as TextBox;

                SettingsData data = null;

                try {
                    try {
                        data = JsonConvert.DeserializeObject<SettingsData>(settingsTextBox.Value);
                    }
                    catch (Exception) {
                        // The fallback handles a value wrapped in outer quotes with escaped inner
                        // quotes. For example, "{\"Version\":\"1.2\"}" becomes {"Version":"1.2"}.
                        data = JsonConvert.DeserializeObject<SettingsData>(settingsTextBox.Value.Substring(1, settingsTextBox.Value.Length - 2).Replace("\\",""));
                    }
                }
                catch (Exception ex) {
                    // If both parses fail, data stays null. The Version access below then throws,
                    // and the method returns false.
                    PluginContext.Log.Error($"Error while deserializing settings: {ex}");
                }
                PluginContext.Log.Info("JsonRPC settings:" +'\n'+ settingsTextBox.Value);
                settingsData = data;
                if (!string.IsNullOrEmpty(settingsData.Version))
                {
                    if (!AreVersionsEquals(settingsData.Version))
                    {
                        settingsData = null;
                        PluginContext.Operations.AddErrorMessage("Plugin versions do not match. Contact support", "JsonRPC");
                        throw new Exception("Plugin versions do not match. Contact support");
                    }
                }
                else
                {
                    // An empty or missing Version clears the settings but still returns true.
                    settingsData = null;
                }
                return true;
            }
            catch (Exception ex) {
                PluginContext.Log.Error($"{ex}");
                settingsData = null;
                return false;
            }
        }

        static bool AreVersionsEquals(string Version)
        {
            versioninfo = Version.Split('.');

            versionMajor = versioninfo[0];
            versionMinor = versioninfo[1];

            // Major and minor are each zero-padded to three digits and joined. Version "1.2.7"
            // gives 001002, which is 1002, and matches an assembly at 1.2. Build and revision are
            // ignored. A string with fewer than two parts, or non-numeric parts, throws into the
            // caller's catch.
            int settingsVersion = int.Parse(int.Parse(versioninfo[0]).ToString("000") + int.Parse(versioninfo[1]).ToString("000"));
            if (int.Parse(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString("000") + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString("000")) != settingsVersion)
            {
                PluginContext.Log.Error("JsonRPC Plugin: Versions are not equal: front version: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + ", version from settings:  " + versionMajor + "." + versionMinor);
                return false;
            }
            else
            {
                PluginContext.Log.Info("JsonRPC Plugin: Versions are equal: front version: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() + ", version from settings:" + versionMajor + "." + versionMinor);
                return true;
            }
        }
        /// <summary>
        /// Left over from the last comparison and used only to build the log messages.
        /// </summary>
        static string[] versioninfo;

        static string versionMajor;
        static string versionMinor;
        private static readonly SettingsLoader _instance = new SettingsLoader();
        /// <summary>
        /// Non-null only after a successful version match.
        /// </summary>
        static SettingsData settingsData;
        public static Guid assemblyId;
        public static Guid settingId;
    }
}
