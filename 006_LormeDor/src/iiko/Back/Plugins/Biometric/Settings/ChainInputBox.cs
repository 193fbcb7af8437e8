using System;
using System.Windows.Forms;
using LormeDor.iiko.Back.Plugins.Biometric.Properties;
using LormeDor.iiko.Back.Plugins.Biometric.Registration;

namespace LormeDor.iiko.Back.Plugins.Biometric.Settings
{
    /// <summary>
    /// Joining this server to a chain: the chain account's login and password are given to ChainLoader.AddInChain.
    /// </summary>
    public class ChainInputBox : Form
    {
        private readonly TextBox LoginChain = new TextBox { Name = "LoginChain", Width = 260 };
        /// <summary>
        /// PasswordChar only masks what is shown; Text holds the password as typed.
        /// </summary>
        private readonly TextBox PasChain = new TextBox { Name = "PasChain", Width = 260, PasswordChar = '*' };

        public ChainInputBox()
        {
            Text = Resources.AddServerToChain;
            ClientSize = new System.Drawing.Size(420, 160);
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            var connect = new Button { Name = "Connect", Text = Resources.Connect };
            connect.Click += Connect_Click;
            var dismiss = new Button { Name = "Dismiss", Text = Resources.Dismiss };
            dismiss.Click += (s, e) => Close();
            table.Controls.Add(new Label { Text = Resources.LoginChainBio, AutoSize = true });
            table.Controls.Add(LoginChain);
            table.Controls.Add(new Label { Text = Resources.PassChainBio, AutoSize = true });
            table.Controls.Add(PasChain);
            table.Controls.Add(connect);
            table.Controls.Add(dismiss);
            Controls.Add(table);
        }

        private void Connect_Click(object sender, EventArgs e)
        {
            // Only the login is checked. An empty password is passed to AddInChain.
            if (string.IsNullOrWhiteSpace(LoginChain.Text))
            {
                MessageBox.Show(Resources.EnteredIncorrectly);
                return;
            }
            // If AddInChain throws, Close is not reached and the form stays open.
            ChainLoader.AddInChain(LoginChain.Text, PasChain.Text);
            Close();
        }
    }
}
