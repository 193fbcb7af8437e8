/*
 * Loads the plugin's JSON configuration from the front host's plugin settings and checks that its
 * major.minor version matches the running assembly. A static singleton, created during type
 * initialization, sets the two ids before CheckSettingsVersion reads settingId.
 * CheckSettingsVersion keeps the parsed settings in a private static field, clears it when loading
 * or the version check fails, and reports the outcome as a bool. AreVersionsEquals is its helper
 * and keeps the parsed version parts in static fields for logging.
 */
using LormeDor.Plugin.Back.SmartKiosk.AssemblySettings;
using Newtonsoft.Json;
using System;
using System.Reflection;
using Resto.Front.Api;
using Resto.Front.Api.Data.Settings;
using System.Linq;

namespace LormeDor.Plugin.Front.SmartKiosk.iiko
{
    public class SettingsLoader
    {
        private static readonly SettingsLoader _instance = new SettingsLoader();

        private static string[] versioninfo;
        private static string versionMajor;
        private static string vesrionMinor;

        private static SettingsData instance;
        public static Guid assemblyId;
        public static Guid settingId;

        public static SettingsLoader Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// The ids are static but set here; because _instance is a static field initializer, they
        /// hold their values before any static member runs.
        /// </summary>
        public SettingsLoader()
        {
            SettingsLoader.assemblyId = new Guid("be6d79c4-5ee7-4473-a5ac-1fbea3117339");
            SettingsLoader.settingId = new Guid("be6d79c4-5ee7-4473-a5ac-1fbea3117339");
        }


        public static bool CheckSettingsVersion()
        {
            try
            {

                PluginContext.Log.Info("Plugin versioning check has been started.");


                PluginContext.Log.Info(String.Format("assemblyId - {0}", assemblyId));


                IPluginSettings pluginSettings = PluginContext.Integration.GetPluginSettings(settingId, null);
                if (pluginSettings == null)
                {
                    // The throw lands in the outer catch, so the message is shown, the exception
                    // is logged and the method returns false.
                    PluginContext.Operations.AddErrorMessage("Plugin has no configuration. Please run BackOffice with the LormeDor.Back.Plugins.SST plugin to create a config file.", "JsonRPC");
                    throw new Exception("Plugin has no configuration. Please run BackOffice with the LormeDor.Back.Plugins.SST plugin to create a config file.");
                }

                // Only the first setting is read, as a TextBox; an empty list makes First throw,
                // which also ends in the outer catch.
                TextBox pluginConfig = pluginSettings.GetSettings().First() as TextBox;


                SettingsData settingsDataObj = null;

                try
                {
                    settingsDataObj = JsonConvert.DeserializeObject<SettingsData>(pluginConfig.Value);
                }
                catch (Exception)
                {
                    //в последних фронтах строка с конфигом окружается кавычками) поэтому приходится убирать их)
                    try
                    {
                        // The fallback drops the first and last characters and removes every
                        // backslash, so a wrapped, escaped config string becomes plain JSON. If
                        // this fails too, the error is only logged and settingsDataObj stays null.
                        settingsDataObj = JsonConvert.DeserializeObject<SettingsData>(
                        pluginConfig.Value.Substring(1, pluginConfig.Value.Length - 2).Replace("\\", ""));
                    }
                    catch(Exception ex)
                    {
                        PluginContext.Log.Error(String.Format("Error while deserializing settings: {0}", ex));
                    }
                }

                
                PluginContext.Log.Info("JsonRPC settings:\n" + pluginConfig.Value);

                instance = settingsDataObj;

                // A null settingsDataObj makes this read throw, so an unparsable config returns
                // false. An empty Version leaves instance null but still returns true.
                if (!string.IsNullOrEmpty(instance.Version))
                {
                    if (!AreVersionsEquals(instance.Version))
                    {
                        instance = null;
                        PluginContext.Operations.AddErrorMessage("Plugin versions do not match. Contact support", "JsonRPC");
                        throw new Exception("Plugin versions do not match. Contact support");
                    }
                }
                else
                {
                    instance = null;
                }

                return true;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(String.Format("{0}", ex));
                instance = null;
                return false;
            }
        }

        private static bool AreVersionsEquals(string Version)
        {


            versioninfo = Version.Split('.');
            versionMajor = versioninfo[0];
            vesrionMinor = versioninfo[1];

            // Major and minor are each padded to three digits and joined, so "5.12" gives
            // "005012", that is 5012. This is compared with the assembly's Major.Minor built the
            // same way, and further parts such as a build number are ignored. A version with one
            // part or a non-numeric part throws, and the caller returns false.
            int versionInt = int.Parse(int.Parse(versioninfo[0]).ToString("000") + int.Parse(versioninfo[1]).ToString("000"));
            if (int.Parse(Assembly.GetExecutingAssembly().GetName().Version.Major.ToString("000") +
                Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString("000")) != versionInt)
            {
                PluginContext.Log.Error("JsonRPC Plugin: Versions are not equal: front version: " +
                    Assembly.GetExecutingAssembly().GetName().Version.ToString() +
                    ", version from settings:  " + versionMajor + "." + vesrionMinor);
                return false;
            }

            PluginContext.Log.Info("JsonRPC Plugin: Versions are equal: front version: " +
                Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." +
                Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() +
                ", version from settings:" + versionMajor + "." + vesrionMinor);

            return true;
        }
    }
}
