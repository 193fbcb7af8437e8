/*
 * Builds a status grid with eight fixed check rows for the biometric module: registration on the
 * biometric server, three licence counts read from the back-office server, server connection,
 * login, chain number, and the recent settings-change log. Initialize reads organisation info
 * once, lays out the header labels and buttons, then calls FillMonitoring. The refresh button
 * repeats FillMonitoring, and the licence button calls UpdateLicenses. orgName and orgNumber are
 * shared between these methods, and every ApiClient is built from SettingsLoader's address,
 * timeout and credentials.
 */
using LormeDor.Biometric.External.Models;
using LormeDor.iiko.Back.Plugins.Biometric.Classes;
using System;
using System.Windows.Forms;
using LormeDor.iiko.Back.Plugins.Biometric.Helpers;
using LormeDor.iiko.Back.Plugins.Biometric.Properties;
using Newtonsoft.Json;
using System.Drawing;
using LormeDor.Biometric.ApiClient;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.IO;
using LormeDor.iiko.Back.Plugins.Biometric.Settings;
using LormeDor.Biometric.ApiClient.Models;

namespace LormeDor.iiko.Back.Plugins.Biometric.Mods
{
    public class MonitoringUserControl : UserControl
    {
        /// <summary>
        /// Static, so every instance reads and writes the controls of the most recently constructed
        /// MonitoringUserControl.
        /// </summary>
        protected static DataGridView _grid;
        protected static FlowLayoutPanel _panel;
        protected static TextBox _searchBox;
        protected static ComboBox _departmentCombo;
        /// <summary>
        /// Filled from Helper.GetOrgInfo in Initialize; they stay null and 0 if that lookup fails
        /// or returns null.
        /// </summary>
        private string orgName;
        private int orgNumber;
        public MonitoringUserControl()
        {
            Initialize();
        }        

        private void Initialize()
        {
            try
            {
                _panel = new FlowLayoutPanel
                {
                    Dock = DockStyle.Top,
                    AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink,
                    WrapContents = true,
                    FlowDirection = FlowDirection.LeftToRight
                };


                _grid = new DataGridView()
                {
                    Dock = DockStyle.Fill,
                    BackgroundColor = SystemColors.Control,
                    ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                    AllowUserToAddRows = false,
                    AllowUserToDeleteRows = false,
                    AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders
                };
                // A failed organisation lookup is only logged so the rest of the page still
                // builds, and the labels then show the default values.
                try
                {
                    var org = Helpers.Helper.GetOrgInfo();

                    if (org != null)
                    {
                        orgName = org.Title;
                        orgNumber = org.Id;
                    }

                }
                catch (Exception e)
                {
                    NLogger.Log.Error(e);
                }

                var update_button = new Button()
                {
                    Text = "↻"
                };

                var updateLicense = new Button { Text = Resources.UpdateLicenses, Width = 150 };


                _panel.Controls.Add(new Label() { Text = Resources.OrgName + " " + orgName, Anchor = AnchorStyles.None, Width = 2300 });
                _panel.Controls.Add(new Label() { Text = Resources.OrgNumber + " " + orgNumber, Anchor = AnchorStyles.None, Width = 2300 });
                _panel.Controls.Add(update_button);
                _panel.Controls.Add(updateLicense);
                _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Сheck", HeaderText = Resources.Сheck, ReadOnly = true, AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCellsExceptHeader });
                _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Status", HeaderText = Resources.Status, ReadOnly = true, Width = 370, DefaultCellStyle = new System.Windows.Forms.DataGridViewCellStyle { WrapMode = System.Windows.Forms.DataGridViewTriState.True } });
                Controls.Add(_grid);
                // The panel is added after the grid, so it docks to the top first and the grid
                // fills what is left.
                Controls.Add(_panel);
                Dock = DockStyle.Fill;

                update_button.Click += (s, e) => FillMonitoring();
                updateLicense.Click += (s, e) => UpdateLicenses();

                // First fill at construction; an exception escaping FillMonitoring here is logged
                // by the outer catch.
                FillMonitoring();
            }
            catch (Exception ex)
            {
                NLogger.Log.Error(ex);
            }
        }

