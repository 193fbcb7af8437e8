using System;
using System.Windows.Forms;
using LormeDor.iiko.Back.Plugins.Biometric.Properties;
using LormeDor.iiko.Back.Plugins.Biometric.Registration;

namespace LormeDor.iiko.Back.Plugins.Biometric.Settings
{
    /// <summary>
    /// Registration of this server in the biometric cloud: the data of the new organisation and its server account is
    /// saved as ChainData and ChainLoader registers the server with it.
    /// </summary>
    public class RegInputBox : Form
    {
        /// <summary>
        /// Two columns, so each AddRow call fills one row with a label and a box. The two buttons
        /// form the last row.
        /// </summary>
        private readonly TableLayoutPanel _table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true };
        private readonly TextBox ServerAddressReg;
        private readonly TextBox PortReg;
        private readonly TextBox OrgNameReg;
        private readonly TextBox Company;
        private readonly TextBox LoginIikoReg;
        private readonly TextBox PasIikoReg;
        private readonly TextBox LoginReg;
        private readonly TextBox PasReg;

        public RegInputBox()
        {
            Text = Resources.RegisteringNewServer;
            ClientSize = new System.Drawing.Size(520, 320);
            // The order of these calls sets the order of the rows on the form.
            ServerAddressReg = AddRow(nameof(ServerAddressReg), Resources.ServerAddress);
            PortReg = AddRow(nameof(PortReg), Resources.ServerPort);
            OrgNameReg = AddRow(nameof(OrgNameReg), Resources.NameOrganization);
            Company = AddRow(nameof(Company), Resources.Company);
            LoginIikoReg = AddRow(nameof(LoginIikoReg), Resources.IikoLogin);
            PasIikoReg = AddRow(nameof(PasIikoReg), Resources.IikoPassword);
            LoginReg = AddRow(nameof(LoginReg), Resources.ComeUpWithLogin);
            PasReg = AddRow(nameof(PasReg), Resources.ComeUpWithPassword);
            PasIikoReg.PasswordChar = PasReg.PasswordChar = '*';
            // Only the non-secret fields are filled from the saved config. Both password boxes
            // start empty, so unless they are typed again, empty passwords are saved.
            var data = ChainLoader.GetCurrentConfig();
            if (data != null)
            {
                ServerAddressReg.Text = data.ServerAddressReg;
                // PortReg is an int here, so an unset port shows as "0".
                PortReg.Text = data.PortReg.ToString();
                OrgNameReg.Text = data.OrgNameReg;
                Company.Text = data.Company;
                LoginIikoReg.Text = data.LoginIikoReg;
                LoginReg.Text = data.LoginReg;
            }
            var submit = new Button { Name = "submit", Text = Resources.Submit };
            submit.Click += Submit_Click;
            var dismiss = new Button { Name = "Dismiss", Text = Resources.Dismiss };
            dismiss.Click += (s, e) => Close();
            _table.Controls.Add(submit);
            _table.Controls.Add(dismiss);
            Controls.Add(_table);
        }

        private TextBox AddRow(string name, string label)
        {
            var box = new TextBox { Name = name, Width = 260 };
            _table.Controls.Add(new Label { Text = label, AutoSize = true });
            _table.Controls.Add(box);
            return box;
        }

        private void Submit_Click(object sender, EventArgs e)
        {
            // Only the port is validated. int.TryParse also accepts values outside the port range,
            // such as -1 or 70000; "80a" or an empty box shows the message.
            if (!int.TryParse(PortReg.Text, out var port))
            {
                MessageBox.Show(Resources.ParametersWasIncorrect);
                return;
            }
            ChainLoader.SaveSettings(new ChainData
            {
                ServerAddressReg = ServerAddressReg.Text,
                PortReg = port,
                OrgNameReg = OrgNameReg.Text,
                Company = Company.Text,
                LoginIikoReg = LoginIikoReg.Text,
                PasIikoReg = PasIikoReg.Text,
                LoginReg = LoginReg.Text,
                PasReg = PasReg.Text
            });
            // Runs after SaveSettings.
            ChainLoader.RegisteerServer();
            Close();
        }
    }
}
