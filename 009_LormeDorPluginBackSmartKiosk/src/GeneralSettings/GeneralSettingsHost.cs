using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace LormeDor.Plugin.Back.SmartKiosk.GeneralSettings
{
    /// <summary>
    /// WinForms wrapper that hosts the WPF GeneralSettingsControl in an ElementHost, so it can sit in the tab
    /// (as SKRegistrationEditor does for the registration control).
    /// </summary>
    public class GeneralSettingsHost : UserControl
    {
        public GeneralSettingsHost()
        {
            Controls.Add(new ElementHost { Name = "wpfHost", Dock = DockStyle.Fill, Child = new GeneralSettingsControl() });
        }
    }
}
