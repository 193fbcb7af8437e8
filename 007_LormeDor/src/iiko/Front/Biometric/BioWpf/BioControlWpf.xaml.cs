/*
 * Shows a window where an iiko user picks one of ten fingers, enrolls it on the ZKFPEngX scanner
 * control, and registers the employee and the fingerprint template on the biometric server. A
 * finger button click stores the chosen index in _buttonNumber. Each capture handled by DoCapture
 * draws the scanned image and counts presses. After the third press, DataBaseSend creates the
 * server employee if nobody holds the user's card, then posts the template for the server employee
 * whose ExtId is the user's id. GreenButton then marks that finger done and clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using LormeDor.Biometric.ApiClient;
using LormeDor.Biometric.ApiClient.Models;
using LormeDor.iiko.Front.Biometric.Settings;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;

namespace LormeDor.iiko.Front.Biometric.BioWpf
{
    /// <summary>
    /// Логика взаимодействия для BioControlWpf.xaml
    /// </summary>
    public partial class BioControlWpf : Window
    {
        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        public static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Number of presses needed to finish one finger's enrollment; DoCapture counts
        /// RegisterCount against it.
        /// </summary>
        private const int REGISTER_FINGER_COUNT = 3;
        private const int MESSAGE_CAPTURED_OK = 1030;
        public bool CloseWpf = false;
        private static ApiClient _apiClient;
        /// <summary>
        /// Index 0 to 9 of the selected finger, or -1 when none is selected; set by ChengeVisible
        /// and reset by GreenButton.
        /// </summary>
        private int _buttonNumber = -1;
        private ZKFPEngXControl.ZKFPEngX _ZK = null;
        private string _guidOrganization;
        /// <summary>
        /// True while a round of presses is in progress; RegisterCount holds the presses made so
        /// far in that round.
        /// </summary>
        private bool IsRegister = false;
        private int RegisterCount = 0;
        public IUser UserIiko;
        private List<Image> images;
        private int _zkDBHandle;


        private static User dialog { get; set; }
        /// <summary>
        /// Raised by one after each finished enrollment.
        /// </summary>
        private int iFid = 1;
        /// <summary>
        /// Raw image bytes of the latest capture.
        /// </summary>
        private byte[] FPBuffer;


        /// <summary>
        /// Reads the host restaurant's department id, keeps the user and keeps the window above
        /// other windows. It hides every selection image and every green done marker, so no finger
        /// starts chosen or enrolled. The images list must follow the buttons' TabIndex values 1 to
        /// 10, because ChengeVisible maps TabIndex n to images[n - 1].
        /// </summary>
        public BioControlWpf(IUser userIiko)
        {
            InitializeComponent();
            InitScaner();
            _guidOrganization = PluginContext.Operations.GetHostRestaurant().DepartmentId.ToString();
            UserIiko = userIiko;
            Topmost = true;
            images = new List<Image>() { Finger1, Finger2, Finger3, Finger4, Finger5, Finger6, Finger7, Finger8, Finger9, Finger10 };
            for (int f = 0; f < images.Count; f++)
            {
                images[f].Visibility = Visibility.Hidden;
            }

            Finger1Green.Visibility =
            Finger2Green.Visibility =
            Finger3Green.Visibility =
            Finger4Green.Visibility =
            Finger5Green.Visibility =
            Finger6Green.Visibility =
            Finger7Green.Visibility =
            Finger8Green.Visibility =
            Finger9Green.Visibility =
            Finger10Green.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Handles one scanner capture. It reads that capture's template as a string, copies the
        /// raw image into FPBuffer, turns it into a bitmap through BitmapFormat.GetBitmap and shows
        /// it stretched in PictureBoxFinger. Any exception is logged and the capture is dropped; if
        /// the failure comes before the counting step, the press count stays unchanged.
        /// </summary>
        private void DoCapture(bool ActionResult, object ATemplate)
        {
            try
            {
                int size = _ZK.GetHashCode();
                string templateAsString = _ZK.GetTemplateAsString();

                var imageHeight = _ZK.ImageHeight;
                var ImageWidth = _ZK.ImageWidth;
                var AImage = new object();
                _ZK.GetFingerImage(ref AImage);
                FPBuffer = (byte[])AImage;

                var ms = new MemoryStream();
                BitmapFormat.GetBitmap(FPBuffer, ImageWidth, imageHeight, ref ms);
                var bmp = new System.Drawing.Bitmap(ms);


                PictureBoxFinger.SizeMode = PictureBoxSizeMode.StretchImage;
                PictureBoxFinger.Image = bmp;

                // Enroll starts a round only when none is running, so calling it on every capture
                // while a finger is selected does not reset the count. With no finger selected,
                // captures are only displayed.
                if (_buttonNumber != -1) Enroll();


                if (IsRegister)
                {
                    RegisterCount++;
                    // Example: the first capture after choosing a finger sets RegisterCount to 0
                    // and then 1, showing 2 presses left. The second capture shows 1 left, and the
                    // third reaches 3 and completes the round. Only the third capture's template
                    // is sent.
                    if (RegisterCount >= REGISTER_FINGER_COUNT)
                    {
                        RegisterCount = 0;
                        iFid++;
                        Info.Text = Properties.Resources.EnrollSuc;
                        PluginContext.Log.Info("enroll success");

                        Button1.Visibility = Visibility.Visible;
                        Button2.Visibility = Visibility.Visible;
                        Button3.Visibility = Visibility.Visible;
                        Button4.Visibility = Visibility.Visible;
                        Button5.Visibility = Visibility.Visible;
                        Button6.Visibility = Visibility.Visible;
                        Button7.Visibility = Visibility.Visible;
                        Button8.Visibility = Visibility.Visible;
                        Button9.Visibility = Visibility.Visible;
                        Button10.Visibility = Visibility.Visible;
                        
                        // Buttons come back before the send so another finger can be picked. If
                        // the server returns no employee with the user's id, GreenButton is never
                        // reached and _buttonNumber stays set, so the next capture starts a new
                        // round for the same finger.
                        DataBaseSend(templateAsString, _buttonNumber);
                        IsRegister = false;
                    }
                    else
                    {
                        Info.Text = $"{Properties.Resources.Press1} {REGISTER_FINGER_COUNT - RegisterCount} {Properties.Resources.Press2}";
                        PluginContext.Log.Info($"You need to press the {REGISTER_FINGER_COUNT - RegisterCount} times fingerprint");


                        // Buttons stay hidden during a round, so the selected finger cannot change
                        // between the presses of one enrollment.
                        Button1.Visibility = Visibility.Hidden;
                        Button2.Visibility = Visibility.Hidden;
                        Button3.Visibility = Visibility.Hidden;
                        Button4.Visibility = Visibility.Hidden;
                        Button5.Visibility = Visibility.Hidden;
                        Button6.Visibility = Visibility.Hidden;
                        Button7.Visibility = Visibility.Hidden;
                        Button8.Visibility = Visibility.Hidden;
                        Button9.Visibility = Visibility.Hidden;
                        Button10.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Error {e}");
            }
        }

        /// <summary>
        /// Returns the public CloseWpf flag as whoever holds the window has set it.
        /// </summary>
        public bool CloseWpfForm()
        {
            return CloseWpf;
        }

        /// <summary>
        /// Click handler shared by the finger buttons. It hides every selection image, shows the
        /// one at the button's TabIndex minus one and stores that index in _buttonNumber. A
        /// TabIndex outside 1 to 10 hides all images and keeps the previous _buttonNumber.
        /// </summary>
        private void ChengeVisible(object sender, RoutedEventArgs e)
        {
            var btn = (Button)e.OriginalSource;

            for (int f = 0; f < images.Count; f++)
            {
                images[f].Visibility = Visibility.Hidden;
                if (btn.TabIndex == f+1)
                {
                    images[f].Visibility = Visibility.Visible;
                    _buttonNumber = f;
                }
            }
        }

        //Регистрация
        private void Enroll()
        {
            // Starting only when idle keeps later captures from resetting a running round to zero.
            if (!IsRegister)
            {
                IsRegister = true;
                RegisterCount = 0;
                Info.Text = $"{Properties.Resources.Press3}";
            }
        }

        /// <summary>
        /// Needs a template and a selected finger (0 to 9); otherwise nothing is sent. A fresh
        /// ApiClient is built from the saved settings on each call and stored in the static field.
        /// The first phase makes sure an employee exists on the server, and the second attaches the
        /// fingerprint to it.
        /// </summary>
        private void DataBaseSend(string finger, int fingerNumber)
        {
            if ((finger != null) && fingerNumber != -1)
            {
                List<Employee> checkCard;
                try
                {
                    var bioUrl = new Uri(SettingsLoader.ServerAddress);
                    _apiClient = new ApiClient(bioUrl, 10000, SettingsLoader.Login,
                        SettingsLoader.Pas);

                    var guidOrgUnit = PluginContext.Operations.GetHostRestaurant().DepartmentId;
                    var guidEmployee = UserIiko.Id;


                    var organizations = _apiClient.GetOrganization();
                    var zones = _apiClient.GetZone();
                    // Only organizations whose ExtId equals the configured GuidOrg are used, and
                    // within each one every zone that belongs to it. The employee and unit lists
                    // are fetched again for each such zone.
                    foreach (var org in organizations)
                    {
                        if (SettingsLoader.GuidOrg == org.ExtId)
                        {
                            foreach (var zon in zones)
                                if (org.Id == zon.Org)
                                {
                                    var employees = _apiClient.GetEmployee();
                                    var sameCardEmployee = employees.FirstOrDefault(ch => ch.Card == UserIiko.Card);
                                    PluginContext.Log.Info($"check {sameCardEmployee}");
                                    var orgUnit = _apiClient.GetOrgUnit();
                                    var orgUnitOfOrg = orgUnit.FirstOrDefault(x => x.Org == org.Id);

                                    // An employee is created only when no server employee has the
                                    // user's card. It gets the iiko user id as ExtId, the
                                    // department id as DefaultUnitId and access to the current
                                    // zone. It is also allowed the organization's first unit, or
                                    // the fixed unit id 20 when the organization has none. In that
                                    // case a unit keyed by the department id and titled after the
                                    // organization is posted as well.
                                    if (sameCardEmployee == null)
                                    {
                                        if (orgUnitOfOrg != null)
                                        {


                                            var allowedZones = new List<int> { zon.Id };
                                            var allowedUnits = new List<int> { orgUnitOfOrg.Id };
                                            var employee = new Employee
                                            {
                                                Card = UserIiko.Card,
                                                ExtId = guidEmployee,
                                                DefaultUnitId = guidOrgUnit,
                                                Org = org.Id,
                                                AllowedUnits = allowedUnits, //List<int>
                                                AllowedZones = allowedZones //List<int>
                                            };
                                            _apiClient.TryPostEmployee(employee);
                                            PluginContext.Log.Info($"Send employee {employee}");
                                        }
                                        else
                                        {
                                            var allowedZones = new List<int> { zon.Id };
                                            var allowedUnits = new List<int> { 20 };
                                            var employee = new Employee
                                            {
                                                Card = UserIiko.Card,
                                                ExtId = guidEmployee,
                                                DefaultUnitId = guidOrgUnit,
                                                Org = org.Id,
                                                AllowedUnits = allowedUnits, //List<int>
                                                AllowedZones = allowedZones //List<int>
                                            };
                                            _apiClient.TryPostEmployee(employee);
                                            PluginContext.Log.Info($"Send employee {employee}");
                                            var newOrgUnit = new OrgUnit
                                            {
                                                ExtKey = guidOrgUnit,
                                                Org = org.Id,
                                                Title = org.Title,
                                            };
                                            _apiClient.TryPostOrgUnit(newOrgUnit);
                                        }
                                    }
                                }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures in the setup phase are shown to the user, and the method still goes
                    // on to the fingerprint phase.
                    MessageBox.Show($"{e}\n\n");
                }

                // This fetch is outside the try, so its failures go up to DoCapture's catch and
                // are only logged. Matching here is by ExtId equal to the iiko user id, not by
                // card. Every match gets the template, with the finger index as Number.
                checkCard = _apiClient.GetEmployee();
                foreach (var serverEmployee in checkCard)
                {
                    var userId = UserIiko.Id;
                    if (serverEmployee.ExtId == userId)
                    {
                        var id = serverEmployee.Id;
                        var fingerprintModel = new FingerprintModel
                        {
                            Number = fingerNumber, Fingerprint = finger, Owner = id,
                        };
                        _apiClient.TryPostFingerprint(fingerprintModel);
                        PluginContext.Log.Info($" Send fingerprints {fingerprintModel}");
                        GreenButton(fingerNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Marks finger index 0 to 9 as enrolled. It shows the green marker and hides the selection
        /// image and button, so that finger cannot be picked again. It also resets _buttonNumber,
        /// so later captures only display images. Any other index changes nothing.
        /// </summary>
        public void GreenButton(int fingerNumber)
        {
            switch (fingerNumber)
            {
                case 0:
                    Finger1Green.Visibility = Visibility.Visible;
                    Finger1.Visibility = Visibility.Hidden;
                    Button1.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 1:
                    Finger2Green.Visibility = Visibility.Visible;
                    Finger2.Visibility = Visibility.Hidden;
                    Button2.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 2:
                    Finger3.Visibility = Visibility.Hidden;
                    Finger3Green.Visibility = Visibility.Visible;
                    Button3.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 3:
                    Finger4.Visibility = Visibility.Hidden;
                    Finger4Green.Visibility = Visibility.Visible;
                    Button4.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 4:
                    Finger5.Visibility = Visibility.Hidden;
                    Finger5Green.Visibility = Visibility.Visible;
                    Button5.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 5:
                    Finger6.Visibility = Visibility.Hidden;
                    Finger6Green.Visibility = Visibility.Visible;
                    Button6.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 6:
                    Finger7.Visibility = Visibility.Hidden;
                    Finger7Green.Visibility = Visibility.Visible;
                    Button7.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 7:
                    Finger8.Visibility = Visibility.Hidden;
                    Finger8Green.Visibility = Visibility.Visible;
                    Button8.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 8:
                    Finger9.Visibility = Visibility.Hidden;
                    Finger9Green.Visibility = Visibility.Visible;
                    Button9.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 9:
                    Finger10.Visibility = Visibility.Hidden;
                    Finger10Green.Visibility = Visibility.Visible;
                    Button10.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
            }
        }

        /// <summary>
        /// Opens the User window for this user without blocking and keeps it in the static dialog
        /// property, replacing any earlier one.
        /// </summary>
        private void ShowUserDialog()
        {
            dialog = new User(UserIiko);
            dialog.Show();
        }
    }
}
