/*
 * Keeps an in-memory list of kiosk configurations read from the plugin settings store, refreshes
 * it on a timer and writes new configurations back. FillStorage loads the list once on the calling
 * thread, then starts two timers: one hands periodic reloads to a shared queue, the other checks
 * once a minute whether the menu should be reloaded. A reload reads a JSON list of Guids from the
 * assembly's settings, then reads each Guid's own settings entry and deserializes the
 * configuration body. Configurations that changed since the previous load trigger a "ThemeChanged"
 * notification to a connected RPC client. CreateNew registers a configuration at once in memory
 * and hands its save to the same queue as the reloads.
 */
using LormeDor.Front.Plugin.SmartKiosk;
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using LormeDor.Plugin.Front.SmartKiosk.iiko;
using LormeDor.Plugin.Front.SmartKiosk.Serializable;
using LormeDor.SST.Data.DTO;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;

namespace LormeDor.Plugin.Front.SmartKiosk.Services
{
    class ConfigStorage
    {
        /// <summary>
        /// Shared by timer-driven reloads and the saves queued by CreateNew.
        /// </summary>
        private static readonly SerialQueue queue = new SerialQueue();
        private static System.Timers.Timer _syncTimer = new System.Timers.Timer();
        private static System.Timers.Timer _timer = new System.Timers.Timer();
        /// <summary>
        /// Null until the first load finishes without an outer error; after that it is replaced as
        /// a whole list, never edited in place.
        /// </summary>
        private static List<SSTConfig> sstConfigs;
        /// <summary>
        /// Only CreateNew takes this lock, around its copy-and-replace of sstConfigs.
        /// </summary>
        private static readonly object configsLock = new object();

        public static void FillStorage()
        {
            // The first load runs directly, so lookups can succeed as soon as FillStorage returns,
            // before either timer has fired.
            LoadPluginSettingsInternal();
            _syncTimer.Elapsed += (sender, args) =>
            {
                LoadPluginSettings();
            };
            var timeout = Properties.Settings.Default.SyncTimeoutMinutes;
            // Converts minutes to milliseconds, e.g. a setting of 5 gives 300000 ms.
            _syncTimer.Interval = timeout * 60 * 1000; //minute
            _syncTimer.Enabled = true;

            _timer.Elapsed += (sender, args) =>
            {
                TimerEvent();
            };
            _timer.Interval = 60 * 1000; //minute
            _timer.Enabled = true;
        }

        private static void TimerEvent()
        {
            // The timer ticks every minute and the clock is formatted to minute resolution, e.g.
            // 07:30 becomes "07:30", which is then checked with Contains against AutoRefreshTime.
            if (SmartKioskPlugin.GeneralSettings.AutoRefreshTime.Contains(DateTime.Now.ToString("HH:mm")))
            {
                try
                {
                    PluginContext.Log.Info("Started auto refresh menu...");
                    MenuLoader.PlanReload();
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"Caught Exception getting categories", ex);
                    PluginContext.Operations.AddWarningMessage(Properties.Resources.MessageErrorOnRenewMenu, "BOS SST");
                }
            }
        }

