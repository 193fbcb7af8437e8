/*
 * A dialog that collects an old server address and a numeric organization number, then starts the
 * transfer of employees and fingerprints. Submit builds OldSettingsData from the two text boxes,
 * saves it, runs OldSettingsLoader.GetEmployeesData, waits briefly and closes. Dismiss just
 * closes.
 */
using LormeDor.iiko.Back.Plugins.Biometric.Properties;
using System;
using System.Windows.Forms;

namespace LormeDor.iiko.Back.Plugins.Biometric.OldSettings
{
    public class OldConfigInputBox : Form
    {

        private TextBox NameServerBD;
        private bool _hasPrevSettings = false; 
        private OldSettingsData _prevSettings = null;
        private System.ComponentModel.IContainer components = null;

        public OldConfigInputBox()
        {
            InitializeComponent();
        }

        private void TextBox2_TextChanged(object sender, EventArgs e)
        {
        }

        private void Submit_Click(object sender, EventArgs e)
        {
        }

        private void Label1_Click(object sender, EventArgs e)
        {
        }

        private void Label9_Click(object sender, EventArgs e)
        {
        }

        private void Label4_Click(object sender, EventArgs e)
        {
        }

        private void TextBox3_TextChanged(object sender, EventArgs e)
        {
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Stores the saved settings and sets the flag only when a configuration exists; otherwise
        /// both fields keep their defaults.
        /// </summary>
        public void FillCustomerData()
        {
            OldSettingsData customer = OldSettingsLoader.GetCurrentConfig();
            if (customer != null)
            {

                _hasPrevSettings = true;
                _prevSettings = customer;
            }
        }

        private TextBox NameBD;
        private Button submit;
        private Button Dismiss;
        private Label label1;
        private Label label2;
        private Label label3;
        /// <summary>
        /// Submit is wired to CheckApplyData and Dismiss to Quit; the NameBD box holds the
        /// organization number, which is parsed as an integer.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OldConfigInputBox));
            this.NameServerBD = new System.Windows.Forms.TextBox();
            this.NameBD = new System.Windows.Forms.TextBox();
            this.submit = new System.Windows.Forms.Button();
            this.Dismiss = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // NameServerBD
            // 
            this.NameServerBD.Location = new System.Drawing.Point(12, 57);
            this.NameServerBD.Name = "NameServerBD";
            this.NameServerBD.Size = new System.Drawing.Size(254, 20);
            this.NameServerBD.TabIndex = 2;
            // 
            // NameBD
            // 
            this.NameBD.Location = new System.Drawing.Point(12, 103);
            this.NameBD.Name = "NameBD";
            this.NameBD.Size = new System.Drawing.Size(254, 20);
            this.NameBD.TabIndex = 3;
            // 
            // submit
            // 
            this.submit.Location = new System.Drawing.Point(7, 354);
            this.submit.Name = "Submit";
            this.submit.Size = new System.Drawing.Size(75, 23);
            this.submit.TabIndex = 4;
            this.submit.Text = Resources.Submit;
            this.submit.UseVisualStyleBackColor = true;
            this.submit.Click += new System.EventHandler(this.CheckApplyData);
            // 
            // Dismiss
            // 
            this.Dismiss.Location = new System.Drawing.Point(97, 354);
            this.Dismiss.Name = "Dismiss";
            this.Dismiss.Size = new System.Drawing.Size(75, 23);
            this.Dismiss.TabIndex = 5;
            this.Dismiss.Text = Resources.Dismiss;
            this.Dismiss.UseVisualStyleBackColor = true;
            this.Dismiss.Click += new System.EventHandler(this.Quit);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.label1.Location = new System.Drawing.Point(8, 9);
            this.label1.Name = "RegistrationStatusInfo";
            this.label1.Size = new System.Drawing.Size(103, 20);
            this.label1.TabIndex = 6;
            this.label1.Text = Resources.DataTransfer;
            this.label1.Click += new System.EventHandler(this.Label1_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.label2.Location = new System.Drawing.Point(9, 38);
            this.label2.Name = "Message";
            this.label2.Size = new System.Drawing.Size(169, 16);
            this.label2.TabIndex = 18;
            this.label2.Text = Resources.EnterOldServer;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.label3.Location = new System.Drawing.Point(9, 84);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(291, 16);
            this.label3.TabIndex = 27;
            this.label3.Text = Resources.EnterOrganizationIdServer;
            // 
            // OldConfigInputBox
            // 
            this.ClientSize = new System.Drawing.Size(588, 387);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.Dismiss);
            this.Controls.Add(this.submit);
            this.Controls.Add(this.NameServerBD);
            this.Controls.Add(this.NameBD);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "OldConfigInputBox";
            this.Text = "LormeDor.Biometric";

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void Quit(object s, EventArgs a)
        {
            Close();
        }
        private void CheckApplyData(object s, EventArgs e)
        {
            try
            {
                try
                {
                    var config = new OldSettingsData();
                    config.NameServerBD = NameServerBD.Text;
                    // Convert.ToInt32 throws on empty or non-numeric text, so the inner catch logs
                    // the error and nothing is saved or transferred.
                    config.NumberBD = Convert.ToInt32(NameBD.Text);
                    OldSettingsLoader.SaveSettings(config);
                    // GetEmployeesData takes no argument and reads the configuration back through
                    // GetCurrentConfig, so it depends on the save above.
                    OldSettingsLoader.GetEmployeesData();
                }
                catch (Exception ex)
                {
                    NLogger.Log.Error(ex);
                }
                System.Threading.Thread.Sleep(200);
            }
            catch (Exception)
            {
            }
            // The dialog closes whether or not the save and transfer succeeded; failures are only
            // visible in the log.
            Close();
        }
    }
}
