using System.Windows.Forms;

namespace LormeDor.iiko.Back.Plugins.Biometric.Classes
{
    /// <summary>
    /// Controller of a plugin tab: when the host loads the tab it reloads the plugin settings and starts the card sync.
    /// </summary>
    public class BiometricController
    {
        private readonly UserControl _control;

        public BiometricController(UserControl control)
        {
            _control = control;
        }

        public void OnLoadData()
        {
            SettingsLoader.LoadConfig(false);
            BiometricPlugin.StartCardSync();
        }
    }
}
