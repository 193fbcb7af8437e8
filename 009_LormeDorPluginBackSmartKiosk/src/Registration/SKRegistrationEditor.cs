/*
 * Wraps the WPF registration control in a WinForms user control and offers it as a tab page
 * through SSTRegistrationTab, which builds a new editor each time CreateControl is called.
 */
using LormeDor.Plugin.Back.SmartKiosk.Properties;
using Resto.Common.Plugins;
using Resto.Framework.Attributes.JetBrains;
using Resto.Framework.UI.Common;

namespace LormeDor.Plugin.Back.SmartKiosk.Registration
{
    public partial class SKRegistrationEditor : System.Windows.Forms.UserControl
    {
        public SKRegistrationEditor()
        {
            InitializeComponent();
        }
    }

    internal class SSTRegistrationTab : BaseTabPage
    {
        /// <summary>
        /// Fixed id returned for the tab, whatever name is passed to the constructor.
        /// </summary>
        private const string idPrefix = "SKExternalTerminalsTab";

        public SSTRegistrationTab(string baseTabName)
            : base(baseTabName)
        {
            tabHelpIndex = 2052;
        }

        public override System.Windows.Forms.UserControl CreateControl()
        {
            return new SKRegistrationEditor();
        }

        public override string GetTabPageName()
        {
            return tabBaseName;
        }

        public override string GetTabPageId()
        {
            return idPrefix;
        }

        /// <summary>
        /// Returns true without touching the control, because the hosted control loads its settings
        /// in its own constructor.
        /// </summary>
        public override bool LoadData(System.Windows.Forms.UserControl control)
        {
            return true;
        }

        public override bool Closed(System.Windows.Forms.UserControl control)
        {
            return true;
        }
    }
}
