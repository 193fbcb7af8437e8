using System;
using System.Windows.Forms;
using LormeDor.iiko.Back.Plugins.Biometric;
using LormeDor.iiko.Back.Plugins.Biometric.Properties;
using LormeDor.iiko.Back.Plugins.Biometric.Settings;

namespace LormeDor.iiko.Front.UI.Rdp.Port.Devices.Biometric
{
    /// <summary>
    /// Time-control tab: whether the front resolves a clash with an open attendance (TimeControlCheck), saved with the
    /// plugin settings the front reads.
    /// </summary>
    public class TimeControlUserControl : UserControl
    {
        private readonly CheckBox _timeControlCheck;

        public TimeControlUserControl()
        {
            // The initial state is read once, here. A change made elsewhere is not shown until the
            // control is rebuilt.
            _timeControlCheck = new CheckBox { Name = "TimeControlCheck", Text = Resources.TimeControlCheckBox, AutoSize = true, Checked = SettingsLoader.TimeControlCheck };
            var save = new Button { Name = "Save", Text = Resources.Save };
            save.Click += Save_Click;
            var panel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, FlowDirection = FlowDirection.TopDown };
            panel.Controls.Add(_timeControlCheck);
            panel.Controls.Add(save);
            Controls.Add(panel);
            Dock = DockStyle.Fill;
        }

        private void Save_Click(object sender, EventArgs e)
        {
            // A fresh config is read so that every other setting is saved unchanged and only
            // TimeControlCheck differs.
            var settings = SettingsLoader.GetCurrentConfig();
            // Nothing is saved, and the check box keeps the state the user set.
            if (settings == null)
            {
                MessageBox.Show(Resources.FailedGetSettings);
                return;
            }
            settings.TimeControlCheck = _timeControlCheck.Checked;
            SettingsLoader.SaveSettings(settings);
            MessageBox.Show(Resources.SettingsApplied);
        }
    }
}
