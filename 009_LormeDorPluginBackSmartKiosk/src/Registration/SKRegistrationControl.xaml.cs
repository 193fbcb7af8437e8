/*
 * Shows the stored company name and GUID in a WPF control, reading them once at construction from
 * this plugin's settings record, and opens RegistrationForm to change them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LormeDor.Plugin.Back.SmartKiosk.Properties;
using Newtonsoft.Json;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Data;
using SST.Data.Menu;

namespace LormeDor.Plugin.Back.SmartKiosk.Registration
{
    public partial class SKRegistrationControl: UserControl
    {
        public SKRegistrationControl()
        {
            InitializeComponent();
            var registration = LoadSettings();
            CompanyNameLabel.Content = registration.CompanyName ?? "";
            // A missing CompanyId is shown as Guid.Empty.
            CompanyGuidLabel.Text = registration.CompanyId?.ToString() ?? Guid.Empty.ToString();
        }

        private void RegistrationButton_Click(object sender, RoutedEventArgs e)
        {
            RegistrationForm form = new RegistrationForm(this);
            form.ShowDialog();
        }

        private SKRegistration LoadSettings()
        {
            try
            {
                var seting = new SKRegistration();

                var allSettings = EntityManager.INSTANCE.GetAll<PluginSettings>();

                var pluginSetting = allSettings
                    .Where(s => s.PluginKey == ConfigurationPlugin.AssemblyId)
                    .ToList();

                // Only the first non-deleted record for the plugin is parsed; if there is none,
                // reading RawValue throws and the catch returns an empty registration.
                var settings = PluginSettingsService.Deserialize(allSettings
                    .FirstOrDefault(s => s.PluginKey == ConfigurationPlugin.AssemblyId && !s.Deleted).RawValue);

                var registrationSettings = settings.Where(c => c.Key.Contains("SKRegistration"));

                var registrationSetting = registrationSettings.FirstOrDefault();

                // The first entry whose key contains "SKRegistration" must be a TextBox setting
                // holding JSON; if there is no such entry or it is another setting type, the
                // exception also goes to the catch.
                var registrationTextBox = (Resto.Common.Plugins.TextBox)registrationSetting;
                var registrationJson = registrationTextBox.Value;
                var registration = JsonConvert.DeserializeObject<SKRegistration>(registrationJson);

                // A stored JSON null deserializes to null and is replaced here by an empty
                // registration.
                return registration ?? new SKRegistration();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.ErrorLoadingSettings + " " + ex.Message);
                return new SKRegistration();
            }
        }

        /// <summary>
        /// Clears only the displayed values; nothing is written to the stored settings.
        /// </summary>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            CompanyNameLabel.Content = "";
            CompanyGuidLabel.Text = Guid.Empty.ToString();
        }
    }
    }
