/*
 * Lets the user enter a company name and GUID, stores them as JSON under the "SKRegistration" key
 * in this plugin's settings record, and then shows the new values in the control that opened the
 * form. Saving reads the plugin's non-deleted settings record, creating one first if none exists.
 * It then replaces the registration entry, serializes the setting list again and sends the record
 * through the front update service.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LormeDor.Plugin.Back.SmartKiosk.Properties;
using Newtonsoft.Json;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Attributes.JetBrains;
using Resto.Framework.Data;
using Resto.UI.Common;
using SST.Data.Menu;

namespace LormeDor.Plugin.Back.SmartKiosk.Registration
{
    public partial class RegistrationForm : Form
    {
        /// <summary>
        /// Owner control whose name and GUID labels are refreshed after a save.
        /// </summary>
        private SKRegistrationControl _registrationControl;

        public RegistrationForm(SKRegistrationControl SKRegistrationControl)
        {
            InitializeComponent();
            _registrationControl = SKRegistrationControl;
        }

        /// <summary>
        /// Each time the form opens, the GUID box is filled with a new random GUID, so keeping an
        /// existing company id means typing it in again.
        /// </summary>
        private void RegistrationForm_Load(object sender, EventArgs e)
        {
            GuidTextBox.Text = Guid.NewGuid().ToString();
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            // A value in GuidTextBox that is not a well-formed GUID is reported and nothing is saved.
            Guid companyId;
            if (!Guid.TryParse(GuidTextBox.Text, out companyId))
            {
                MessageBox.Show(Resources.ErrorSavingSettings);
                return;
            }

            SKRegistration registration = new SKRegistration
            {
                CompanyId = companyId,
                CompanyName = NameTextBox.Text
            };

            // SaveSettings reports its own errors and does not rethrow, so the labels below are
            // updated whether or not the save succeeded.
            SaveSettings(registration);
            _registrationControl.CompanyNameLabel.Content = NameTextBox.Text;
            _registrationControl.CompanyGuidLabel.Text = GuidTextBox.Text;
        }

        public void SaveSettings(SKRegistration registration)
        {
            try
            {
                var serializedSettings = JsonConvert.SerializeObject(registration);

                var rmsSettings = EntityManager.INSTANCE.GetAllNotDeleted<PluginSettings>().FirstOrDefault(c => c.PluginKey == ConfigurationPlugin.AssemblyId);

                if (rmsSettings == null)
                {
                    rmsSettings = CreateSettingsRecord(ConfigurationPlugin.AssemblyId);
                }

                var pluginSetting = PluginSettingsService.Deserialize(rmsSettings.RawValue);

                // Every entry whose key contains "SKRegistration" is dropped, so after the add
                // below the list holds exactly one registration entry, even if earlier saves left
                // several.
                pluginSetting.RemoveAll(s => s.Key.Contains("SKRegistration"));

                var recordExport = new Resto.Common.Plugins.TextBox
                {
                    LabelText = "SKRegistration",
                    Key = "SKRegistration",
                    IsReadonly = false,
                    Value = serializedSettings
                };

                pluginSetting.Add(recordExport);

                var serializeRmsSettings = PluginSettingsService.Serialize(pluginSetting);

                rmsSettings.RawValue = serializeRmsSettings;

                // The record is sent wrapped in a one-item list; any exception here or in the call
                // below goes to the catch, which shows the error with the exception message.
                var res = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>> { new ByValue<PluginSettings>(rmsSettings) });

                new AsyncCallHelper<object>().Call(res);

                // The form closes before the confirmation message is shown.
                Close();

                MessageBox.Show(Resources.SettingsSaved ?? "");
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resources.ErrorSavingSettings + ": " + ex.Message);
            }
        }

        /// <summary> Для добавления новой записи в rms_settings </summary>
        private PluginSettings CreateSettingsRecord(Guid settingId)
        {
            var rmsSettings = new List<Setting>();

            var textSetting = new Resto.Common.Plugins.TextBox();

            var serializeRmsTerminalSettings = PluginSettingsService.Serialize(rmsSettings);

            // Builds a record keyed by the given plugin id with a new record id and an empty
            // serialized setting list, and sends it before the caller fills it in.
            var rmsSettingNew = new PluginSettings(Guid.NewGuid(), settingId, "SKRegistration", serializeRmsTerminalSettings);

            var res = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>> { new ByValue<PluginSettings>(rmsSettingNew) });

            new AsyncCallHelper<object>().Call(res);

            // The record is read back by plugin key so the caller updates the stored record rather
            // than the local instance; the new record is kept if it is not yet present.
            rmsSettingNew = EntityManager.INSTANCE.GetAllNotDeleted<PluginSettings>().FirstOrDefault(s => s.PluginKey == settingId) ?? rmsSettingNew;

            return rmsSettingNew;
        }
    }
}
