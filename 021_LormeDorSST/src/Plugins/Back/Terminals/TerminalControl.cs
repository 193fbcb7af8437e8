/*
 * A settings editor for terminal configurations (SSTConfig), stored as plugin settings records
 * through EntityManager and FrontUpdateService. A root record, found by settingsId, holds a JSON
 * list of config Guids under the "SSTConfigs" item. Each config lives in its own record, whose
 * PluginKey is the config Id and whose single item is keyed "SSTConfig " plus the MAC. Loading
 * follows the root list to each per-config record and fills _configs, which feeds terminalsList.
 * Clicking a terminal copies it into _model, which the editors are bound to. Saving writes the
 * root id list first and then every config.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using NomenclatureManagement;
using Resto.Common;
using Resto.Data;
using Resto.UI.Common;
using Resto.Framework.Common;
using Resto.Framework.Data;
using LormeDor.SST.Data.DTO;
using Setting = Resto.Common.Plugins.Setting;
using TextBox = Resto.Common.Plugins.TextBox;
using PluginSettingsService = Resto.Common.Plugins.PluginSettingsService;

namespace LormeDor.SST.Plugins.Back.Terminals
{
    public class TerminalControl : UserControl
    {
        /// <summary>
        /// PluginKey of the root record; LoadSettings, DeleteSettings and SaveSettings all look it
        /// up by comparing PluginKey with this value.
        /// </summary>
        private static Guid settingsId = new Guid("50691b54-08fc-47e3-a490-55490599234c");
        /// <summary>
        /// Holds an editable copy of the selected config; the editors are bound to its properties
        /// in InitializeComponent, and its HasChanges decides whether a save is offered or
        /// performed.
        /// </summary>
        private readonly TerminalModel _model = new TerminalModel();
        private readonly FlowLayoutPanel panelTop = new FlowLayoutPanel();
        /// <summary>
        /// Shared by every method here, both for Guid lists in the root record and for whole
        /// SSTConfig objects in per-config records.
        /// </summary>
        private static JavaScriptSerializer serializer = new JavaScriptSerializer();
        private Dictionary<string, string> workingStateConverter = new Dictionary<string, string>();
        
        /// <summary>
        /// DataSource of terminalsList, so adding, removing or clearing entries changes the list
        /// box directly.
        /// </summary>
        private BindingList<SSTConfig> _configs = new BindingList<SSTConfig>();
        /// <summary>
        /// The list entry last clicked; SaveSettings replaces it with the config built from _model.
        /// </summary>
        private SSTConfig _currConfig = null;

        private System.Resources.ResourceManager manager = new System.Resources.ResourceManager($"LormeDor.SST.Plugins.Back.Properties.Resources",
            typeof(Properties.Resources).Assembly);

        private Button _refreshButton;
        private Button _saveSettings;
        private Button _deleteSettings;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label macAddressLabel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox printReportsBox;
        private System.Windows.Forms.ComboBox salePointIdDropList;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label secondaryTextLabel;
        private System.Windows.Forms.Label textLabel;
        private System.Windows.Forms.Label accentLabel;
        private System.Windows.Forms.Label acceptButtonLabel;
        private System.Windows.Forms.Label cancelButtonLabel;
        private System.Windows.Forms.Label backgroundElementLabel;
        private System.Windows.Forms.Label backgroundLabel;
        private System.Windows.Forms.Label disabledButtonLabel;
        private DevExpress.XtraEditors.ColorEdit backgroundColor;
        private DevExpress.XtraEditors.ColorEdit backgroundElementColor;
        private DevExpress.XtraEditors.ColorEdit secondaryTextColor;
        private DevExpress.XtraEditors.ColorEdit cancelButtonColor;
        private DevExpress.XtraEditors.ColorEdit acceptButtonColor;
        private DevExpress.XtraEditors.ColorEdit accentColor;
        private DevExpress.XtraEditors.ColorEdit textColor;
        private DevExpress.XtraEditors.ColorEdit disabledButtonColor;
        private System.Windows.Forms.ComboBox workModeDropList;
        private System.Windows.Forms.ListBox terminalsList;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label rotationLabel;
        private System.Windows.Forms.Label currencyLabel;
        private System.Windows.Forms.ComboBox currencyComboBox;
        private System.Windows.Forms.ComboBox rotationComboBox;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox codeBox;
        private System.Windows.Forms.ComboBox tablesComboBox;
        private System.Windows.Forms.Label label8;

        /// <summary>
        /// InitializeComponent runs first because it creates the controls and the bindings to
        /// _model and _configs that the later steps fill.
        /// </summary>
        public TerminalControl()
        {
            InitializeComponent();

            var groups = EntityManager.INSTANCE.GetAll<Group>().ToList();
            if (groups.Any())
            {
                // Only groups not marked deleted become choices in salePointIdDropList, whose
                // DataSource is _model.Groups.
                var salePointGroups = groups.Where(g => !g.Deleted);
                _model.Groups.AddRange(salePointGroups);
            }
            
            // A load failure shows a message and yields an empty list, so the control still opens
            // with no terminals.
            _configs.AddRange(LoadSettings());

            _refreshButton = new Button {Text = Properties.Resources.TerminalsRefresh};
            _saveSettings = new Button {Text = Properties.Resources.TerminalsSave};
            _deleteSettings = new Button {Text = Properties.Resources.TerminalsClear};
            panelTop.Width *= 2;

            _saveSettings.Click += SaveButton_Click;
            _refreshButton.Click += OnRefreshButton_Click;
            _deleteSettings.Click += OnDeleteButton_Click;
            panelTop.Controls.Add(_refreshButton);
            panelTop.Controls.Add(_saveSettings);
            panelTop.Controls.Add(_deleteSettings);
            Controls.Add(panelTop);

            // The color editors are created in InitializeComponent but only added to Controls
            // here.
            Controls.Add(backgroundColor);
            Controls.Add(backgroundElementColor);
            Controls.Add(secondaryTextColor);
            Controls.Add(cancelButtonColor);
            Controls.Add(acceptButtonColor);
            Controls.Add(accentColor);
            Controls.Add(textColor);
            Controls.Add(disabledButtonColor);

            //если пользоватьель забыл сохранить изменения программно заносим из в бд при закрытии окна терминалов в бэке
            HandleDestroyed += FormClosing;

            // Runs after every Controls.Add, so the button panel and color editors are disabled
            // too; only terminalsList stays usable until a terminal is picked.
            LockControl();
        }

        /// <summary>
        /// Finds the root record, keeps its items whose key contains "SSTConfig" and parses each
        /// value as a Guid list, resolving every Guid through LoadConfigs. For example, a root
        /// value of two Guids gives two LoadConfigs calls, whose results are concatenated in that
        /// order. With no root record, FirstOrDefault yields null, reading RawValue throws, and the
        /// catch returns an empty list.
        /// </summary>
        public List<SSTConfig> LoadSettings()
        {
            try
            {
                var allData = EntityManager.INSTANCE.GetAll<PluginSettings>();
                EntityManager.INSTANCE.SaveEntities();
                var setting = PluginSettingsService.Deserialize(allData.FirstOrDefault(s => s.PluginKey == settingsId).RawValue).Where(c => c.Key.Contains("SSTConfig")).ToList();
                var result = new List<SSTConfig>();
                foreach(TextBox s in setting)
                {
                    foreach(Guid id in serializer.Deserialize<List<Guid>>(s.Value))
                    {
                        var configs = LoadConfigs(allData, id);
                        result.AddRange(configs);
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                MessageBox.Show("An error has occured while loading settings: " + e.Message);
                return new List<SSTConfig>();
            }
        }

        /// <summary>
        /// Uses First, so a Guid with no matching record throws InvalidOperationException; the
        /// outer catch shows a message and returns what was gathered. A single entry that fails to
        /// deserialize is reported and skipped, while the other entries are still added.
        /// </summary>
        private List<SSTConfig> LoadConfigs(ReadOnlyCollection<PluginSettings> settings, Guid configId)
        {
            var result = new List<SSTConfig>();
            SSTConfig config = null;
            try
            {
                var setting = PluginSettingsService.Deserialize(settings.First(s => s.PluginKey == configId).RawValue).Where(c => c.Key.Contains("SSTConfig")).ToList(); 
                
                foreach (TextBox s in setting)
                {
                    try
                    {
                        config = serializer.Deserialize<SSTConfig>(s.Value);
                        result.Add(config);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("An error has occurred while loading settings: " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("An error has occured while loading settings: " + e.Message);
            }
            return result;
        }

        /// <summary>
        /// Saving is skipped entirely when the model reports no changes.
        /// </summary>
        private void SaveButton_Click(Object s, EventArgs a)
        {
            if (!_model.HasChanges)
            {
                return;
            }
            SaveSettings();
        }

        /// <summary>
        /// With nothing selected the controls stay locked. Otherwise it unlocks them and copies
        /// PrintReports into the checkbox by hand, because that checkbox has no binding.
        /// </summary>
        private void FillSettingsData()
        {
            if (_currConfig != null)
            {
                UnlockControl();
            }
            else
            {
                return;
            }

            printReportsBox.Checked = _currConfig.PrintReports;
        }



        /// <summary>
        /// Deletes settings and clears fields.
        /// </summary>
        private void DeleteSettings()
        {
            try
            {
                var pluginSettings =
                    EntityManager.INSTANCE.GetAll<PluginSettings>().FirstOrDefault(c => c.PluginKey == settingsId);
                // Strips every item whose key contains "SSTConfig" from the root record and writes
                // it back with the same Id and PluginKey. LoadSettings then finds no id list and
                // returns nothing.
                var setting = PluginSettingsService.Deserialize(pluginSettings.RawValue);
                setting.RemoveAll(s => s.Key.Contains("SSTConfig"));
                var rawSetting = PluginSettingsService.Serialize(setting);
                var deleteSettings = new PluginSettings(pluginSettings.Id, pluginSettings.PluginKey, "SSTConfigs", rawSetting);
                var settingsToSave = new List<ByValue<PluginSettings>>
                {
                    new ByValue<PluginSettings>(deleteSettings)
                };
                // Every write in this control goes this way: the record is wrapped in ByValue, put
                // in a list and passed to UpdatePluginSettings through AsyncCallHelper.
                var pluginSettingsCall = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(settingsToSave);
                new AsyncCallHelper<object>().Call(pluginSettingsCall);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error has occured during deleting settings: " + e.Message);
            }
        }

        /// <summary>
        /// Saves current settings.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                // Builds the config to store from the bound model values.
                _currConfig = _model.GetCurrentConfig();
                // The stored id list comes from _configs as it stands at this point.
                var ids = _configs.Select(c => c.Id).ToList();
                var rawIds = serializer.Serialize(ids);
                var pluginSettings =
                    EntityManager.INSTANCE.GetAll<PluginSettings>().FirstOrDefault(c => c.PluginKey == settingsId);
                if (pluginSettings == null)
                {
                    // With no root record yet, one is created and read back before its RawValue is
                    // parsed.
                    pluginSettings = CreateSettingsRecord(settingsId);
                }
                var setting = PluginSettingsService.Deserialize(pluginSettings.RawValue);
                // Removing the earlier "SSTConfigs" item first keeps exactly one such item in the
                // root record instead of adding another on each save.
                setting.RemoveAll(s => s.Key.Contains("SSTConfig"));
                var newSettingsItem = new TextBox
                {
                    LabelText = "SSTConfigs",
                    Key = "SSTConfigs",
                    IsReadonly = false,
                    Value = rawIds
                };
                

                setting.Add(newSettingsItem); 
                var rawSetting = PluginSettingsService.Serialize(setting);
                pluginSettings.RawValue = rawSetting;

                var settingsToSave = new List<ByValue<PluginSettings>>
                {
                    new ByValue<PluginSettings>(pluginSettings)
                };
                var pluginSettingsCall = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(settingsToSave);
                new AsyncCallHelper<object>().Call(pluginSettingsCall);
                
                // Replaces the entry with the same Id by the freshly built config, which moves it
                // to the end of the list box.
                _configs.RemoveAll(c => c.Id == _currConfig.Id);
                _configs.Add(_currConfig);
                // Every config in the list is written again, not only the edited one.
                foreach (var конфиг in _configs)
                {
                    SaveConfig(конфиг);
                }
                MessageBox.Show("Settings are saved!");
            }
            catch (Exception e)
            {
                MessageBox.Show("Error has occured during saving settings: " + e.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as SaveSettings, but the record is keyed by config.Id and holds
        /// the JSON of the whole config. For MAC "AA" the item key is "SSTConfig AA". Errors are
        /// caught here, so one failing config does not stop the loop in SaveSettings.
        /// </summary>
        private void SaveConfig(SSTConfig config)
        {
            try
            {
                var rawIds = serializer.Serialize(config);
                var pluginSettings =
                    EntityManager.INSTANCE.GetAll<PluginSettings>().FirstOrDefault(c => c.PluginKey == config.Id);
                if (pluginSettings == null)
                {
                    pluginSettings = CreateSettingsRecord(config.Id);
                }
                var setting = PluginSettingsService.Deserialize(pluginSettings.RawValue);
                // "SSTConfig" also matches an older item with a different MAC in its key, so the
                // record always ends up with a single entry.
                setting.RemoveAll(s => s.Key.Contains("SSTConfig"));
                var newSettingsItem = new TextBox
                {
                    LabelText = "SSTConfig " + config.MAC,
                    Key = "SSTConfig " + config.MAC,
                    IsReadonly = false,
                    Value = rawIds
                };

                setting.Add(newSettingsItem);
                var rawSetting = PluginSettingsService.Serialize(setting);
                pluginSettings.RawValue = rawSetting;

                var settingsToSave = new List<ByValue<PluginSettings>>
                {
                    new ByValue<PluginSettings>(pluginSettings)
                };
                var pluginSettingsCall = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(settingsToSave);
                new AsyncCallHelper<object>().Call(pluginSettingsCall);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error has occured during saving settings of SST " + config.MAC + ": " + e.Message);
            }
        }

        public void LoadData()
        {
        }

        /// <summary>
        /// Builds a record with a fresh random Id, the given PluginKey, the name "SSTConfigs" and
        /// an empty serialized settings list. It sends the record, then returns the record found
        /// again in EntityManager by PluginKey; callers parse that record's RawValue next.
        /// </summary>
        public PluginSettings CreateSettingsRecord(Guid settingId)
        {
            var setting = new List<Setting>();
            var systemName = new TextBox();
            var rawSetting = PluginSettingsService.Serialize(setting);
            var pluginSettings = new PluginSettings(Guid.NewGuid(), settingId, "SSTConfigs", rawSetting);

            
            var settingsToSave = new List<ByValue<PluginSettings>>
            {
                new ByValue<PluginSettings>(pluginSettings)
            };
            var pluginSettingsCall = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(settingsToSave);
            new AsyncCallHelper<object>().Call(pluginSettingsCall);


            pluginSettings = EntityManager.INSTANCE.GetAll<PluginSettings>().FirstOrDefault(s => s.PluginKey == settingId);
            return pluginSettings;
        }

        /// <summary>
        /// Pending edits are offered for saving before the selection changes, because
        /// SetCurrentConfig below overwrites the model.
        /// </summary>
        private void OnTerminals_Click(object s, EventArgs a)
        {
            //предлагаем сохранить изменения
            if (_model.HasChanges && MessageBox.Show(Properties.Resources.ExternalHierarchySaveDataBeforeClose, "",
                    MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                SaveSettings();
            }

            if (terminalsList.SelectedItem != null)
            {
                _currConfig = (SSTConfig)terminalsList.SelectedItem;
                // The fields and a new SSTTheme are copied so that edits in the model do not touch
                // the list entry until SaveSettings replaces it. The selected entry must have a
                // non-null Theme, or this throws.
                var config = new SSTConfig
                {
                    Id = _currConfig.Id,
                    MAC = _currConfig.MAC,
                    Code = _currConfig.Code,
                    Mode = _currConfig.Mode,
                    SalePointId = _currConfig.SalePointId,
                    Name = _currConfig.Name,
                    PrintReports = _currConfig.PrintReports,
                    WorkingModes = _currConfig.WorkingModes,
                    Theme = new SSTTheme
                    {
                        background = _currConfig.Theme.background,
                        elementBackground = _currConfig.Theme.elementBackground,
                        secondaryTextColor = _currConfig.Theme.secondaryTextColor,
                        cancelButton = _currConfig.Theme.cancelButton,
                        acceptButton = _currConfig.Theme.acceptButton,
                        accent = _currConfig.Theme.accent,
                        text = _currConfig.Theme.text,
                        disabledButton = _currConfig.Theme.disabledButton,
                        rotation = _currConfig.Theme.rotation,
                        currencySymbol = _currConfig.Theme.currencySymbol
                    },
                    DefaultTableId = _currConfig.DefaultTableId
                };
                _model.SetCurrentConfig(config);
                UnlockControl();
            }
        }

        private void OnRefreshButton_Click(Object s, EventArgs a)
        {
            // Does not reload anything from storage; it only reapplies the current selection to
            // the form.
            FillSettingsData();
        }

        private void OnDeleteButton_Click(Object s, EventArgs a)
        {
            DeleteSettings();
            // The list is cleared before reloading so the list box shows only what LoadSettings
            // returns.
            _configs.Clear();
            _configs.AddRange(LoadSettings());
        }

        /// <summary>
        /// Bound to HandleDestroyed, so the save prompt appears when the control's window goes
        /// away, and only if the model has changes.
        /// </summary>
        private void FormClosing(object s, EventArgs a)
        {
            if (!_model.HasChanges)
            {
                workingStateConverter.Clear();
                return;
            }
            //предлагаем сохранить изменения
            if (_model.HasChanges && MessageBox.Show(Properties.Resources.ExternalHierarchySaveDataBeforeClose, "",
                    MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                SaveSettings();
            }
            workingStateConverter.Clear();
        }

        /// <summary>
        /// Locks the control.
        /// </summary>
        private void LockControl()
        {
            // Matches by Name and covers only direct children; the buttons are disabled through
            // their parent panel, leaving terminalsList as the only active control.
            foreach (Control ctrl in Controls)
            {
                if (ctrl.Name != terminalsList.Name)
                {
                    ctrl.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Unlocks the control.
        /// </summary>
        private void UnlockControl()
        {
            // Enables every direct child, including the button panel.
            foreach (Control ctrl in Controls)
            {
                ctrl.Enabled = true;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer container only on an explicit dispose, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and binds them to _model, so each SetCurrentConfig shows up in the
        /// editors. Rotation offers 0, 90, 180 and 270, and the currency offers '$' and '₽'.
        /// tablesComboBox is enabled through HasActiveTables. Each color editor is placed 15 pixels
        /// below its label and added to Controls only by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.macAddressLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.printReportsBox = new System.Windows.Forms.CheckBox();
            this.salePointIdDropList = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.secondaryTextLabel = new System.Windows.Forms.Label();
            this.textLabel = new System.Windows.Forms.Label();
            this.accentLabel = new System.Windows.Forms.Label();
            this.acceptButtonLabel = new System.Windows.Forms.Label();
            this.cancelButtonLabel = new System.Windows.Forms.Label();
            this.backgroundElementLabel = new System.Windows.Forms.Label();
            this.backgroundLabel = new System.Windows.Forms.Label();
            this.disabledButtonLabel = new System.Windows.Forms.Label();
            this.workModeDropList = new System.Windows.Forms.ComboBox();
            this.terminalsList = new System.Windows.Forms.ListBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.rotationLabel = new System.Windows.Forms.Label();
            this.currencyLabel = new System.Windows.Forms.Label();
            this.currencyComboBox = new System.Windows.Forms.ComboBox();
            this.rotationComboBox = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.codeBox = new System.Windows.Forms.TextBox();
            this.tablesComboBox = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // macAddressLabel
            // 
            this.macAddressLabel.AutoSize = true;
            this.macAddressLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.macAddressLabel.Location = new System.Drawing.Point(376, 482);
            this.macAddressLabel.Name = "macAddressLabel";
            this.macAddressLabel.DataBindings.Add(new System.Windows.Forms.Binding("Text", _model, "Mac"));
            this.macAddressLabel.Size = new System.Drawing.Size(13, 17);
            this.macAddressLabel.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(183, 109);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(67, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = Properties.Resources.TerminalsGroup;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(183, 153);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(68, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = Properties.Resources.TerminalsPrintReport;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(183, 66);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(63, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = Properties.Resources.TerminalsWorkMode;
            // 
            // printReportsBox
            // 
            this.printReportsBox.AutoSize = true;
            this.printReportsBox.Location = new System.Drawing.Point(186, 169);
            this.printReportsBox.Name = "printReportsBox";
            this.printReportsBox.Size = new System.Drawing.Size(15, 14);
            this.printReportsBox.TabIndex = 11;
            this.printReportsBox.UseVisualStyleBackColor = true;
            // 
            // salePointIdDropList
            // 
            this.salePointIdDropList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.salePointIdDropList.FormattingEnabled = true;
            this.salePointIdDropList.Location = new System.Drawing.Point(186, 125);
            this.salePointIdDropList.Name = "salePointIdDropList";
            this.salePointIdDropList.Size = new System.Drawing.Size(121, 21);
            this.salePointIdDropList.DataSource = _model.Groups;
            this.salePointIdDropList.DataBindings.Add(new System.Windows.Forms.Binding("SelectedValue", _model, "Group", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.salePointIdDropList.DataBindings.Add(new System.Windows.Forms.Binding("SelectedItem", _model, "Group", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.salePointIdDropList.DisplayMember = "NameLocal";
            this.salePointIdDropList.TabIndex = 12;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(183, 226);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(123, 18);
            this.label1.TabIndex = 13;
            this.label1.Text = Properties.Resources.TerminalsThemeSettings;
            // 
            // secondaryTextLabel
            // 
            this.secondaryTextLabel.AutoSize = true;
            this.secondaryTextLabel.Location = new System.Drawing.Point(183, 304);
            this.secondaryTextLabel.Name = "secondaryTextLabel";
            this.secondaryTextLabel.Size = new System.Drawing.Size(104, 13);
            this.secondaryTextLabel.TabIndex = 14;
            this.secondaryTextLabel.Text = "Secondary text color";
            // 
            // textLabel
            // 
            this.textLabel.AutoSize = true;
            this.textLabel.Location = new System.Drawing.Point(183, 418);
            this.textLabel.Name = "textLabel";
            this.textLabel.Size = new System.Drawing.Size(28, 13);
            this.textLabel.TabIndex = 15;
            this.textLabel.Text = "Text";
            // 
            // accentLabel
            // 
            this.accentLabel.AutoSize = true;
            this.accentLabel.Location = new System.Drawing.Point(376, 360);
            this.accentLabel.Name = "accentLabel";
            this.accentLabel.Size = new System.Drawing.Size(41, 13);
            this.accentLabel.TabIndex = 16;
            this.accentLabel.Text = "Accent";
            // 
            // acceptButtonLabel
            // 
            this.acceptButtonLabel.AutoSize = true;
            this.acceptButtonLabel.Location = new System.Drawing.Point(183, 360);
            this.acceptButtonLabel.Name = "acceptButtonLabel";
            this.acceptButtonLabel.Size = new System.Drawing.Size(74, 13);
            this.acceptButtonLabel.TabIndex = 17;
            this.acceptButtonLabel.Text = "Accept button";
            // 
            // cancelButtonLabel
            // 
            this.cancelButtonLabel.AutoSize = true;
            this.cancelButtonLabel.Location = new System.Drawing.Point(376, 304);
            this.cancelButtonLabel.Name = "cancelButtonLabel";
            this.cancelButtonLabel.Size = new System.Drawing.Size(73, 13);
            this.cancelButtonLabel.TabIndex = 18;
            this.cancelButtonLabel.Text = "Cancel button";
            // 
            // backgroundElementLabel
            // 
            this.backgroundElementLabel.AutoSize = true;
            this.backgroundElementLabel.Location = new System.Drawing.Point(376, 254);
            this.backgroundElementLabel.Name = "backgroundElementLabel";
            this.backgroundElementLabel.Size = new System.Drawing.Size(105, 13);
            this.backgroundElementLabel.TabIndex = 19;
            this.backgroundElementLabel.Text = "Background element";
            // 
            // backgroundLabel
            // 
            this.backgroundLabel.AutoSize = true;
            this.backgroundLabel.Location = new System.Drawing.Point(183, 254);
            this.backgroundLabel.Name = "backgroundLabel";
            this.backgroundLabel.Size = new System.Drawing.Size(65, 13);
            this.backgroundLabel.TabIndex = 20;
            this.backgroundLabel.Text = "Background";
            // 
            // disabledButtonLabel
            // 
            this.disabledButtonLabel.AutoSize = true;
            this.disabledButtonLabel.Location = new System.Drawing.Point(376, 418);
            this.disabledButtonLabel.Name = "disabledButtonLabel";
            this.disabledButtonLabel.Size = new System.Drawing.Size(81, 13);
            this.disabledButtonLabel.TabIndex = 21;
            this.disabledButtonLabel.Text = "Disabled button";
            // 
            // workModeDropList
            // 
            this.workModeDropList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.workModeDropList.FormattingEnabled = true;
            this.workModeDropList.Location = new System.Drawing.Point(186, 82);
            this.workModeDropList.Name = "workModeDropList";
            this.workModeDropList.Size = new System.Drawing.Size(121, 21);
            this.workModeDropList.TabIndex = 22;
            this.workModeDropList.DataBindings.Add(new System.Windows.Forms.Binding("DataSource", _model, "WorkingModes"));
            this.workModeDropList.DataBindings.Add(new System.Windows.Forms.Binding("SelectedItem", _model, "Mode"));
            // 
            // terminalsList
            // 
            this.terminalsList.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.terminalsList.FormattingEnabled = true;
            this.terminalsList.ItemHeight = 24;
            this.terminalsList.Location = new System.Drawing.Point(0, 39);
            this.terminalsList.Name = "terminalsList";
            this.terminalsList.Size = new System.Drawing.Size(120, 436);
            this.terminalsList.TabIndex = 23;
            this.terminalsList.DataSource = _configs;
            this.terminalsList.DisplayMember = "Name";
            this.terminalsList.SelectedIndex = -1;
            this.terminalsList.Click += new System.EventHandler(this.OnTerminals_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(183, 39);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(131, 18);
            this.label5.TabIndex = 24;
            this.label5.Text = Properties.Resources.TerminalsGeneralSettings;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.label6.Location = new System.Drawing.Point(183, 482);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(92, 17);
            this.label6.TabIndex = 25;
            this.label6.Text = Properties.Resources.TerminalsMacAddress;
            // 
            // rotationLabel
            // 
            this.rotationLabel.AutoSize = true;
            this.rotationLabel.Location = new System.Drawing.Point(584, 254);
            this.rotationLabel.Name = "rotationLabel";
            this.rotationLabel.Size = new System.Drawing.Size(47, 13);
            this.rotationLabel.TabIndex = 26;
            this.rotationLabel.Text = Properties.Resources.TerminalsRotation;
            // 
            // currencyLabel
            // 
            this.currencyLabel.AutoSize = true;
            this.currencyLabel.Location = new System.Drawing.Point(584, 304);
            this.currencyLabel.Name = "currencyLabel";
            this.currencyLabel.Size = new System.Drawing.Size(84, 13);
            this.currencyLabel.TabIndex = 27;
            this.currencyLabel.Text = Properties.Resources.TerminalsCurrencySymbol;
            // 
            // currencyComboBox
            // 
            this.currencyComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.currencyComboBox.FormattingEnabled = true;
            this.currencyComboBox.Location = new System.Drawing.Point(587, 320);
            this.currencyComboBox.Name = "currencyComboBox";
            this.currencyComboBox.Size = new System.Drawing.Size(121, 21);
            this.currencyComboBox.TabIndex = 28;
            this.currencyComboBox.DataSource = new char[] { '$', '₽' };
            this.currencyComboBox.DataBindings.Add(new System.Windows.Forms.Binding("SelectedItem", _model, "CurrencySymbol"));
            // 
            // rotationComboBox
            // 
            this.rotationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.rotationComboBox.FormattingEnabled = true;
            this.rotationComboBox.Location = new System.Drawing.Point(587, 270);
            this.rotationComboBox.Name = "rotationComboBox";
            this.rotationComboBox.Size = new System.Drawing.Size(121, 21);
            this.rotationComboBox.TabIndex = 29;
            this.rotationComboBox.DataSource = new int[] { 0, 90, 180, 270 };
            this.rotationComboBox.DataBindings.Add(new System.Windows.Forms.Binding("SelectedItem", _model, "Rotation"));
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(357, 66);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(32, 13);
            this.label7.TabIndex = 31;
            this.label7.Text = Properties.Resources.TerminalsCode;
            // 
            // codeBox
            // 
            this.codeBox.Location = new System.Drawing.Point(360, 83);
            this.codeBox.Name = "codeBox";
            this.codeBox.Size = new System.Drawing.Size(121, 20);
            this.codeBox.TabIndex = 32;
            this.codeBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", _model, "Code"));
            // 
            // tablesComboBox
            // 
            this.tablesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tablesComboBox.FormattingEnabled = true;
            this.tablesComboBox.Location = new System.Drawing.Point(360, 125);
            this.tablesComboBox.Name = "comboBox1";
            this.tablesComboBox.Size = new System.Drawing.Size(121, 21);
            this.tablesComboBox.TabIndex = 33;
            this.tablesComboBox.DataSource = _model.Tables;
            this.tablesComboBox.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", _model, "HasActiveTables"));
            this.tablesComboBox.DataBindings.Add(new System.Windows.Forms.Binding("SelectedItem", _model, "DefaultTable"));
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(357, 109);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(67, 13);
            this.label8.TabIndex = 34;
            this.label8.Text = Properties.Resources.TerminalsDefaultTable;
            // 
            // color editors
            // 
            this.backgroundColor = new DevExpress.XtraEditors.ColorEdit();
            this.backgroundColor.Location = new System.Drawing.Point(backgroundLabel.Location.X, backgroundLabel.Location.Y + 15);
            this.backgroundColor.DataBindings.Add(new System.Windows.Forms.Binding("Color", _model, "Background"));
            this.backgroundElementColor = new DevExpress.XtraEditors.ColorEdit();
            this.backgroundElementColor.Location = new System.Drawing.Point(backgroundElementLabel.Location.X, backgroundElementLabel.Location.Y + 15);
            this.backgroundElementColor.DataBindings.Add(new System.Windows.Forms.Binding("Color", _model, "ElementBackground"));
            this.secondaryTextColor = new DevExpress.XtraEditors.ColorEdit();
            this.secondaryTextColor.Location = new System.Drawing.Point(secondaryTextLabel.Location.X, secondaryTextLabel.Location.Y + 15);
            this.secondaryTextColor.DataBindings.Add(new System.Windows.Forms.Binding("Color", _model, "SecondaryTextColor"));
            this.cancelButtonColor = new DevExpress.XtraEditors.ColorEdit();
            this.cancelButtonColor.Location = new System.Drawing.Point(cancelButtonLabel.Location.X, cancelButtonLabel.Location.Y + 15);
            this.cancelButtonColor.DataBindings.Add(new System.Windows.Forms.Binding("Color", _model, "CancelButton"));
            this.acceptButtonColor = new DevExpress.XtraEditors.ColorEdit();
            this.acceptButtonColor.Location = new System.Drawing.Point(acceptButtonLabel.Location.X, acceptButtonLabel.Location.Y + 15);
            this.acceptButtonColor.DataBindings.Add(new System.Windows.Forms.Binding("Color", _model, "AcceptButton"));
            this.accentColor = new DevExpress.XtraEditors.ColorEdit();
            this.accentColor.Location = new System.Drawing.Point(accentLabel.Location.X, accentLabel.Location.Y + 15);
            this.accentColor.DataBindings.Add(new System.Windows.Forms.Binding("Color", _model, "Accent"));
            this.textColor = new DevExpress.XtraEditors.ColorEdit();
            this.textColor.Location = new System.Drawing.Point(textLabel.Location.X, textLabel.Location.Y + 15);
            this.textColor.DataBindings.Add(new System.Windows.Forms.Binding("Color", _model, "Text"));
            this.disabledButtonColor = new DevExpress.XtraEditors.ColorEdit();
            this.disabledButtonColor.Location = new System.Drawing.Point(disabledButtonLabel.Location.X, disabledButtonLabel.Location.Y + 15);
            this.disabledButtonColor.DataBindings.Add(new System.Windows.Forms.Binding("Color", _model, "DisabledButton"));
            // 
            // TerminalControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label8);
            this.Controls.Add(this.tablesComboBox);
            this.Controls.Add(this.codeBox);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.rotationComboBox);
            this.Controls.Add(this.currencyComboBox);
            this.Controls.Add(this.currencyLabel);
            this.Controls.Add(this.rotationLabel);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.terminalsList);
            this.Controls.Add(this.workModeDropList);
            this.Controls.Add(this.disabledButtonLabel);
            this.Controls.Add(this.backgroundLabel);
            this.Controls.Add(this.backgroundElementLabel);
            this.Controls.Add(this.cancelButtonLabel);
            this.Controls.Add(this.acceptButtonLabel);
            this.Controls.Add(this.accentLabel);
            this.Controls.Add(this.textLabel);
            this.Controls.Add(this.secondaryTextLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.salePointIdDropList);
            this.Controls.Add(this.printReportsBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.macAddressLabel);
            this.Name = "TerminalControl";
            this.Size = new System.Drawing.Size(1311, 665);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
