/*
 * Registers the time-control tab, titled from the TimeControlTabPageTitle resource. CreateControl
 * creates a TimeControlUserControl and a BiometricController bound to it, and LoadData calls the
 * controller's OnLoadData and always reports success. Controller is assigned only in
 * CreateControl, so LoadData must come after it. Closed adds nothing to the base behaviour.
 */
using System;
using System.Windows.Forms;
using LormeDor.iiko.Back.Plugins.Biometric.Classes;
using LormeDor.iiko.Back.Plugins.Biometric.Properties;
using LormeDor.iiko.Front.UI.Rdp.Port.Devices.Biometric;
using Resto.BackApi.Core;

namespace LormeDor.iiko.Back.Plugins.Biometric.Mods
{
    public class TimeControlTabPage : PluginTabPageBase
    {
        private BiometricController Controller;
        public TimeControlTabPage() : base(Resources.TimeControlTabPageTitle)
        {
        }

        public override UserControl CreateControl()
        {
            var control = new TimeControlUserControl();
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
            return "LormeDor_Biometric_TimeControlTabPage";
        }
        public override bool Closed(UserControl control)
        {

            return base.Closed(control);
        }

    }
}
