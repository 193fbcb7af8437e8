/*
 * A settings dialog that prefills its fields from SettingsLoader, then on submit gets an access
 * token from the ACS server, builds a SettingsData and saves it through
 * SettingsLoader.SaveSettings. The constructor runs InitializeComponent, which ends by calling
 * FillCustomerData, so defaults and any stored configuration appear before the form is shown.
 * FillCustomerData records the stored configuration in _prevSettings. CheckApplyData then uses it
 * to reuse the front password hash and to build a change log through GetSettingsChangedByUser. Two
 * buttons close this form and open separate registration dialogs instead.
 */
using LormeDor.iiko.Back.Plugins.Biometric.Properties;
using LormeDor.iiko.Back.Plugins.Biometric.Registration;
using Newtonsoft.Json;
using Resto.Data;
using Resto.Framework.Data;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace LormeDor.iiko.Back.Plugins.Biometric.Settings
{
    public class ConfigInputBox : Form
    {
        private System.Windows.Forms.TextBox LoginBox;
        private System.Windows.Forms.TextBox PasBox;
        private System.Windows.Forms.TextBox Chain;
        private System.Windows.Forms.Button submit;
        private System.Windows.Forms.Button Dismiss;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox SentryKey;
        private System.Windows.Forms.TextBox SyncMinutesCount;
        private System.Windows.Forms.TextBox RetryCount;
        private System.Windows.Forms.TextBox Threshold;
        private System.Windows.Forms.TextBox Password;
        private System.Windows.Forms.TextBox UserName;
        private System.Windows.Forms.TextBox IikoServerAddress;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.CheckBox passIgnore;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button NewServer;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Button button1;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Set only by FillCustomerData when SettingsLoader.GetCurrentConfig returns a
        /// configuration; CheckApplyData refuses the ignore-password path while this is false.
        /// </summary>
        private bool _hasPrevSettings = false;
        /// <summary>
        /// Holds the stored configuration so its password hash can be reused and its fields
        /// compared against the new values.
        /// </summary>
        private SettingsData _prevSettings = null;

        public ConfigInputBox()
        {
            // InitializeComponent also calls FillCustomerData, so stored values are loaded during
            // construction.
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
            // Flips the state instead of copying Checked. This stays in step only because the box
            // starts enabled and every check change passes through here.
            Password.Enabled = !Password.Enabled;
        }

        private void IikoServerAddress_TextChanged(object sender, EventArgs e)
        {

        }

        private void label5_Click(object sender, EventArgs e)
        {

        }

        private void label7_Click(object sender, EventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public void FillCustomerData()
        {
            // Each text field falls back to a built-in default when the loader value is null.
            UserName.Text = (SettingsLoader.UserName != null) ? SettingsLoader.UserName : "admin";
            IikoServerAddress.Text = (SettingsLoader.IikoServerAddress != null) ? SettingsLoader.IikoServerAddress : "http://127.0.0.1:8080/";
            Chain.Text = (SettingsLoader.Chain != null) ? SettingsLoader.Chain : "http://127.0.0.1:8080/";
            LoginBox.Text = (SettingsLoader.Login != null) ? SettingsLoader.Login : "login";
            PasBox.Text = (SettingsLoader.Pas != null) ? SettingsLoader.Pas : "***";
            // Numeric settings treat zero as unset: a stored 0 shows 30, a stored 15 shows "15".
            SyncMinutesCount.Text = (SettingsLoader.SyncMinutesCount.ToString() != "0") ? SettingsLoader.SyncMinutesCount.ToString() : "30";
            RetryCount.Text = (SettingsLoader.RetryCount.ToString() != "0") ? SettingsLoader.RetryCount.ToString() : "5";
            Threshold.Text = (SettingsLoader.Threshold.ToString() != "0") ? SettingsLoader.Threshold.ToString() : "75";

            var currentConfig = SettingsLoader.GetCurrentConfig();
            if (currentConfig != null)
            {
                // Checking the box fires CheckedChanged, which disables the Password box. Submit
                // then reuses the stored hash instead of requiring a new password.
                passIgnore.Checked = true;
                // A null stored key keeps the text already in the box.
                SentryKey.Text = (currentConfig.SentryKey != null) ? currentConfig.SentryKey : SentryKey.Text;
                _hasPrevSettings = true;
                _prevSettings = currentConfig;
            }
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigInputBox));
            LoginBox = new TextBox();
            PasBox = new TextBox();
            Chain = new TextBox();
            submit = new Button();
            Dismiss = new Button();
            label1 = new Label();
            label2 = new Label();
            SentryKey = new TextBox();
            SyncMinutesCount = new TextBox();
            RetryCount = new TextBox();
            Threshold = new TextBox();
            Password = new TextBox();
            UserName = new TextBox();
            IikoServerAddress = new TextBox();
            label3 = new Label();
            label4 = new Label();
            label13 = new Label();
            label14 = new Label();
            label6 = new Label();
            label8 = new Label();
            label10 = new Label();
            label11 = new Label();
            label12 = new Label();
            label15 = new Label();
            label16 = new Label();
            passIgnore = new CheckBox();
            label5 = new Label();
            NewServer = new Button();
            label7 = new Label();
            label9 = new Label();
            label17 = new Label();
            button1 = new Button();
            SuspendLayout();
            // 
            // LoginBox
            // 
            LoginBox.Location = new Point(12, 57);
            LoginBox.Name = "LoginBox";
            LoginBox.Size = new Size(254, 20);
            LoginBox.TabIndex = 1;
            // 
            // PasBox
            // 
            PasBox.Location = new Point(12, 103);
            PasBox.Name = "PasBox";
            PasBox.PasswordChar = '*';
            PasBox.Size = new Size(254, 20);
            PasBox.TabIndex = 2;
            // 
            // Chain
            // 
            Chain.Location = new Point(12, 149);
            Chain.Name = "Chain";
            Chain.Size = new Size(254, 20);
            Chain.TabIndex = 3;
            // 
            // submit
            // 
            submit.Location = new Point(7, 354);
            submit.Name = "submit";
            submit.Size = new Size(75, 23);
            submit.TabIndex = 4;
            submit.Text = Resources.Submit;
            submit.UseVisualStyleBackColor = true;
            submit.Click += CheckApplyData;
            // 
            // Dismiss
            // 
            Dismiss.Location = new Point(97, 354);
            Dismiss.Name = "Dismiss";
            Dismiss.Size = new Size(75, 23);
            Dismiss.TabIndex = 5;
            Dismiss.Text = Resources.Dismiss;
            Dismiss.UseVisualStyleBackColor = true;
            Dismiss.Click += Quit;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label1.Location = new Point(8, 9);
            label1.Name = "label1";
            label1.Size = new Size(111, 20);
            label1.TabIndex = 13;
            label1.Text = "Office settings";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label2.Location = new Point(314, 9);
            label2.Name = "label2";
            label2.Size = new Size(107, 20);
            label2.TabIndex = 14;
            label2.Text = "Front settings";
            // 
            // SentryKey
            // 
            SentryKey.Location = new Point(320, 205);
            SentryKey.Name = "SentryKey";
            SentryKey.Size = new Size(254, 20);
            SentryKey.TabIndex = 6;
            SentryKey.Text = "https://<sentry-key>@bugs.example/20";
            // 
            // SyncMinutesCount
            // 
            SyncMinutesCount.Location = new Point(320, 154);
            SyncMinutesCount.Name = "SyncMinutesCount";
            SyncMinutesCount.Size = new Size(254, 20);
            SyncMinutesCount.TabIndex = 7;
            // 
            // RetryCount
            // 
            RetryCount.Location = new Point(320, 108);
            RetryCount.Name = "RetryCount";
            RetryCount.Size = new Size(254, 20);
            RetryCount.TabIndex = 8;
            // 
            // Threshold
            // 
            Threshold.Location = new Point(320, 57);
            Threshold.Name = "Threshold";
            Threshold.Size = new Size(254, 20);
            Threshold.TabIndex = 9;
            // 
            // Password
            // 
            Password.Location = new Point(320, 354);
            Password.Name = "Password";
            Password.PasswordChar = '*';
            Password.Size = new Size(254, 20);
            Password.TabIndex = 10;
            // 
            // UserName
            // 
            UserName.Location = new Point(320, 303);
            UserName.Name = "UserName";
            UserName.Size = new Size(254, 20);
            UserName.TabIndex = 11;
            // 
            // IikoServerAddress
            // 
            IikoServerAddress.Location = new Point(320, 257);
            IikoServerAddress.Name = "IikoServerAddress";
            IikoServerAddress.Size = new Size(254, 20);
            IikoServerAddress.TabIndex = 12;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label3.Location = new Point(12, 108);
            label3.Name = "label3";
            label3.Size = new Size(0, 20);
            label3.TabIndex = 15;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label4.Location = new Point(9, 38);
            label4.Name = "label4";
            label4.Size = new Size(41, 16);
            label4.TabIndex = 16;
            label4.Text = "Login";
            // 
            // label13
            // 
            label13.AutoSize = true;
            label13.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label13.Location = new Point(9, 84);
            label13.Name = "label13";
            label13.Size = new Size(68, 16);
            label13.TabIndex = 17;
            label13.Text = "Password";
            // 
            // label14
            // 
            label14.AutoSize = true;
            label14.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label14.Location = new Point(9, 130);
            label14.Name = "label14";
            label14.Size = new Size(42, 16);
            label14.TabIndex = 26;
            label14.Text = Resources.Chain;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label6.Location = new Point(317, 38);
            label6.Name = "label6";
            label6.Size = new Size(69, 16);
            label6.TabIndex = 18;
            label6.Text = "Threshold";
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label8.Location = new Point(317, 89);
            label8.Name = "label8";
            label8.Size = new Size(124, 16);
            label8.TabIndex = 19;
            label8.Text = "Number of attempts";
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label10.Location = new Point(317, 135);
            label10.Name = "label10";
            label10.Size = new Size(186, 16);
            label10.TabIndex = 20;
            label10.Text = "Synchronization minutes count";
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label11.Location = new Point(317, 186);
            label11.Name = "label11";
            label11.Size = new Size(71, 16);
            label11.TabIndex = 21;
            label11.Text = "Sentry key";
            // 
            // label12
            // 
            label12.AutoSize = true;
            label12.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label12.Location = new Point(317, 238);
            label12.Name = "label12";
            label12.Size = new Size(123, 16);
            label12.TabIndex = 22;
            label12.Text = "Iiko server address";
            // 
            // label15
            // 
            label15.AutoSize = true;
            label15.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label15.Location = new Point(317, 284);
            label15.Name = "label15";
            label15.Size = new Size(74, 16);
            label15.TabIndex = 23;
            label15.Text = "User name";
            // 
            // label16
            // 
            label16.AutoSize = true;
            label16.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label16.Location = new Point(317, 335);
            label16.Name = "label16";
            label16.Size = new Size(68, 16);
            label16.TabIndex = 24;
            label16.Text = "Password";
            // 
            // passIgnore
            // 
            passIgnore.AccessibleName = "PassCheck";
            passIgnore.AutoSize = true;
            passIgnore.Location = new Point(210, 356);
            passIgnore.Name = "passIgnore";
            passIgnore.Size = new Size(104, 17);
            passIgnore.TabIndex = 25;
            passIgnore.Text = Resources.IgnorePassword;
            passIgnore.UseVisualStyleBackColor = true;
            passIgnore.CheckedChanged += checkBox1_CheckedChanged;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label5.Location = new Point(9, 209);
            label5.Name = "label5";
            label5.Size = new Size(117, 16);
            label5.TabIndex = 27;
            label5.Text = Resources.RegisterServer;
            // 
            // NewServer
            // 
            NewServer.Location = new Point(7, 277);
            NewServer.Name = "NewServer";
            NewServer.Size = new Size(160, 23);
            NewServer.TabIndex = 28;
            NewServer.Text = Resources.ServerRegistration;
            NewServer.UseVisualStyleBackColor = true;
            NewServer.Click += Reg;
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            label7.Location = new Point(9, 238);
            label7.Name = "label7";
            label7.Size = new Size(231, 26);
            label7.TabIndex = 29;
            label7.Text = Resources.DescriptionServersReg;
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new Point(4, 189);
            label9.Name = "label9";
            label9.Size = new Size(235, 13);
            label9.TabIndex = 30;
            label9.Text = "______________________________________";
            // 
            // label17
            // 
            label17.AutoSize = true;
            label17.Location = new Point(4, 332);
            label17.Name = "label17";
            label17.Size = new Size(235, 13);
            label17.TabIndex = 31;
            label17.Text = "______________________________________";
            // 
            // button1
            // 
            button1.Location = new Point(7, 306);
            button1.Name = "button1";
            button1.Size = new Size(177, 23);
            button1.TabIndex = 32;
            button1.Text = Resources.AddNewServerChain;
            button1.UseVisualStyleBackColor = true;
            button1.Click += AddInChain;
            // 
            // ConfigInputBox
            // 
            ClientSize = new Size(588, 387);
            Controls.Add(button1);
            Controls.Add(label17);
            Controls.Add(label9);
            Controls.Add(label7);
            Controls.Add(NewServer);
            Controls.Add(label5);
            Controls.Add(passIgnore);
            Controls.Add(label16);
            Controls.Add(label15);
            Controls.Add(label14);
            Controls.Add(label12);
            Controls.Add(label11);
            Controls.Add(label10);
            Controls.Add(label8);
            Controls.Add(label6);
            Controls.Add(label13);
            Controls.Add(label4);
            Controls.Add(label3);
            Controls.Add(Password);
            Controls.Add(UserName);
            Controls.Add(IikoServerAddress);
            Controls.Add(SentryKey);
            Controls.Add(SyncMinutesCount);
            Controls.Add(RetryCount);
            Controls.Add(label2);
            Controls.Add(Threshold);
            Controls.Add(label1);
            Controls.Add(Dismiss);
            Controls.Add(submit);
            Controls.Add(Chain);
            Controls.Add(PasBox);
            Controls.Add(LoginBox);
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            Name = "ConfigInputBox";
            Text = "Biometric";
            ResumeLayout(false);
            PerformLayout();
            FillCustomerData();
        }

        /// <summary>
        /// Closes this form first, then shows the chain dialog modally; SettingsLoader.exit is not
        /// set on this path.
        /// </summary>
        private void AddInChain(Object s, EventArgs a)
        {
            Close();
            var chain = new ChainInputBox();
            chain.ShowDialog();
        }

        /// <summary>
        /// Same close-then-show order as AddInChain, here for the registration dialog.
        /// </summary>
        private void Reg(Object s, EventArgs a)
        {
            Close();
            var reg = new RegInputBox();
            reg.ShowDialog();
        }

        private void Quit(Object s, EventArgs a)
        {
            // Only the dismiss button sets this flag; Submit and the two registration buttons
            // close without it.
            SettingsLoader.exit = true;
            Close();
        }

        /// <summary>
        /// Posts {username, password} as JSON to the ACS "token/" endpoint with a 20 second timeout
        /// and returns the Access field of the TokenObtainPair reply. A non-success HTTP status
        /// makes GetResponse throw WebException, which CheckApplyData catches.
        /// </summary>
        public static string GetToken(string Login, string Pas)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(Properties.Settings.Default.AcsServerAddress + "token/"));
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Timeout = 20000;
            string serializedObject = JsonConvert.SerializeObject(new { username = Login, password = Pas });
            byte[] bytes = Encoding.UTF8.GetBytes(serializedObject);
            using (Stream requestStream = httpWebRequest.GetRequestStream())
            {
                requestStream.Write(bytes, 0, bytes.Length);
            }
            using var response = (HttpWebResponse)httpWebRequest.GetResponse();
            string token = new StreamReader(response.GetResponseStream()).ReadToEnd();
            var pair = JsonConvert.DeserializeObject<LormeDor.Biometric.ApiClient.NewDTOs.TokenObtainPair>(token);
            return pair.Access;
        }

        private void CheckApplyData(Object s, EventArgs e)
        {
            // Because && binds tighter than ||, submission is rejected in two cases: the password
            // is blank and not ignored, or it is ignored but there is no stored configuration to
            // take a hash from.
            if (string.IsNullOrWhiteSpace(Password.Text) && !passIgnore.Checked || passIgnore.Checked && !_hasPrevSettings)
            {
                MessageBox.Show(Resources.PasswordFieldMustNotBeEmpty);
                return;
            }

            try
            {
                try
                {
                    var backData = new SettingsData();
                    // The ACS address comes from application settings, not from any field on this
                    // form.
                    backData.ServerAddress = new Uri(Properties.Settings.Default.AcsServerAddress);
                    backData.Login = LoginBox.Text;
                    backData.Pas = PasBox.Text;
                    // The token request runs before any other field is read. If it fails, the
                    // catch below shows the exception, nothing is saved, and the form still
                    // closes.
                    backData.ServerToken = GetToken(backData.Login, backData.Pas);
                    // Fixed at 10000; no control on the form edits it.
                    backData.Timeout = 10000;
                    backData.UserName = UserName.Text;
                    // Convert.ToInt32 throws FormatException on non-numeric text, for example
                    // "5a". That ends up in the same message-box catch, and nothing is saved.
                    backData.RetryCount = Convert.ToInt32(RetryCount.Text);
                    backData.SentryKey = SentryKey.Text;
                    backData.SyncMinutesCount = Convert.ToInt32(SyncMinutesCount.Text);
                    backData.Threshold = Convert.ToInt32(Threshold.Text);
                    backData.IikoServerAddress = IikoServerAddress.Text;
                    backData.Chain = Chain.Text;
                    // Carried over unchanged from the loader, since the form has no control for
                    // it.
                    backData.TimeControlCheck = SettingsLoader.TimeControlCheck;
                    backData.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    if (!passIgnore.Checked)
                    {
                        // Encoding.ASCII turns any non-ASCII character into '?' before hashing.
                        byte[] source = Encoding.ASCII.GetBytes(Password.Text);
                        SHA1CryptoServiceProvider cryptoServiceProvider = new SHA1CryptoServiceProvider();
                        // BitConverter gives "AB-CD-..." pairs; removing dashes and lowering case
                        // yields a 40-character lowercase hex SHA-1 string.
                        backData.Password = BitConverter.ToString(cryptoServiceProvider.ComputeHash(source)).Replace("-", "").ToLower();
                    }
                    else
                    {
                        // Reached only when _hasPrevSettings is true, as guaranteed by the check
                        // at the top, so _prevSettings is set here.
                        backData.Password = _prevSettings.Password;
                    }
                    try
                    {
                        // Any exception while building the change log is swallowed, so logging
                        // problems never block the save that follows.
                        var changes = GetSettingsChangedByUser(backData);
                        if (changes != null)
                        {
                            NLogger.Log.Info(changes);
                            // GetSettingsChangedByUser returns an empty string, not null, when
                            // nothing differs.
                            SettingsChanges.RecentLog = changes;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    SettingsLoader.SaveSettings(backData);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"{ex}");
                }
                Thread.Sleep(200);
            }
            catch (Exception)
            {
            }
            // Close runs whether saving succeeded or failed.
            Close();
        }

        /// <summary>
        /// Compares the stored configuration with the new one field by field and returns a
        /// multi-line text. For example, changing Threshold from 75 to 80 adds the line
        /// "'Threshold' from '75' to '80'". Both password fields are reported only as "changed",
        /// without their values.
        /// </summary>
        private string GetSettingsChangedByUser(SettingsData newSettings)
        {
            var sb = new StringBuilder();

            if (_prevSettings.UserName != newSettings.UserName)
            {
                sb.AppendLine($"\'Username\' from '{_prevSettings.UserName}' to '{newSettings.UserName}'");
            }

            if (_prevSettings.IikoServerAddress != newSettings.IikoServerAddress)
            {
                sb.AppendLine($"\'IikoServerAddress\' from '{_prevSettings.IikoServerAddress}' to '{newSettings.IikoServerAddress}'");
            }
            
            if (_prevSettings.Chain != newSettings.Chain)
            {
                sb.AppendLine($"'Address where attendance will be sent' from '{_prevSettings.Chain}' to '{newSettings.Chain}'");
            }

            if (_prevSettings.Login != newSettings.Login)
            {
                sb.AppendLine($"\'Office Login\' from '{_prevSettings.Login}' to '{newSettings.Login}'");
            }

            if (_prevSettings.Pas != newSettings.Pas)
            {
                sb.AppendLine($"'Office Password' changed");
            }
            
            if (_prevSettings.SyncMinutesCount != newSettings.SyncMinutesCount)
            {
                sb.AppendLine($"'SyncMinutesCount' from '{_prevSettings.SyncMinutesCount}' to '{newSettings.SyncMinutesCount}'");
            }

            if (_prevSettings.RetryCount != newSettings.RetryCount)
            {
                sb.AppendLine($"'RetryCount' from '{_prevSettings.RetryCount}' to '{newSettings.RetryCount}'");
            }

            if (_prevSettings.SentryKey != newSettings.SentryKey)
            {
                sb.AppendLine($"'SentryKey' from '{_prevSettings.SentryKey}' to '{newSettings.SentryKey}'");
            }

            if (_prevSettings.Threshold != newSettings.Threshold)
            {
                sb.AppendLine($"'Threshold' from '{_prevSettings.Threshold}' to '{newSettings.Threshold}'");
            }

            if (_prevSettings.Password != newSettings.Password)
            {
                sb.AppendLine($"'Front Password' changed");
            }

            var result = new StringBuilder();

            // The header with the current user, timestamp and plugin version is added only when at
            // least one field changed; otherwise the result is empty.
            if (sb.Length > 0)
            {
                // Finds the logged-in user by matching LoginName against User.GetCurrentLogin in
                // the entity manager's user list.
                var currentUser = EntityManager.INSTANCE.GetAll<User>().FirstOrDefault(u => u.LoginName == User.GetCurrentLogin());
                result.AppendLine($"User '{currentUser.LoginName} {currentUser.NameLocal}' changed settings at {DateTime.Now}.");
                result.AppendLine($"Plugin version: {newSettings.Version}");
                result.Append(sb);
                result.AppendLine();
            }

            return result.ToString();
        }
    }
}
