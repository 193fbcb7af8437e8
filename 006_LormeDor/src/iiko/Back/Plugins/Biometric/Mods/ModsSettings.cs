/*
 * Keeps a dictionary of string pairs as a plugin setting on the iiko server. The value is stored
 * as JSON inside a single text setting keyed "ModsSettings". The static constructor loads it once
 * through GetCurrentConfig, and LoadConfig can be called again to refresh it. GetCurrentConfig
 * finds the PluginSettings entity whose PluginKey equals _settingId, unpacks the text setting and
 * deserializes its JSON. SaveSettings wraps an object into that same text setting and sends it
 * through the front update service. If the stored JSON does not parse, GetCurrentConfig strips one
 * layer of quoting, parses again and writes the repaired value back.
 */
using LormeDor.iiko.Back.Plugins.Biometric.Properties;
using Newtonsoft.Json;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Data;
using Resto.UI.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TextBox = Resto.Common.Plugins.TextBox;

namespace LormeDor.iiko.Back.Plugins.Biometric.Mods
{
    public class ModsData
    {
        public Dictionary<string, string> ModsForPositions { get; set; }

        /// <summary>
        /// Writes the label, then one "key - value" line per pair, so the first pair shares a line
        /// with the label, for example "ModsForPositions: a - b\nc - d\n"; ModsForPositions must be
        /// non-null here, because the foreach dereferences it.
        /// </summary>
        public override string ToString()
        {
            var str = new StringBuilder();
            str.Append("ModsForPositions: ");
            foreach (var kvp in ModsForPositions)
            {
                str.AppendLine(kvp.Key + " - " + kvp.Value);
            }
            return str.ToString();
        }
    }

    public static class ModsLoader
    {
        private static Guid _assemblyId = new Guid("b5e67c18-c1a4-454a-a673-844a3a6a101f");
        private static Guid _settingId = new Guid("b5e67c18-c1a4-454a-a673-844a3a6a1011");

        private static bool exit;

        /// <summary>
        /// Returns null whenever _instance is null, which is the case after a failed load or when
        /// no setting entity exists.
        /// </summary>
        public static Dictionary<string, string> ModsForPositions
        {
            get { return _instance?.ModsForPositions; }
        }
        

        /// <summary>
        /// Never returns null: when nothing is loaded it hands back a fresh empty ModsData, which
        /// is not stored, so edits to it are lost.
        /// </summary>
        public static ModsData Settings
        {
            get { return _instance ?? new ModsData(); }
        }

        private static ModsData _instance { get; set; }

        static ModsLoader()
        {
            // LoadConfig replaces this value at once and sets it to null when no setting entity is
            // found, so the empty instance survives only if loading returns one.
            _instance = new ModsData();
            LoadConfig(false);
        }

        /// <summary>
        /// Overwrites _instance with whatever GetCurrentConfig returns, including null, and any
        /// exception from it also leaves _instance null; showMessage only gates the log line.
        /// </summary>
        public static void LoadConfig(bool showMessage)
        {
            try
            {
                ModsData modsSettings = null;

                modsSettings = GetCurrentConfig<ModsData>();

                _instance = modsSettings;

                if (modsSettings != null && showMessage)
                    NLogger.Log.Info("Moads Settims: Settings was loaded\n" + (modsSettings?.ToString()));
                MessageBox.Show(Resources.SettingsApplied);

            }
            catch (Exception e)
            {
                NLogger.Log.Error($"Moads Settims: Could not load config\n{e}");
                _instance = null;
            }
        }

        /// <summary>
        /// Serializes config to JSON, puts it in one text setting, turns that setting list into the
        /// raw value, and sends it with the assembly and setting ids; any error is shown and then
        /// rethrown so callers see it.
        /// </summary>
        public static void SaveSettings(object config)
        {

            try
            {
                var settings = new List<Setting>
                {
                    new TextBox()
                    {
                        LabelText = "ModsSettings",
                        Key = "ModsSettings",
                        IsReadonly = false,
                        Value = JsonConvert.SerializeObject(config)
                    }
                };
                var s = PluginSettingsService.Serialize(settings);
                // GetCurrentConfig finds this entity by _settingId, so the id passed here and the
                // id matched there must stay the same.
                var pluginSettings = new PluginSettings(_assemblyId, _settingId, "ModsSettings", s);
                var runSaveAsync = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new[] { new ByValue<PluginSettings>(pluginSettings) });
                var call = new AsyncCallHelper<object>();
                call.Call(runSaveAsync);
            }
            catch (Exception e)
            {
                MessageBox.Show($"{e}");
                throw;
            }
        }

        /// <summary>
        /// Returns default when no entity has this setting id; the entity must also hold a text
        /// setting keyed "ModsSettings", since customerJson is dereferenced before any try block.
        /// </summary>
        public static TResult GetCurrentConfig<TResult>()
        {
            var all = EntityManager.INSTANCE.GetAll<PluginSettings>();
            var pluginSettings = all.FirstOrDefault(s => s.PluginKey == _settingId);
            if (pluginSettings == null)
                return default(TResult);
            var jSetting = PluginSettingsService.Deserialize(pluginSettings.RawValue);
            var customerJson = jSetting.FirstOrDefault(s => s.Key == "ModsSettings") as TextBox;
            string settingsJson = customerJson.Value;
            TResult targetObject = default;
            try
            {
                try
                {
                    targetObject = JsonConvert.DeserializeObject<TResult>(settingsJson);
                    return targetObject;
                }
                catch (JsonException)
                {
                    // Handles JSON stored as a quoted string: the text "{\"a\":1}" with its outer
                    // quotes loses its first and last characters and every backslash, becoming
                    // {"a":1}; backslashes inside values are removed as well.
                    settingsJson = settingsJson.Substring(1, settingsJson.Length - 2).Replace("\\", "");

                    targetObject = JsonConvert.DeserializeObject<TResult>(settingsJson);
                    // Saves the repaired object so the next load parses on the first attempt; a
                    // save failure is rethrown and caught by the outer handler.
                    SaveSettings(targetObject);
                    MessageBox.Show("Settings rewritten");
                    return targetObject;
                }
            }
            catch (Exception e)
            {
                // Reached when the repaired text still fails to parse or the save throws; the
                // method then falls through and returns default.
                MessageBox.Show("Could not convert settings data\nTry to enter settings again");
                NLogger.Log.Info($"Could not Deserialize SettingsData: {e}");
            }

            return default(TResult);
        }
    }
}
