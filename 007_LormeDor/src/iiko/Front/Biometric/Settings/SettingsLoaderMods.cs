/*
 * Loads the role-to-mode map used by multi-control login from a second plugin setting. It parses
 * the JSON the same way SettingsLoader does, but has no version check and no timer. The load runs
 * inside the instance constructor, so it happens when the type is first used and afterwards only
 * on Resync. GotSettings is raised after each load that produced data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using LormeDor.iiko.Front.Biometric.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Settings;

namespace LormeDor.iiko.Front.Biometric.Settings
{
    internal class SettingsLoaderMods
    {

        private static readonly SettingsLoaderMods _instance;

        public static Guid AssemblyId;
        public static Guid SettingId;
        public static SettingsLoaderMods Instance => _instance;
        /// <summary>
        /// Reads through instance, so it throws NullReferenceException while no map is loaded.
        /// </summary>
        public static Dictionary<string, string> ModsForPositions => instance.ModsForPositions;

        static SettingsLoaderMods()
        {
            _instance = new SettingsLoaderMods();
        }
        SettingsLoaderMods()
        {

            AssemblyId = new Guid("b5e67c18-c1a4-454a-a673-844a3a6a101f");
            SettingId = new Guid("b5e67c18-c1a4-454a-a673-844a3a6a1011");
            PluginContext.Log.Info($"assemblyId2 - {AssemblyId}");
            // Runs from the constructor that the static constructor calls, so the first access to
            // any static member triggers a synchronous load from the front settings.
            Sync();
        }

        public void Resync()
        {
            Sync();
        }

        [HandleProcessCorruptedStateExceptions]
        static private void Sync()
        {
            LoadSettings();
            try
            {
                if (instance != null)
                {
                    PluginContext.Log.Info("Sync Mods: invoke GotSettings event");
                    GotSettings?.Invoke(instance);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message);
                PluginContext.Log.Error(ex.StackTrace);
            }
        }

        static void LoadSettings()
        {
            try
            {
                IPluginSettings settings = PluginContext.Integration.GetPluginSettings(SettingId);

                IList<ISetting> settingsList = settings.GetSettings();

                // An empty settings list or a first setting that is not a TextBox leaves data
                // null. The parse and the log line below then throw, and the outer catch sets
                // instance to null.
                var data = settingsList.FirstOrDefault() as TextBox;
                SettingsDataMods deserializedSettingsData = null;
                try
                {
                    try
                    {
                        // Same two-step parse as SettingsLoader: quoted and escaped text first,
                        // with the raw text as the fallback.
                        deserializedSettingsData = JsonConvert.DeserializeObject<SettingsDataMods>(data.Value.Substring(1, data.Value.Length - 2).Replace("\\", ""));
                    }
                    catch (Exception)
                    {
                        deserializedSettingsData = Newtonsoft.Json.JsonConvert.DeserializeObject<SettingsDataMods>(data.Value);
                    }
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"Error while deserializing settings: {ex}");
                }

                // Logs the raw setting text on every load, including after a failed parse, which
                // leaves instance null.
                PluginContext.Log.Info("Biometric settings:\n" + data.Value);

                instance = deserializedSettingsData;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Settings Loader: Failed to load settings for mode MultiСontrol: {ex}");
                instance = null;
            }
        }

        /// <summary>
        /// Holds the last loaded map, or null after any failed load.
        /// </summary>
        private static SettingsDataMods instance;

        public delegate void OnGotSettings(SettingsDataMods data);
        public static event OnGotSettings GotSettings;
    }
}
