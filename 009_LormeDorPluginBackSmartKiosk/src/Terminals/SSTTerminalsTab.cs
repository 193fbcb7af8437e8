// Joined from 021 (Terminals/SSTTerminalsTab.cs, namespace renamed): the view of 009's newer TerminalModel.
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Resto.BackApi.Core;

namespace LormeDor.Plugin.Back.SmartKiosk.Terminals
{
    /// <summary>
    /// Back-office tab hosting the WPF kiosk terminal settings.
    /// </summary>
    public class SSTTerminalsTab : PluginTabPageBase
    {
        public SSTTerminalsTab(string tabName) : base(tabName)
        {
        }

        public override UserControl CreateControl()
        {
            var control = new UserControl();
            control.Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = new TerminalSettingsControl() });
            return control;
        }

        public override string GetTabPageId() => "SSTTerminalsTab";
    }
}
