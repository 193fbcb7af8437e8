/*
 * Logs an identified employee into the iiko Front by typing their card number into it as
 * keystrokes, and keeps retrying until the front reports a screen change. OnCardRolled is the
 * entry point. It checks the plugin settings and, in multi-control mode, consults the per-role
 * mode map from SettingsLoaderMods. It then alternates between two keystroke senders and reports a
 * success or fraud event to BiometricApiClient. The _alredyInUse flag is shared across calls, so a
 * card roll that arrives while another is running is dropped instead of mixing its keystrokes with
 * the first.
 */
using Resto.Front.Api;
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using LormeDor.iiko.Front.Biometric.Properties;
using LormeDor.Biometric.ApiClient.Models;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace LormeDor.iiko.Front.Biometric.Services
{
    public class FrontAuthSevice : IDisposable
    {
        /// <summary>
        /// Chosen once in the constructor and used only to tag the events sent to the biometric
        /// API. It does not follow later changes to the settings.
        /// </summary>
        private BiometricType _biometricType;
        /// <summary>
        /// Set for the length of one OnCardRolled run and cleared in its finally block. A call that
        /// finds it set logs a warning and returns without typing anything.
        /// </summary>
        private bool _alredyInUse;

        #region ForSetFrontInTopLayer

        /// <summary>
        /// Used to bring the front's main window forward before SendKeys types into it, because
        /// SendKeys delivers input to whichever window has focus.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern int SetForegroundWindow(IntPtr point);

        #endregion

        public FrontAuthSevice()
        {
            _alredyInUse = false;

            // Face scanner is chosen if either face-scanner setting is on, main or time-control.
            // Any other configuration is reported as fingerprint.
            _biometricType = Properties.Settings.Default.FaceScannerTimeControl || Properties.Settings.Default.FaceScannerMain
                ? BiometricType.FaceScanner
                : BiometricType.Fingerprint;

            PluginContext.Log.Info($"[FrontAuthSevice] Started with biometric type {_biometricType}");
        }

        public void OnCardRolled(Employee employee, BiometricType biometricType)
        {
            // With none of these three modes enabled the call does nothing: no keystrokes and no
            // event.
            if (Properties.Settings.Default.FaceScannerMain || Properties.Settings.Default.FingerMain || Properties.Settings.Default.MultiСontrol)
            {
                if (_alredyInUse)
                {
                    PluginContext.Log.Warn("[FrontAuthSevice:OnCardRolled] Alredy in use!");
                    return;
                }

                if (Properties.Settings.Default.MultiСontrol)
                {
                    PluginContext.Log.Error($"[FrontAuthSevice:OnCardRolled] Multicontrol mode activated");
                    // The front user is looked up by the employee's ExtId, while the log lines
                    // below print employee.Id.
                    var user = PluginContext.Operations.GetUserById(employee.ExtId);
                    if (user is null)
                    {
                        PluginContext.Log.Error($"[FrontAuthSevice:OnCardRolled] Failed to get user in front api with id {employee.Id}");
                        return;
                    }
                    var userRoles = PluginContext.Operations.GetUserRoles(user);
                    if (userRoles is null || userRoles.Count == 0)
                    {
                        PluginContext.Log.Error($"[FrontAuthSevice:OnCardRolled] Failed to get user roles in front api for user with id {employee.Id}");
                        return;
                    }
                    // Roles are checked in the order the front returns them, and the first role
                    // with a known mode decides: TimeControl stops the login and Main lets it
                    // proceed. If no role maps to either mode, the loop ends and the login still
                    // goes ahead. For example, roles [ACS, Cashier] with Cashier mapped to
                    // TimeControl return here, while with Cashier unmapped the login runs.
                    foreach (var userRole in userRoles)
                    {
                        if (userRole.Name == "ACS") continue;
                        Settings.SettingsLoaderMods.ModsForPositions.TryGetValue(userRole.Name,out var modename);
                        if (modename == "TimeControl") {
                            PluginContext.Log.Info($"[FrontAuthSevice:OnCardRolled] It is not possible to use FrontAuth, the TimeControl mode is set for the employee {user.Name}");
                            return;
                        }
                        if (modename == "Main")
                        {
                            PluginContext.Log.Info($"[FrontAuthSevice:OnCardRolled] Main mode is set for the employee {user.Name}");
                            break;
                        }
                    }

                }


                // Set only after the multi-control checks, so an early return there leaves the
                // flag clear.
                _alredyInUse = true;
                var isCardRolled = false;
                var attemptCounter = 0;

                // Any screen change in the front, whatever caused it, is taken as proof that the
                // card was accepted. The handler only writes the captured local, which the polling
                // loop below reads.
                var cardRollSubscription = PluginContext.Notifications.ScreenChanged.Subscribe(x => {
                    PluginContext.Log.Info($"[FrontAuthSevice:OnCardRolled] Handled screen changed!");
                    isCardRolled = true;
                });

                try
                {

                    // Each pass types the card once and then waits 1.5 s for the front to react.
                    // On failure the call therefore blocks for at least CountOfAuthAttempt × 1.5
                    // s, e.g. 4.5 s with 3 attempts. A count of zero or less skips the loop and
                    // goes straight to the failure path.
                    while (!isCardRolled && attemptCounter < Properties.Settings.Default.CountOfAuthAttempt)
                    {
                        attemptCounter++;
                        PluginContext.Log.Info($"[FrontAuthSevice:OnCardRolled] Attempt number - {attemptCounter}");

                        if (Properties.Settings.Default.UseAlternativeAuthorizationMethod)
                        {
                            // In alternative mode, odd attempts use the window-focusing SendKeys
                            // path and even attempts use the F4 card-slide path: attempt 1 is
                            // SendKeys, 2 is CardSlide, 3 is SendKeys.
                            if (attemptCounter % 2 == 0)
                            {
                                SendCardToFrontWithCardSlide(employee);
                            }
                            else
                            {
                                SendCardToFrontWithSendKeys(employee.Card);
                            }
                        }
                        else
                        {
                            SendCardToFrontWithCardSlide(employee);
                        }

                        System.Threading.Thread.Sleep(1500);
                    }

                    // Thrown into the catch below, so running out of attempts is reported the same
                    // way as any other failure.
                    if (!isCardRolled)
                        throw new Exception($"Failed to roll the card using {attemptCounter} attempts");

                    BiometricApiClient.Instance.SendEvent(employee.Id, BiometricEventType.Success, _biometricType);

                    PluginContext.Log.Info($"[FrontAuthSevice:OnCardRolled] Card rolled on attempt {attemptCounter}");
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"[FrontAuthSevice:OnCardRolled] Error: {ex}");

                    // Every exception in the try block ends here, including one from the senders
                    // or from the success report itself, and each is reported as a fraud event.
                    BiometricApiClient.Instance.SendEvent(employee.Id, BiometricEventType.Fraud, _biometricType);
                }
                finally
                {
                    // Runs on every path, so the screen-change handler is removed and the next
                    // card roll is accepted.
                    cardRollSubscription.Dispose();
                    _alredyInUse = false;
                }
            }
        }

        /// <summary>
        /// Types F4, the card number and Enter into whichever window has focus, without bringing
        /// the front forward first. SendKeys treats characters such as +, ^, %, ~, parentheses and
        /// braces as key codes, so a card number containing them would not arrive literally.
        /// </summary>
        private void SendCardToFrontWithCardSlide(Employee employee)
        {
            PluginContext.Log.Info("[FrontAuthSevice]: Send with CardSlide");
            if (Properties.Settings.Default.IfCardProblems)
            {
                PluginContext.Log.Info("[FrontAuthSevice]: IfCardProblems - true, slow sending...");
                SendKeys.SendWait("{F4}");
                PluginContext.Log.Info("[FrontAuthSevice]: Send F4 comlete!");
                System.Threading.Thread.Sleep(100);
                // Slow mode sends one character at a time with 100 ms pauses. For example, a
                // 10-character card takes about 1.1 s, counting the pause after F4.
                char[] separetedChars = employee.Card.ToCharArray();
                foreach (char separetedChar in separetedChars)
                {
                    SendKeys.SendWait(separetedChar.ToString());
                    PluginContext.Log.Info("[FrontAuthSevice]: Send card char comlete!");
                    System.Threading.Thread.Sleep(100);
                }
                SendKeys.SendWait("{ENTER}");
                PluginContext.Log.Info("[FrontAuthSevice]: Send ENTER comlete!");
            }
            else
            {
                PluginContext.Log.Info("[FrontAuthSevice]: IfCardProblems - false, fast sending...");
                SendKeys.SendWait("{F4}");
                PluginContext.Log.Info("[FrontAuthSevice]: Send F4 comlete!");
                SendKeys.SendWait(employee.Card);
                PluginContext.Log.Info("[FrontAuthSevice]: Send card comlete!");
                SendKeys.SendWait("{ENTER}");
                PluginContext.Log.Info("[FrontAuthSevice]: Send ENTER comlete!");
            }
            PluginContext.Log.Info("[FrontAuthSevice]: Card rolled with CardSlide");
        }

        /// <summary>
        /// Unlike the card-slide path, this one focuses the front window first and sends only the
        /// card text, with no F4 and no Enter.
        /// </summary>
        private void SendCardToFrontWithSendKeys(string card)
        {
            PluginContext.Log.Info("[FrontAuthSevice]: Send with SendKeys");

            // GetFileNameWithoutExtension turns the name into iikoFront.Net, the form
            // GetProcessesByName expects. Only the first matching process is focused, and when
            // none is found the keys are still sent to whatever window is current.
            Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension("iikoFront.Net.exe"));
            if (processes.Count() > 0)
            {
                Process current = processes[0];
                IntPtr handle = current.MainWindowHandle;
                SetForegroundWindow(handle);
                PluginContext.Log.Info("[FrontAuthSevice] iikoFront.Net.exe was foud");
            }
            else
            {
                PluginContext.Log.Warn("[FrontAuthSevice] iikoFront.Net.exe was not found!");
            }

            // With IfCardProblems on, the card is sent wrapped as ;card? instead of bare.
            if (Properties.Settings.Default.IfCardProblems) SendKeys.SendWait($";{card}?");
            else SendKeys.SendWait($"{card}");
            PluginContext.Log.Info("[FrontAuthSevice] Card rolled with SendKeys");
        }

        /// <summary>
        /// Holds no resources; disposing only writes a log line.
        /// </summary>
        public void Dispose()
        {
            PluginContext.Log.Info("[FrontAuthSevice] Disposed");
        }
    }
}
