/*
 * Keeps an in-memory list of kiosk configs and reloads it from plugin settings on a timer. Storage
 * has two levels. The plugin-level settings under JSONRPCPlugin.AssemblyId hold a JSON list of
 * config ids. Each id has its own settings entry holding one serialized SSTConfig. FillStorage
 * loads once directly and then starts the timer. Timer reloads and the saves queued by CreateNew
 * go through the same SerialQueue, so they run one after another. A reload that sees a changed
 * config pushes a "ThemeChanged" notification to a connected client with that config id.
 */
using Resto.Front.Api;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Data.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using AustinHarris.JsonRpc;
using LormeDor.SST.Data.DTO;
using System.Threading.Tasks;
using System.Timers;
using LormeDor.Front.Plugins.JsonRPC.Properties;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;
using Settings = LormeDor.Front.Plugins.JsonRPC.Properties.Settings;
using static LormeDor.Front.Plugins.JsonRPC.iiko.DebugHelper;
using LormeDor.Front.Plugins.RPC.JSON;
using LormeDor.Front.Plugins.RPC.JSON.Socket;
using LormeDor.Front.Plugins.JsonRPC.Serializable;

namespace LormeDor.Front.Plugins.JsonRPC.Services
{
    internal class ConfigStorage
    {
        /// <summary>
        /// Null until the first successful load, and GetConfigById, GetConfigByMac and CreateNew
        /// check for that. The code replaces the list as a whole and never mutates it in place.
        /// </summary>
        private static List<SSTConfig> sstConfigs;
        /// <summary>
        /// Orders timer reloads and pending saves. The first load in FillStorage bypasses it.
        /// </summary>
        static readonly SerialQueue queue = new SerialQueue();
        private static Timer syncTimer = new Timer();
        private static readonly object configsLock = new object();

        public static void FillStorage()
        {
            LoadPluginSettingsInternal();

            syncTimer.Elapsed += (object sender, ElapsedEventArgs args) =>
           {
               LoadPluginSettings();
           };

            int mins = Settings.Default.SyncTimeoutMinutes;
            // Converts minutes to milliseconds, e.g. the default 10 gives 10 * 60 * 1000 = 600000.
            // System.Timers.Timer throws ArgumentException for an interval of zero or below.
            syncTimer.Interval = mins * 60 * 1000;

            // With the default AutoReset the timer keeps firing, and Elapsed is raised on a
            // thread-pool thread.
            syncTimer.Enabled = true;
        }

        /// <summary>
        /// Builds a fresh list and swaps it in only at the end. If reading the plugin-level
        /// settings throws, the outer catch logs it and the previous list stays in use.
        /// </summary>
        private static void LoadPluginSettingsInternal()
        {
            List<SSTConfig> configs = new List<SSTConfig>();
            try
            {
                var settings = PluginContext.Integration.GetPluginSettings(JSONRPCPlugin.AssemblyId);
                foreach (var setting in settings.GetSettings().Where(s => s.Key.Contains("SSTConfig")))
                {
                    try
                    {
                        // Each matching setting holds a JSON array of config ids. A setting that
                        // is not a TextBox, or whose value fails to parse, is logged by the inner
                        // catch and skipped.
                        var guids = JsonConvert.DeserializeObject<List<Guid>>((setting as TextBox).Value);
                        foreach (var guid in guids)
                            configs.AddRange(LoadSSTConfigs(guid));
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Error("LoadPluginSettingsInternal ", ex);
                    }
                }

                PluginContext.Log.Info($"Loaded {configs.Count} configs");
                foreach (SSTConfig config in configs)
                {
                    // Matches configs by Id against the previous list. Configs with no earlier
                    // entry, including all of them on the first load, trigger no notification.
                    var savedConfig = sstConfigs == null ? null : sstConfigs.FirstOrDefault(c => c.Id == config.Id);

                    if (savedConfig != null && !config.Equals(savedConfig))
                    {
                        var lastRevision = config.LastRevision == null ? " null " : config.LastRevision.Value.ToString("dd-MM-yyyy HH:mm.ss");
                        PluginContext.Log.Info("Terminal - " + config.Name + " | Latest Revision - " + lastRevision);

                        // Item2 of a client entry is compared with the config id. Only the first
                        // matching connection is notified.
                        if (RPCServer.Clients.Any(p => p.Value.Item2 == config.Id))
                        {
                            Guid connectionId = RPCServer.Clients.First(p => p.Value.Item2 == config.Id).Key;

                            PluginContext.Log.Info("Sending notification \"ThemeChanged\" for Terminal - " + config.Name);
                            // Blocks until the notification completes, so the list swap below
                            // waits for it.
                            Task.Run(async () => await RPCServer.NotifyClient(connectionId, "ThemeChanged", config.VisualConfig)).Wait();
                        }
                    }
                }
                DumpToFile("terminalConfigs", configs);
                sstConfigs = configs;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error while trying to load configs IDs", ex);
            }
        }

