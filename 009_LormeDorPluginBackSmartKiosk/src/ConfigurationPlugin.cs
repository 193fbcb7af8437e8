using System;
using System.Collections.Generic;
using System.Reflection;
using Resto.BackApi.Core.Plugin;
using LormeDor.Plugin.Back.SmartKiosk.AssemblySettings;
using LormeDor.Plugin.Back.SmartKiosk.GeneralSettings;
using LormeDor.Plugin.Back.SmartKiosk.Registration;

namespace LormeDor.Plugin.Back.SmartKiosk
{
    /// <summary>
    /// Navigation bar plugin that adds the SmartKiosk general settings and registration tabs to the back office.
    /// </summary>
    public class ConfigurationPlugin : INavBarPlugin
    {
        public MenuGroup MenuGroup
        {
            get
            {
                var assembly = Assembly.GetExecutingAssembly();
                // AssemblyId is filled on every read of MenuGroup; settings lookups elsewhere
                // match records by it, so it must be set before any tab loads.
                if (!Guid.TryParse(assembly.GetCustomAttribute<System.Runtime.InteropServices.GuidAttribute>().Value, out AssemblyId))
                {
                    System.Windows.Forms.MessageBox.Show("Failed getting AssemblyId");
                }

                // When the config fails to load, the getter returns null and no tabs are shown.
                if (SettingsLoader.LoadConfig())
                {
                    var menuItems = new List<BaseMenuItem>
                    {
                        new MenuItem(new SSTGeneralSettingsTab(Properties.Resources.GeneralSettings), Properties.Resources.GeneralSettings),
                        new MenuItem(new SSTRegistrationTab(Properties.Resources.Registration), Properties.Resources.Registration)
                    };
                    return new MenuGroup("LormeDor SmartKiosk", menuItems.ToArray(), "LormeDor_SmartKiosk_PluginGroup");
                }
                return null;
            }
        }

        /// <summary>
        /// Shared key that ties the stored PluginSettings records to this plugin (and to the front half, 008).
        /// </summary>
        public static Guid AssemblyId;

        public void SetAdapter(IPluginAdapter adapter)
        {
        }
    }
}
