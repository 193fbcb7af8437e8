using System;
using System.Threading;
using System.Threading.Tasks;
using LormeDor.iiko.Back.Plugins.Biometric.Employees;
using LormeDor.iiko.Back.Plugins.Biometric.Mods;
using LormeDor.iiko.Back.Plugins.Biometric.OldSettings;
using LormeDor.iiko.Back.Plugins.Biometric.Properties;
using Resto.BackApi.Core;
using Resto.BackApi.Core.Plugin;

namespace LormeDor.iiko.Back.Plugins.Biometric
{
    /// <summary>
    /// Navigation bar plugin: the biometric tabs (modes, monitoring, time control, orders), the settings dialog and the
    /// transfer from the old fingerprint server. Once settings are saved it runs the card sync with the biometric server.
    /// </summary>
    public class BiometricPlugin : INavBarPlugin
    {
        public static CancellationTokenSource CancelTokenSource = new CancellationTokenSource();

        private static Task _cardSync;

        public MenuGroup MenuGroup
        {
            get
            {
                StartCardSync();
                var menuItems = new BaseMenuItem[]
                {
                    new MenuItem(new ModsTabPage(), Resources.SettingUpModes),
                    new MenuItem(new MonitoringTabPage(), Resources.Monitoring),
                    new MenuItem(new TimeControlTabPage(), Resources.TimeControlTabPageTitle),
                    new MenuItem(new OrdersTabPage(), "Заказы"),
                    new CommandMenuItem(Resources.ChangeSettings, (s, e) => new ConfigInputBox().ShowDialog()),
                    new CommandMenuItem(Resources.DataTransfer, OldSettingsLoader.ChangeExternally)
                };
                return new MenuGroup("LormeDor Biometric", menuItems, "LormeDor_Biometric_PluginGroup");
            }
        }

        public void SetAdapter(IPluginAdapter adapter)
        {
        }

        /// <summary>
        /// Starts the card sync loop once, when the plugin settings are there.
        /// </summary>
        public static void StartCardSync()
        {
            if (_cardSync == null && SettingsLoader.GetCurrentConfig() != null)
                _cardSync = Task.Run(() => EmployeeDataLoader.Instance);
        }
    }
}