        private static List<SSTConfig> LoadSSTConfigs(Guid configId)
        {
            List<SSTConfig> configs = new List<SSTConfig>();
            try
            {
                // Per-config settings are addressed with the config id passed as both arguments,
                // the same way SaveSSTConfig writes them.
                var settings = PluginContext.Integration.GetPluginSettings(configId, configId);
                foreach (var setting in settings.GetSettings().Where(s => s.Key.Contains("SSTConfig")))
                {
                    try
                    {
                        var config = JsonConvert.DeserializeObject<SSTConfig>((setting as TextBox).Value);
                        configs.Add(config);

                        // Creates a data folder named after the MAC with colons removed, e.g.
                        // "AA:BB:CC:DD:EE:FF" becomes "AABBCCDDEEFF".
                        Directory.CreateDirectory(Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), config.MAC.Replace(":", "")));
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Error("LoadSSTConfigs", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Got error while trying to save configs with Id {configId}", ex);
            }

            return configs;
        }

        private static void LoadPluginSettings()
        {
            // The returned task is discarded, so the timer thread does not wait for the reload.
            queue.Enqueue(LoadPluginSettingsInternal);
        }

        public static SSTConfig GetConfigById(Guid sstId)
        {
            if (sstConfigs == null) return null;

            return sstConfigs.FirstOrDefault(c => c.Id == sstId);
        }

        public static SSTConfig GetConfigByMac(string macAddr)
        {
            if (sstConfigs == null)
                return null;

            // SequenceEqual compares the characters in order, which is exact, case-sensitive
            // matching. A null macAddr makes it throw ArgumentNullException.
            return sstConfigs.FirstOrDefault(c => c.MAC.SequenceEqual(macAddr));
        }

        public static Guid CreateNew(string macAddr, string hostName)
        {
            // A kiosk cannot be registered before the first load, because the save would then
            // write a list without the configs that are already stored.
            if (sstConfigs == null)
                throw new JsonRpcException(-32604, "No settings loaded", "Could register nothing before settings are loaded");

            Guid id = Guid.NewGuid();
            ITerminalsGroup center = PluginContext.Operations.GetHostTerminalsGroup();
            SSTConfig config = new SSTConfig
            {
                Id = id,
                MAC = macAddr,
                Name = hostName,
                SalePointId = center.Id
            };
            List<SSTConfig> configsToSave;
            lock (configsLock)
            {
                // Added right away so lookups find the new kiosk before the save job runs.
                // A new list replaces the old one, so readers enumerating the old list are unaffected.
                sstConfigs = new List<SSTConfig>(sstConfigs) { config };

                // Takes a copy inside the lock, so the queued save works on a list that later
                // changes to sstConfigs cannot touch.
                configsToSave = sstConfigs.ToList();
            }

            // The id is returned before the save runs. A failed save is only logged, so the new
            // config then exists in memory only until the next reload replaces the list.
            queue.Enqueue(() =>
           {
                PluginContext.Log.Info($"Saving {configsToSave.Count} configs");
               SavePluginSettings(configsToSave);
                PluginContext.Log.Info($"Saved {configsToSave.Count} configs");
           });
            return id;
        }

        private static void SavePluginSettings(IEnumerable<SSTConfig> configs)
        {
            PluginSettings pluginSettings = null;
            List<ISetting> settings = null;

            try
            {
                // If the existing settings cannot be read, saving starts from an empty list, so
                // only the new "SSTConfigs" entry is written.
                try
                {
                    settings = PluginContext.Integration
                        .GetPluginSettings(JSONRPCPlugin.AssemblyId)
                        .GetSettings().ToList();

                    // Drops every key containing "SSTConfig", so the id list ends up in a single
                    // "SSTConfigs" entry while other settings are kept.
                    settings.RemoveAll(s => s.Key.Contains("SSTConfig"));
                }
                catch (Exception) { settings = new List<ISetting>(); }

                // Only the ids are stored at plugin level, e.g. two configs give a JSON array of
                // two GUID strings.
                string value = JsonConvert.SerializeObject(configs.Select(c => c.Id).ToList());
                const string key = "SSTConfigs";
                ISetting settingTextBox = new TextBox(key, value, key, false, value.Length);

                settings.Add(settingTextBox);

                pluginSettings = new PluginSettings(JSONRPCPlugin.AssemblyId, null, 1, settings);
                PluginContext.Integration.UpdatePluginSettings(new List<IPluginSettings> { pluginSettings });

                // Per-config entries are written after the id list. SaveSSTConfig catches its own
                // errors, so one failing config does not stop the rest.
                foreach (var config in configs)
                {
                    SaveSSTConfig(config);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error while trying to save configs: ", ex);
                // Logs whichever of the two objects had been built before the failure.
                if (pluginSettings != null) PluginContext.Log.Info(JsonConvert.SerializeObject(pluginSettings));
                if (settings != null) PluginContext.Log.Info(JsonConvert.SerializeObject(settings));
            }
        }

        private static void SaveSSTConfig(SSTConfig config)
        {
            try
            {
                List<ISetting> settings = null;

                try
                {
                    settings = PluginContext.Integration
                         .GetPluginSettings(config.Id, config.Id)
                         .GetSettings().ToList();

                    settings.RemoveAll(s => s.Key.Contains("SSTConfig"));
                }
                catch (Exception) { settings = new List<ISetting>(); }

                string value = JsonConvert.SerializeObject(config);
                // The key contains "SSTConfig", which is what LoadSSTConfigs filters on when
                // reading it back.
                string key = "SSTConfig " + config.MAC;
                ISetting settingTextBox = new TextBox(key, value, key, false, value.Length);

                settings.Add(settingTextBox);

                var pluginSettings = new PluginSettings(config.Id, config.Id, 1, settings);
                PluginContext.Integration.UpdatePluginSettings(new List<IPluginSettings> { pluginSettings });

                // Creates the same MAC-named folder that LoadSSTConfigs creates. CreateDirectory
                // does nothing if the folder already exists.
                Directory.CreateDirectory(Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), config.MAC.Replace(":", "")));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error while trying to save config " + config.MAC, ex);
            }
        }
    }
}
