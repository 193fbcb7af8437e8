/*
 * Code-behind for a settings editor that lists terminal configurations (SSTConfig) and lets the
 * user edit, save or delete the one chosen in a combo box. At load, the plugin's own
 * PluginSettings record supplies a JSON list of config ids under a key containing "SSTConfig", and
 * each id names a separate PluginSettings record holding that config as JSON. Saving rewrites the
 * id list and then each config's record, and deleting removes the id and marks the config's record
 * deleted. The configs list and the combo box items share one order, so a selected index maps
 * straight to a config. Unsaved edits, tracked by terminalModel.HasChanges, trigger a save prompt
 * on selection change and on unload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Resto.Data;
using Resto.Framework.Data;
using Resto.UI.Common;
using System.Windows.Forms;
using LormeDor.SST.Data.DTO;
using Newtonsoft.Json;
using Resto.Common.Plugins;
using Resto.Framework.Common;
using MessageBox = System.Windows.MessageBox;

namespace LormeDor.SST.Plugins.Back.Terminals
{
    public partial class TerminalSettingsControl
    {
        /// <summary>
        /// Loaded configs in the same order as the combo box items; TerminalSelected indexes into
        /// it with the combo's SelectedIndex.
        /// </summary>
        private BindingList<SSTConfig> configs = new BindingList<SSTConfig>();
        private readonly TerminalModel terminalModel = new TerminalModel();
        private List<PointOfSale> _salePoints;
        /// <summary>
        /// Config shown in the editor, or null before any selection and after a delete;
        /// SaveSettings, DeleteSettings, DeleteConfig and the currency handler all work on it.
        /// </summary>
        private SSTConfig _currConfig;

        public TerminalSettingsControl()
        {
            // Set before InitializeComponent so later Properties.Resources lookups follow the
            // current thread culture.
            Properties.Resources.Culture = System.Threading.Thread.CurrentThread.CurrentCulture;

            InitializeComponent();

            terminalSelectionBox.Text = "Select the terminal";

            var allGroupsExceptWorkshops = EntityManager.INSTANCE.GetAllNotDeleted<Group>().ToList();
            // The model's lists are created empty here; only Groups is filled in this constructor.
            terminalModel.Groups = new BindingList<Group>();
            terminalModel.Tables = new BindingList<Table>();
            terminalModel.TakeawayTables = new BindingList<Table>();
            terminalModel.TakeawayOrderTypes = new BindingList<OrderType>();
            terminalModel.OrderTypes = new BindingList<OrderType>();

            if (allGroupsExceptWorkshops.Any())
            {
                var filteredGroups = allGroupsExceptWorkshops.Where(g => !g.Deleted);
                terminalModel.Groups.AddRange(filteredGroups);
            }

            _salePoints = EntityManager.INSTANCE.GetAllNotDeleted<PointOfSale>().ToList();

            // LoadSettings shows its own error and returns an empty list on failure, so the
            // control still builds with no configs.
            configs.AddRange(LoadSettings());

            // Filling the combo box happens before the SelectionChanged handler is attached, so
            // this first fill cannot raise the save prompt.
            RefreshTerminalList();

            terminalSelectionBox.SelectionChanged += TerminalSelected;
            // Unloaded is used as the close hook: leaving the control offers to save pending
            // edits.
            Unloaded += FormClosing;

            DataContext = terminalModel;
        }

        public void ColorPaletteCell_Click(object sender, SelectionChangedEventArgs args)
        {
            if (colorPaletteDataGrid.SelectedItem != null)
            {
                // The selected row is read through dynamic, so a row without a Key member fails
                // only at run time.
                dynamic cell = colorPaletteDataGrid.SelectedItem;
                var palette = terminalModel.ColorPalette;
                var dialog = new ColorDialog { FullOpen = true };
                // Cancelling the color dialog leaves the palette untouched.
                if (dialog.ShowDialog() == DialogResult.Cancel) return;
                var col = dialog.Color.DColorToMColor();
                palette[cell.Key] = new System.Windows.Media.SolidColorBrush(col);

                // The same dictionary is assigned back so the change goes through the model's
                // property setter rather than only mutating the dictionary in place.
                terminalModel.ColorPalette = palette;
            }
        }

        /// <summary>
        /// Returns every config listed by this plugin's main settings record, loading each one
        /// through LoadConfigs; any failure shows a message and yields an empty list.
        /// </summary>
        public List<SSTConfig> LoadSettings()
        {
            try
            {
                var allSettings = EntityManager.INSTANCE.GetAll<PluginSettings>();

                // OrderBy on a bool puts false first, so a record not marked deleted, if any,
                // comes first and is the one kept below.
                var thisPluginSetting = allSettings.Where(s => s.PluginKey == ConfigurationPlugin.AssemblyId).OrderBy(s => s.Deleted).ToList();

                // The test is on the count of all settings records, not only this plugin's; when
                // it holds, every later record of this plugin is marked deleted on the server and
                // the first is sent back as not deleted.
                if (allSettings.Count > 1)
                {
                    foreach (var s in thisPluginSetting.Skip(1))
                    {
                        s.Deleted = true;
                        var deletionCall = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>> { new ByValue<PluginSettings>(s) });
                        new AsyncCallHelper<object>().Call(deletionCall);
                    }

                    var setting = thisPluginSetting.FirstOrDefault();
                    setting.Deleted = false;
                    var serviceMethodCall = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>> { new ByValue<PluginSettings>(setting) });
                    new AsyncCallHelper<object>().Call(serviceMethodCall);
                }

                // If no non-deleted record with this plugin key exists, FirstOrDefault gives null,
                // reading RawValue throws, and the catch below returns an empty list.
                var settings = PluginSettingsService.Deserialize(allSettings.Where(s => s.PluginKey == ConfigurationPlugin.AssemblyId && !s.Deleted).FirstOrDefault().RawValue);

                // Matches the "SSTConfigs" key written by SaveSettings and DeleteSettings; its
                // value is a JSON array of config ids.
                var configKeys = settings.Where(c => c.Key.Contains("SSTConfig")).ToList();
                var configsIds = new List<SSTConfig>();

                foreach (var s in configKeys)
                {
                    // A matching entry that is not a TextBox, or whose value is not a Guid array,
                    // throws and aborts the whole load through the outer catch.
                    var storedConfigs = JsonConvert.DeserializeObject<List<Guid>>(((Resto.Common.Plugins.TextBox)s).Value);

                    foreach (var Id in storedConfigs)
                    {
                        var storedSettings = LoadConfigs(allSettings, Id);
                        configsIds.AddRange(storedSettings);
                    }
                }

                return configsIds;
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.ErrorLoadingSettings + " " + ex.Message);
                return new List<SSTConfig>();
            }
            
        }

        /// <summary>
        /// Each config lives in its own PluginSettings record whose PluginKey is the config id;
        /// this returns the configs parsed from that record's "SSTConfig" entries.
        /// </summary>
        private List<SSTConfig> LoadConfigs(ReadOnlyCollection<PluginSettings> settings, Guid configId)
        {
            var list = new List<SSTConfig>();

            try
            {
                // Newest first by Created, so Skip(1) below touches only older duplicates and the
                // newest record survives.
                var allSettingsRecords = settings.Where(s => s.PluginKey == configId).OrderByDescending(s => s.Created);
                
                // As in LoadSettings, this checks the total record count; when it exceeds one,
                // older duplicates for this id are marked deleted and the newest is resent as not
                // deleted.
                if (settings.Count > 1)
                {
                    foreach (var s in allSettingsRecords.Skip(1))
                    {
                        s.Deleted = true;
                        var deletionCall = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>> { new ByValue<PluginSettings>(s) });
                        new AsyncCallHelper<object>().Call(deletionCall);
                    }

                    var setting = settings.Where(s => s.PluginKey == configId).OrderByDescending(s => s.Created).FirstOrDefault();
                    setting.Deleted = false;
                    var serviceMethodCall = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>> { new ByValue<PluginSettings>(setting) });
                    new AsyncCallHelper<object>().Call(serviceMethodCall);
                }
                
                // First throws when no non-deleted record has this id; the outer catch then shows
                // the error and returns the still empty list.
                var storedSettings = PluginSettingsService.Deserialize(settings.Where(s => s.PluginKey == configId && !s.Deleted).First().RawValue).Where(c => c.Key.Contains("SSTConfig")).ToList();

                foreach (Resto.Common.Plugins.Setting s in storedSettings)
                {
                    // A per-entry catch lets one unreadable config be reported and skipped while
                    // the rest still load.
                    try
                    {
                        var config = JsonConvert.DeserializeObject<SSTConfig>(((Resto.Common.Plugins.TextBox)s).Value);
                        list.Add(config);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(Properties.Resources.ErrorLoadingSettings + ": " + ex.Message);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.ErrorLoadingSettings + " " + ex.Message);
                return list;
            }
        }

        /// <summary>
        /// Rebuilds the combo box from configs in list order; when configs is empty the box is left
        /// as it is.
        /// </summary>
        private void RefreshTerminalList()
        {
            if (configs != null && configs.Any())
            {
                terminalSelectionBox.Items.Clear();
                // Clearing and deselecting raises SelectionChanged; with nothing selected
                // TerminalSelected only offers the save prompt and assigns no config.
                terminalSelectionBox.SelectedIndex = -1;
                // Editing stays disabled until a terminal is picked again.
                settingsTabControl.IsEnabled = false;
          
                foreach (var i in configs.Select(i => i.Name).ToArray())
                {
                    terminalSelectionBox.Items.Add(i);
                }
            }
        }

        /// <summary>
        /// Handles a new combo selection: pending edits are saved first, then the chosen config is
        /// loaded into the model.
        /// </summary>
        private void TerminalSelected(object s, EventArgs a)
        {
            if (
                terminalModel.HasChanges &&
                MessageBox.Show(Properties.Resources.ExternalHierarchySaveDataBeforeClose, "",
                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Runs while _currConfig still points to the previously shown config, so it is
                // that config whose edits get written.
                SaveSettings();
            }

            if (terminalSelectionBox.SelectedItem != null)
            {
                // Valid because RefreshTerminalList adds items in the same order as configs.
                _currConfig = configs[terminalSelectionBox.SelectedIndex];
                terminalModel.SetCurrentConfig(_currConfig);
                
                settingsTabControl.IsEnabled = true;
            }
        }

        /// <summary>
        /// Writes an empty settings record for the given key. It then returns the one read back
        /// from the entity cache, or the local instance while the cache does not hold it yet.
        /// </summary>
        private PluginSettings CreateSettingsRecord(Guid settingId)
        {
            var settingsList = new List<Resto.Common.Plugins.Setting>();

            var rawValue = PluginSettingsService.Serialize(settingsList);

            // The record's PluginKey is the given key, either the plugin id or a config id, and it
            // starts with an empty serialized settings list.
            var newSetting = new PluginSettings(Guid.NewGuid(), settingId, "SSTConfigs", rawValue);
            var serviceMethodCall = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>> { new ByValue<PluginSettings>(newSetting) });
            new AsyncCallHelper<object>().Call(serviceMethodCall);

            // The call helper's completion is not awaited here, so the cache may not yet contain
            // the new record; the local object is then returned instead.
            newSetting = EntityManager.INSTANCE.GetAllNotDeleted<PluginSettings>().FirstOrDefault(s => s.PluginKey == settingId) ?? newSetting;

            return newSetting;
        }

        /// <summary>
        /// Removes the selected config: rewrites the main id list without it, then has DeleteConfig
        /// mark its record deleted and drop it from configs.
        /// </summary>
        private void DeleteSettings()
        {
            try
            {
                if (_currConfig != null)
                {
                    // configs still contains the current config at this point, so it is filtered
                    // out of the id list explicitly.
                    var configStringRecord = JsonConvert.SerializeObject(configs.Where(c => c.Id != _currConfig.Id).Select(c => c.Id).ToList());

                    var allSettings = EntityManager.INSTANCE.GetAllNotDeleted<PluginSettings>();
                    // A missing main record leaves setting null, and the next line throws into the
                    // catch.
                    var setting = allSettings.FirstOrDefault(c => c.PluginKey == ConfigurationPlugin.AssemblyId);

                    var settings = PluginSettingsService.Deserialize(setting.RawValue);
                    // Drops any existing id-list entry so exactly one "SSTConfigs" entry remains
                    // after the add.
                    settings.RemoveAll(s => s.Key.Contains("SSTConfig"));

                    var textBox = new Resto.Common.Plugins.TextBox();
                    textBox.LabelText = "SSTConfigs";
                    textBox.Key = "SSTConfigs";
                    textBox.IsReadonly = false;
                    textBox.Value = configStringRecord;

                    settings.Add(textBox);

                    var rawValue = PluginSettingsService.Serialize(settings);

                    setting.RawValue = rawValue;

                    var serviceMethodCall = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>> { new ByValue<PluginSettings>(setting) });
                    new AsyncCallHelper<object>().Call(serviceMethodCall);

                    // DeleteConfig reads _currConfig, so it must run before the field is cleared.
                    DeleteConfig();
                    _currConfig = null;

                    MessageBox.Show(Properties.Resources.ConfigDeleted ?? "");
                }
                else
                {
                    MessageBox.Show(Properties.Resources.ErrorDeletingSettings ?? "");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.ErrorDeletingSettings + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the main id list from configs, stamps the current config's revision, then writes
        /// every config through SaveConfig and clears HasChanges.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                // The id list is taken before the current config is merged; since _currConfig
                // comes from configs, its id is normally already here.
                var configString = JsonConvert.SerializeObject(configs.Select(c => c.Id).ToList());

                var allSettings = EntityManager.INSTANCE.GetAllNotDeleted<PluginSettings>();
                var setting = allSettings.FirstOrDefault(c => c.PluginKey == ConfigurationPlugin.AssemblyId);

                if (setting == null)
                {
                    // Creates the plugin's main record when none exists yet, e.g. on the first
                    // save.
                    setting = CreateSettingsRecord(ConfigurationPlugin.AssemblyId);
                }

                var settings = PluginSettingsService.Deserialize(setting.RawValue);
                settings.RemoveAll(s => s.Key.Contains("SSTConfig"));

                var textBox = new Resto.Common.Plugins.TextBox();
                textBox.LabelText = "SSTConfigs";
                textBox.Key = "SSTConfigs";
                textBox.IsReadonly = false;
                textBox.Value = configString;

                settings.Add(textBox);

                var rawValue = PluginSettingsService.Serialize(settings);

                setting.RawValue = rawValue;

                var serviceMethodCall = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>> { new ByValue<PluginSettings>(setting) });
                new AsyncCallHelper<object>().Call(serviceMethodCall);
                

                // The edited config replaces its entry in place, so configs keeps the order the
                // terminal list shows.
                if (_currConfig != null)
                {
                    // Stamps the edit time that SaveConfig compares against the stored copy.
                    _currConfig.LastRevision = DateTime.Now;
                    var index = configs.ToList().FindIndex(c => c.Id == _currConfig.Id);
                    if (index >= 0)
                    {
                        configs[index] = _currConfig;
                    }
                    else
                    {
                        configs.Add(_currConfig);
                    }
                }

                // Every config is passed to SaveConfig, but each one is sent to the server only
                // when its stored copy is not newer.
                foreach (var c in configs)
                {
                    SaveConfig(c);
                }

                MessageBox.Show(Properties.Resources.SettingsSaved ?? "");

                // Cleared only after a save without exceptions; a failure leaves HasChanges set so
                // the prompt appears again.
                terminalModel.HasChanges = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.ErrorSavingSettings + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Stores one config as JSON under the key "SSTConfig " plus its MAC, in the record keyed
        /// by the config id, creating that record if needed.
        /// </summary>
        private void SaveConfig(SSTConfig config)
        {
            try
            {
                var configString = JsonConvert.SerializeObject(config);

                var allSettings = EntityManager.INSTANCE.GetAllNotDeleted<PluginSettings>();
                var setting = allSettings.FirstOrDefault(c => c.PluginKey == config.Id);

                if (setting == null)
                {
                    setting = CreateSettingsRecord(config.Id);
                }
                
                var settings = PluginSettingsService.Deserialize(setting.RawValue);

                // CheckRevisionDate returns true only when the stored copy is newer. Example:
                // stored 10:05 and local 10:00 gives true, so nothing is sent; stored 10:00 and
                // local 10:05, equal times, or no stored copy give false, so the update is sent.
                var revisionDatesDontMatch = !CheckRevisionDate(config.LastRevision, settings, config.Id);

                // Removes every prior "SSTConfig" entry so the record holds only this single
                // config.
                settings.RemoveAll(s => s.Key.Contains("SSTConfig"));
                
                var textBox = new Resto.Common.Plugins.TextBox();
                textBox.LabelText = "SSTConfig " + config.MAC;
                textBox.Key = "SSTConfig " + config.MAC;
                textBox.IsReadonly = false;
                textBox.Value = configString;

                settings.Add(textBox);

                var rawValue = PluginSettingsService.Serialize(settings);

                setting.RawValue = rawValue;

                if (revisionDatesDontMatch)
                {
                    var serviceMethodCall = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>> { new ByValue<PluginSettings>(setting) });
                    new AsyncCallHelper<object>().Call(serviceMethodCall);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.ErrorSavingSettings + " SST " + config.MAC + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the current config's entries from its record, marks the record deleted with a
        /// timestamp, sends it, and removes the config from configs; _currConfig must not be null.
        /// </summary>
        private void DeleteConfig()
        {
            try
            {
                var settings = EntityManager.INSTANCE.GetAllNotDeleted<PluginSettings>();
                // A missing record makes setting null; the resulting exception is shown with the
                // config's MAC.
                var setting = settings.FirstOrDefault(c => c.PluginKey == _currConfig.Id);

                var settingsList = PluginSettingsService.Deserialize(setting.RawValue);
                settingsList.RemoveAll(s => s.Key.Contains("SSTConfig"));

                var rawValue = PluginSettingsService.Serialize(settingsList);
                setting.RawValue = rawValue;

                setting.Deleted = true;
                setting.DeletedDate = DateTime.Now;

                var serviceMethodCall = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>> { new ByValue<PluginSettings>(setting) });
                new AsyncCallHelper<object>().Call(serviceMethodCall);

                // Removes every entry with this id, so duplicates would also disappear from the
                // list.
                configs.RemoveAll(c => c.Id == _currConfig.Id);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.ErrorDeletingSettings + " SST " + _currConfig.MAC + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when a stored entry for configId parses and its LastRevision is later
        /// than lastRevision; a null lastRevision compares as false.
        /// </summary>
        private bool CheckRevisionDate(DateTime? lastRevision, List<Resto.Common.Plugins.Setting> settings, Guid configId)
        {
            try
            {
                foreach (var s in settings)
                {
                    try
                    {
                        // Entries that are not TextBoxes or not valid config JSON throw and are
                        // skipped by the inner catch.
                        var config = JsonConvert.DeserializeObject<SSTConfig>(((Resto.Common.Plugins.TextBox)s).Value);

                        if (config.Id == configId)
                        {
                            // A stored config with no LastRevision makes Value throw; the inner
                            // catch then moves on to the next entry.
                            return config.LastRevision.Value > lastRevision;
                        }
                    }
                    catch (Exception)
                    {
                        
                    }
                }
            }
            catch (Exception)
            {

            }

            // Reached when no entry matches, so the caller treats it as "not newer" and writes.
            return false;
        }

        private void FormClosing(object s, EventArgs a)
        {
            if (!terminalModel.HasChanges)
            {
                return;
            }

            if (MessageBox.Show(Properties.Resources.ExternalHierarchySaveDataBeforeClose, "",
                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                SaveSettings();
            }
        }

        /// <summary>
        /// Does nothing without unsaved changes; after saving, the refresh deselects the terminal
        /// and disables editing until one is chosen again.
        /// </summary>
        private void SaveButton_Click(object s, EventArgs a)
        {
            if (!terminalModel.HasChanges)
            {
                return;
            }

            SaveSettings();
            RefreshTerminalList();
        }

        /// <summary>
        /// Deletes only after a Yes answer, then rebuilds the list; if the last config was removed,
        /// the box keeps its old items.
        /// </summary>
        private void DeleteButton_Click(object s, EventArgs a)
        {
            if (MessageBox.Show(Properties.Resources.MessageOnDeleteConfig,
                    Properties.Resources.CaptionOnDeleteConfig,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                DeleteSettings();

                RefreshTerminalList();
            }
        }

        private void setDarkPalette_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            terminalModel.SetDarkPalette();
        }

        private void setLightPalette_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            terminalModel.SetLightPalette();
        }

        /// <summary>
        /// Copies four currency strings from parallel model lists at the same index, so those lists
        /// must line up with the combo's items, and a config must be selected.
        /// </summary>
        private void currencySelectionBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = currencySelectionBox.SelectedIndex;
            _currConfig.VisualConfig.CurrencyLabel = terminalModel.CurrencyLabels[index];
            _currConfig.VisualConfig.CurrencyFullLabel = terminalModel.CurrencyFullLabels[index];
            _currConfig.VisualConfig.CurrencySymbol = terminalModel.CurrencySymbols[index];
            _currConfig.VisualConfig.KopeckLabel = terminalModel.KopeckLabels[index];
        }
    }
}
