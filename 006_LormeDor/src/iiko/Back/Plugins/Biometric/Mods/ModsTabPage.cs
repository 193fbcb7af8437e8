/*
 * Registers the modes-settings tab with the host back-office plugin framework. CreateControl
 * builds a ModsUserControl and wraps it in a BiometricController, and LoadData then calls that
 * controller's OnLoadData and always reports success. Controller is assigned only in
 * CreateControl, so LoadData depends on CreateControl having run first.
 */
using LormeDor.iiko.Back.Plugins.Biometric.Classes;
using LormeDor.iiko.Back.Plugins.Biometric.Properties;
using System;
using System.Windows.Forms;
using Resto.BackApi.Core;

namespace LormeDor.iiko.Back.Plugins.Biometric.Mods
{
    public class ModsTabPage : PluginTabPageBase
    {
        private BiometricController Controller;
        public ModsTabPage() : base(Resources.SettingUpModes)
        {
        }

        public override UserControl CreateControl()
        {
            var control = new ModsUserControl();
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
            return "LormeDor_Biometric_ModsTabPage";
        }
        public override bool Closed(UserControl control)
        {

            return base.Closed(control);
        }

    }
}