        private static void LoadPluginSettingsInternal()
        {

            var result = new List<SSTConfig>();
            try
            {
                // The key filter also matches the "SSTConfigs" entry written by
                // SavePluginSettings, whose value is the JSON Guid list parsed below.
                var settings = PluginContext.Integration.GetPluginSettings(SmartKioskPlugin.AssemblyId).GetSettings()
                    .Where(s => s.Key.Contains("SSTConfig")).ToList();

                foreach (var setting in settings)
                {
                    try
                    {
                        // A setting that is not a TextBox, or whose value is not a Guid array,
                        // throws here; the catch below logs it and moves on to the next setting.
                        var confs = JsonConvert.DeserializeObject<List<Guid>>((setting as TextBox).Value);
                        foreach (var conf in confs)
                        {
                            result.AddRange(LoadSSTConfigs(conf));
                        }
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Error("LoadPluginSettingsInternal ", ex);
                    }

                }


                PluginContext.Log.Info($"Loaded {result.Count} configs");
                // Обновление экранов при изменении данных
                foreach (var config in result)
                {
                    // Compares with the list from the previous load; on the first load sstConfigs
                    // is null, so no notification is sent.
                    var old = sstConfigs?.FirstOrDefault(c => c.Id == config.Id);
                    if (old != null && !config.Equals(old))
                    {
                        var dt = config.LastRevision.HasValue ? config.LastRevision.Value.ToString("dd-MM-yyyy HH:mm.ss") : " null ";
                        PluginContext.Log.Info($"Terminal - {config.Name} | Latest Revision - {dt}");
                        if (RPCServer.Clients.Any(p => p.Value.Item2 == config.Id))
                        {
                            // Only the first client bound to this configuration Id is notified.
                            var id = RPCServer.Clients.First(p => p.Value.Item2 == config.Id).Key;
                            PluginContext.Log.Info($"Sending notification \"ThemeChanged\" for Terminal - {config.Name}");
                            RPCServer.NotifyClient(id, "ThemeChanged", config.VisualConfig);
                        }
                    }
                }
                DebugHelper.DumpToFile("terminalConfigs", result);
                // The list is swapped only after every entry has been read; if the outer try
                // fails, the previous list stays in place.
                sstConfigs = result;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got error while trying to load configs IDs", e);
            }
        }
        private static List<SSTConfig> LoadSSTConfigs(Guid configId)
        {
            var result = new List<SSTConfig>();
            try
            {
                // Each configuration lives in its own settings record, addressed by its Id passed
                // twice.
                var settings = PluginContext.Integration.GetPluginSettings(configId, configId).GetSettings()
                   .Where(s => s.Key.Contains("SSTConfig")).ToList();

                foreach (var setting in settings)
                {

                    try
                    {
                        var textBox = setting as TextBox;

                        var el = new SSTConfig();

                        try
                        {
                            el = JsonConvert.DeserializeObject<SSTConfig>(textBox.Value);
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                // Recovery for a layout value that fails to deserialize: the first
                                // comma-separated chunk containing "layout" is found and its value
                                // is replaced by "Basic". For a chunk `"layout":"Grid"}`, the text
                                // after the first colon is `"Grid"}`; stripping the brace and
                                // quotes gives Grid, so `"layout":"Grid"` becomes
                                // `"layout":"Basic"` before a second deserialize attempt.
                                if (ex.Message.Contains("Path 'visualConfig.layout'"))
                                {
                                    var splitedConig = textBox.Value.Split(',');
                                    foreach (var val in splitedConig)
                                    {
                                        if (val.Contains("layout"))
                                        {
                                            var layoutValue = val.Split(':')[1].Replace("}", "");
                                            layoutValue = layoutValue.Replace("\"", "");
                                            el = JsonConvert.DeserializeObject<SSTConfig>(textBox.Value.Replace("\"layout\":\"" + layoutValue + "\"", "\"layout\":\"Basic\""));
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other error is rethrown with only its message; the
                                    // per-setting catch logs it and this entry is skipped.
                                    throw new Exception(ex.Message);
                                }
                            }
                            catch (Exception exx)
                            {
                                throw new Exception(exx.Message);
                            }

                        }

                        // If no chunk contained "layout", el is still the empty SSTConfig created
                        // above and is added as it stands.
                        result.Add(el);

                        // The folder name is the MAC without colons, e.g. AA:BB:CC becomes AABBCC.
                        // The config is already in result, so an error here is only logged.
                        Directory.CreateDirectory(
                       Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(),
                       el.MAC.Replace(":", "")));

                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Error("LoadSSTConfigs", ex);
                    }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Got error while trying to save configs with Id {configId}", e);
            }
            return result;
        }

        private static void LoadPluginSettings()
        {
            // Timer reloads go through the queue instead of running on the timer thread directly.
            queue.Enqueue(LoadPluginSettingsInternal);
        }

        public static SSTConfig GetConfigById(Guid sstId)
        {
            if (sstConfigs == null)
                return null;

            return sstConfigs.FirstOrDefault(c => c.Id == sstId);
        }

        public static bool TryGetDebugConfig(out SSTConfig configuration)
        {
            configuration = null;
            // A configuration matches when its sale point equals the host restaurant's department,
            // or when its Code contains "test" in any letter case; the first match is returned.
            if (!(sstConfigs?.Any(cc => cc.SalePointId == PluginContext.Operations.GetHostRestaurant().DepartmentId || (!string.IsNullOrEmpty(cc.Code) && cc.Code.ToLower().Contains("test"))) ?? false))
            {
                return false;
            }

            configuration = sstConfigs?.FirstOrDefault(cc => cc.SalePointId == PluginContext.Operations.GetHostRestaurant().DepartmentId || (!string.IsNullOrEmpty(cc.Code) && cc.Code.ToLower().Contains("test")));
            return true;
        }

        public static bool TryGetConfigurationById(Guid? id, out SSTConfig configuration)
        {
            configuration = null;
            if (id == null)
            {
                return false;
            }
            // False when nothing is loaded yet or no configuration has this Id.
            if (!(sstConfigs?.Any(cc => cc.Id == id) ?? false))
            {
                return false;
            }

            configuration = sstConfigs?.FirstOrDefault(cc => cc.Id == id.Value);
            return true;
        }

        public static SSTConfig GetConfigByMac(string macAddr)
        {
            if (sstConfigs == null)
                return null;

            // Compares character by character, so case and separators must match exactly: "aa:bb"
            // does not match "AA:BB".
            return sstConfigs.FirstOrDefault(c => c.MAC.SequenceEqual(macAddr));
        }

        public static Guid CreateNew(string macAddr, string hostName)
        {
            if (sstConfigs == null)
                throw new AustinHarris.JsonRpc.JsonRpcException(-32604, "No settings loaded", "Could register nothing before settings are loaded");
            var id = Guid.NewGuid();
            var terminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();
            var config = new SSTConfig
            {
                Id = id,
                MAC = macAddr,
                Name = hostName,
                SalePointId = terminalsGroup.Id
            };
            List<SSTConfig> configsToSave;
            lock (configsLock)
            {
                // The new config is visible to lookups at once, before the queued save has run.
                // A new list replaces the old one, so readers enumerating the old list are unaffected.
                sstConfigs = new List<SSTConfig>(sstConfigs) { config };

                // A copy taken inside the lock, so the queued save writes the list as it was right
                // after this call.
                configsToSave = sstConfigs.ToList();
            }
            queue.Enqueue(
                () =>
                {
                    PluginContext.Log.Info($"Saving {configsToSave.Count} configs");
                    SavePluginSettings(configsToSave);
                    PluginContext.Log.Info($"Saved {configsToSave.Count} configs");
                });

            return id;
        }

        private static void SavePluginSettings(IEnumerable<SSTConfig> configs)
        {
            PluginSettings settings = null;
            List<ISetting> newSettings = null;

            try
            {
                try
                {
                    newSettings = PluginContext.Integration.GetPluginSettings(SmartKioskPlugin.AssemblyId).GetSettings().ToList();
                    // Every entry whose key contains "SSTConfig" is dropped, so the Id list
                    // written below replaces the old one instead of sitting next to it.
                    newSettings.RemoveAll(s => s.Key.Contains("SSTConfig"));
                }
                catch (Exception)
                {
                    // If reading the current settings fails, the assembly settings are rebuilt
                    // from only the Id list.
                    newSettings = new List<ISetting>();
                }

                // The Id list and the per-config bodies both come from the configs argument.
                var ids = JsonConvert.SerializeObject(configs.Select(c => c.Id).ToList());
                const string pluginSettingsId = "SSTConfigs";
                var setting = new TextBox(pluginSettingsId, ids, pluginSettingsId, false, ids.Length);
                newSettings.Add(setting);
                settings = new PluginSettings(SmartKioskPlugin.AssemblyId, null, 1, newSettings);
                PluginContext.Integration.UpdatePluginSettings(new List<IPluginSettings> { settings });

                // Runs only after the Id list was stored; each configuration is then saved in its
                // own record by SaveSSTConfig, which logs its own errors.
                foreach (var cc in configs)
                    SaveSSTConfig(cc);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got error while trying to save configs: ", e);
                // On failure, whatever settings were already built are written to the log.
                if (settings != null)
                    PluginContext.Log.Info(JsonConvert.SerializeObject(settings));
                if (newSettings != null)
                    PluginContext.Log.Info(JsonConvert.SerializeObject(newSettings));
            }
        }

        private static void SaveSSTConfig(SSTConfig config)
        {
            try
            {
                List<ISetting> newSettings;
                try
                {
                    newSettings = PluginContext.Integration.GetPluginSettings(config.Id, config.Id).GetSettings().ToList();
                    newSettings.RemoveAll(s => s.Key.Contains("SSTConfig"));
                }
                catch (Exception)
                {
                    newSettings = new List<ISetting>();
                }
                var val = JsonConvert.SerializeObject(config);
                // The key contains "SSTConfig", so LoadSSTConfigs' filter finds it on the next
                // reload, and the RemoveAll above drops the earlier entry.
                var pluginSettingsId = "SSTConfig " + config.MAC;
                var setting = new TextBox(pluginSettingsId, val, pluginSettingsId, false, val.Length);
                newSettings.Add(setting);
                PluginSettings settings = new PluginSettings(config.Id, config.Id, 1, newSettings);
                PluginContext.Integration.UpdatePluginSettings(new List<IPluginSettings> { settings });

                // Creates the same colon-free MAC folder that LoadSSTConfigs creates when it reads
                // the config.
                Directory.CreateDirectory(
                    Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(),
                    config.MAC.Replace(":", "")));
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got error while trying to save config " + config.MAC, e);
            }
        }
    }
}
