/*
 * Registers the monitoring tab with the host back-office plugin framework, titled from the
 * Monitoring resource. CreateControl builds a MonitoringUserControl and a BiometricController
 * bound to it, and LoadData calls that controller's OnLoadData and always returns true. Controller
 * exists only after CreateControl, so the framework has to call CreateControl before LoadData.
 */
using LormeDor.iiko.Back.Plugins.Biometric.Classes;
using LormeDor.iiko.Back.Plugins.Biometric.Properties;
using System;
using System.Windows.Forms;
using Resto.BackApi.Core;

namespace LormeDor.iiko.Back.Plugins.Biometric.Mods
{
    public class MonitoringTabPage : PluginTabPageBase
    {
        private BiometricController Controller;
        public MonitoringTabPage() : base(Resources.Monitoring)
        {
        }

        public override UserControl CreateControl()
        {
            var control = new MonitoringUserControl();
            Controller = new BiometricController(control);
            return control;
        }

        public override bool LoadData(UserControl control)
        {
            Controller.OnLoadData();
            return true;
        }
        public override String GetTabPageId()
        {
            return "LormeDor_Biometric_MonitoringTabPage";
        }
        public override bool Closed(UserControl control)
        {

            return base.Closed(control);
        }

    }
}