        /// <summary>
        /// Sends orgNumber to the biometric server through TryUpdateLicenses and reports the
        /// boolean result in a message box and in the log. If the organisation lookup failed, the
        /// number sent is 0.
        /// </summary>
        private void UpdateLicenses()
        {
            var client = new ApiClient(LormeDor.iiko.Back.Plugins.Biometric.Settings.SettingsLoader.ServerAddress, LormeDor.iiko.Back.Plugins.Biometric.Settings.SettingsLoader.Timeout,
                LormeDor.iiko.Back.Plugins.Biometric.Settings.SettingsLoader.Login, LormeDor.iiko.Back.Plugins.Biometric.Settings.SettingsLoader.Pas);
            

            if (client.TryUpdateLicenses(orgNumber))
            {
                System.Windows.Forms.MessageBox.Show("Licenses updated on biometric server", "Biometric");
                NLogger.Log.Info("[MonitoringUserControl] Licenses updated on biometric server");
            }
            else{
                System.Windows.Forms.MessageBox.Show("Failed to update licenses", "Biometric");
                NLogger.Log.Error("[MonitoringUserControl] Failed to update licenes");
            }
            
            
        }

        /// <summary>
        /// Rows are addressed by fixed index: 0 registration, 1 front licence, 2 back licence, 3
        /// face licence, 4 server connection, 5 login, 6 chain number, 7 recent changes. Row 3's
        /// label is written last, but the order of these label writes does not matter.
        /// </summary>
        private void FillMonitoring()
        {
            try
            {
                _grid.Rows.Clear();
                _grid.Rows.Add(8);
                _grid.Rows[0].Cells["Сheck"].Value = Resources.Registration;
                _grid.Rows[1].Cells["Сheck"].Value = Resources.LicenseFront;
                _grid.Rows[2].Cells["Сheck"].Value = Resources.LicenseBack;
                _grid.Rows[4].Cells["Сheck"].Value = Resources.ServerСonnection;
                _grid.Rows[5].Cells["Сheck"].Value = Resources.IikoLoginRegistation;
                _grid.Rows[6].Cells["Сheck"].Value = Resources.ChainNumber;
                _grid.Rows[7].Cells["Сheck"].Value = Resources.RecentChanges;
                _grid.Rows[3].Cells["Сheck"].Value = Resources.LicenseFace;
                _grid.Rows[7].Cells["Status"].Value = SettingsChanges.RecentLog;
                SettingsData settings = SettingsLoader.GetCurrentConfig();
                var client = new ApiClient(LormeDor.iiko.Back.Plugins.Biometric.Settings.SettingsLoader.ServerAddress, LormeDor.iiko.Back.Plugins.Biometric.Settings.SettingsLoader.Timeout,
                LormeDor.iiko.Back.Plugins.Biometric.Settings.SettingsLoader.Login, LormeDor.iiko.Back.Plugins.Biometric.Settings.SettingsLoader.Pas);

                // Connection starts as OK and registration as Error. Reaching the end of the try
                // keeps connection OK, and registration turns OK only when a server address
                // matches.
                _grid.Rows[4].Cells["Status"].Value = "OK";
                _grid.Rows[4].Cells["Status"].Style.ForeColor = Color.Green;

                _grid.Rows[0].Cells["Status"].Value = "Error";
                _grid.Rows[0].Cells["Status"].Style.ForeColor = Color.Red;
                var servers = client.GetServer();
                var iikoAddr = settings.IikoServerAddress.ToString();
                var colonCount = 0;
                var orgid = 0;
                for (int i = 0; i < iikoAddr.Length; i++)
                {
                    if (iikoAddr[i] == ':')
                    {
                        colonCount++;
                        if (colonCount == 2)
                        {
                            iikoAddr = iikoAddr.Substring(0, i);
                        }

                    }
                }
                // If several servers match, the last match's login and title win.
                foreach (var s in servers)
                {
                    if (s.Addr == iikoAddr)
                    {
                        _grid.Rows[5].Cells["Status"].Value = s.Login;
                        _grid.Rows[0].Cells["Status"].Value = "OK";
                        _grid.Rows[0].Cells["Status"].Style.ForeColor = Color.Green;
                        orgName = s.Title;
                        orgid = s.Org;
                    }
                }

                _grid.Rows[6].Cells["Status"].Value = Helpers.Helper.GetOrgAccess();


                // Licence counts come from the back-office server's licence endpoint, one request
                // per module id. SettingsLoader.IikoServerAddress has to end with a slash for the
                // relative path to join correctly.
                HttpWebRequest reqfront = (HttpWebRequest)WebRequest.Create(new Uri(LormeDor.iiko.Back.Plugins.Biometric.Settings.SettingsLoader.IikoServerAddress + "resto/api/licence/info?moduleId=36029701"));
                reqfront.Method = "GET";
                reqfront.ContentType = "application/json";
                // Timeout is in milliseconds, so each licence request waits at most 10 seconds.
                reqfront.Timeout = 10000;
                HttpWebResponse responsefront = (HttpWebResponse)reqfront.GetResponse();
                var str = new StreamReader(responsefront.GetResponseStream()).ReadToEnd();
                // The response body is parsed as an integer, so a non-numeric reply throws and
                // sends control to the catch.
                _grid.Rows[1].Cells["Status"].Value = Convert.ToInt32(str);

                HttpWebRequest reqback = (HttpWebRequest)WebRequest.Create(new Uri(LormeDor.iiko.Back.Plugins.Biometric.Settings.SettingsLoader.IikoServerAddress + "resto/api/licence/info?moduleId=36029602"));
                reqback.Method = "GET";
                reqback.ContentType = "application/json";
                reqback.Timeout = 10000;
                HttpWebResponse responseback = (HttpWebResponse)reqback.GetResponse();
                var str2 = new StreamReader(responseback.GetResponseStream()).ReadToEnd();
                _grid.Rows[2].Cells["Status"].Value = Convert.ToInt32(str2);

                HttpWebRequest reqface = (HttpWebRequest)WebRequest.Create(new Uri(LormeDor.iiko.Back.Plugins.Biometric.Settings.SettingsLoader.IikoServerAddress + "resto/api/licence/info?moduleId=36050118"));
                reqface.Method = "GET";
                reqface.ContentType = "application/json";
                reqface.Timeout = 10000;
                HttpWebResponse responseface = (HttpWebResponse)reqface.GetResponse();
                var strface = new StreamReader(responseface.GetResponseStream()).ReadToEnd();
                _grid.Rows[3].Cells["Status"].Value = Convert.ToInt32(strface);






            }
            catch (Exception )
            {
                // Any failure in the try, whether from the API client, the address parsing or a
                // licence request, marks connection and registration as Error. Values already
                // written to rows 5 and 6 are kept.
                _grid.Rows[4].Cells["Status"].Value = "Error";
                _grid.Rows[4].Cells["Status"].Style.ForeColor = Color.Red;

                _grid.Rows[0].Cells["Status"].Value = "Error";
                _grid.Rows[0].Cells["Status"].Style.ForeColor = Color.Red;

                // Only the front and back licence counts are requested again, so the face licence
                // row stays empty after a failure. Exceptions raised in this block propagate to
                // the caller.
                HttpWebRequest reqfront = (HttpWebRequest)WebRequest.Create(new Uri(LormeDor.iiko.Back.Plugins.Biometric.Settings.SettingsLoader.IikoServerAddress + "resto/api/licence/info?moduleId=36029701"));
                reqfront.Method = "GET";
                reqfront.ContentType = "application/json";
                reqfront.Timeout = 10000;
                HttpWebResponse responsefront = (HttpWebResponse)reqfront.GetResponse();
                var str = new StreamReader(responsefront.GetResponseStream()).ReadToEnd();
                _grid.Rows[1].Cells["Status"].Value = Convert.ToInt32(str);

                HttpWebRequest reqback = (HttpWebRequest)WebRequest.Create(new Uri(LormeDor.iiko.Back.Plugins.Biometric.Settings.SettingsLoader.IikoServerAddress + "resto/api/licence/info?moduleId=36029602"));
                reqback.Method = "GET";
                reqback.ContentType = "application/json";
                reqback.Timeout = 10000;
                HttpWebResponse responseback = (HttpWebResponse)reqback.GetResponse();
                var str2 = new StreamReader(responseback.GetResponseStream()).ReadToEnd();
                _grid.Rows[2].Cells["Status"].Value = Convert.ToInt32(str2);

            }

        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "MonitoringUserControl";
            this.ResumeLayout(false);

        }
    }
}
