/*
 * Registers the back-office navigation group with two tabs: SST Menu and SST Terminals. On every
 * read of `MenuGroup`, it first parses the assembly's COM Guid attribute into the static
 * `AssemblyId`. It then builds the tabs only if `SettingsLoader.LoadConfig()` succeeds.
 * `AssemblyId` is the key the menu controller uses to find this plugin's `PluginSettings` record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Resto.BackApi.Core;
using Resto.BackApi.Core.Plugin;
using LormeDor.SST.Plugins.Back.AssemblySettings;
using LormeDor.SST.Plugins.Back.Terminals;

namespace LormeDor.SST.Plugins.Back
{
    public class ConfigurationPlugin : INavBarPlugin
    {
        public MenuGroup MenuGroup
        {
            get
            {
                var assembly = Assembly.GetExecutingAssembly();
                // A parse failure only shows a message box; `AssemblyId` is then left as
                // `Guid.Empty` by `TryParse`, and the menu group is still built.
                if (!Guid.TryParse(assembly.GetCustomAttribute<System.Runtime.InteropServices.GuidAttribute>().Value, out AssemblyId))
                {
                    System.Windows.Forms.MessageBox.Show("Failed getting AssemblyId");
                }

                if (SettingsLoader.LoadConfig())
                {
                    var menuItems = new List<BaseMenuItem>
                    {
                        new MenuItem(new SSTMenuTab("SST Menu"), "SST Menu"),
                        new MenuItem(new SSTTerminalsTab("SST Terminals"), "SST Terminals")
                    };
                    return new MenuGroup("LormeDor SST", menuItems.ToArray(), "LormeDor_SST_PluginGroup");
                }
                // When the configuration does not load, no navigation group is returned and
                // neither tab is offered.
                return null;
            }
        }

        public static Guid AssemblyId;
        
        public void SetAdapter(IPluginAdapter adapter)
        {
        }
    }
}
