/*
 * Declares the settings tab whose page is a new GeneralSettingsHost, named by the constructor's
 * base name and identified by a fixed id; loading and closing do no work and report success.
 */
using Resto.Framework.UI.Common;
using System.Windows.Forms;

namespace LormeDor.Plugin.Back.SmartKiosk.GeneralSettings
{
    public class SSTGeneralSettingsTab : BaseTabPage
    {
        private const string idPrefix = "SSTExternalGeneralSettingsTab";
        public SSTGeneralSettingsTab(string baseTabName) : base(baseTabName)
        {
            this.tabHelpIndex = 2051;
        }

        public override UserControl CreateControl() => new GeneralSettingsHost();
        public override string GetTabPageName() => tabBaseName;
        public override string GetTabPageId() => idPrefix;
        public override bool LoadData(UserControl control) => true;
        public override bool Closed(UserControl control) => true;
    }
}
