using Resto.Front.Api;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace LormeDor.iiko.Front.Biometric.Helpers
{
    /// <summary>
    /// Types a recognized card number into the point-of-sale window through simulated keystrokes,
    /// retrying until the front reports a screen change.
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// These three values are read once when the type loads, so changed settings apply only
        /// after a restart.
        /// </summary>
        private static readonly bool _cardProblems = Properties.Settings.Default.IfCardProblems;
        private static readonly bool _useAlternativeAuthorizationMethod = Properties.Settings.Default.UseAlternativeAuthorizationMethod;
        private static readonly int _maxAttemptCount = Properties.Settings.Default.CountOfAuthAttempt;

        [DllImport(@"User32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern int SetForegroundWindow(IntPtr point);

        public static void SendCardToFront(string card)
        {
            try
            {
                var isCardRolled = false;
                var currentAttemptCount = 0;

                // The subscription is never disposed, so every call adds another handler that
                // stays alive after the method returns.
                PluginContext.Notifications.ScreenChanged.Subscribe(x =>
                {
                    PluginContext.Log.Info("Handled screen changed!");
                    isCardRolled = true;
                });

                PluginContext.Log.Info("Trying to roll card");

                // A screen change from any cause ends the loop, and with a limit of zero or less
                // no attempt is made at all.
                while (!isCardRolled && currentAttemptCount < _maxAttemptCount)
                {
                    currentAttemptCount++;
                    PluginContext.Log.Info($"Attempt number - {currentAttemptCount}");
                    
                    if (_useAlternativeAuthorizationMethod)
                    {
                        // With the alternative method on, odd attempts use SendKeys and even ones
                        // use the card slide, so attempt 1 is SendKeys and attempt 2 is the slide.
                        if (currentAttemptCount % 2 == 0)
                        {
                            PluginContext.Log.Info("Send with CardSlide");
                            SendCardToFrontWithCardSlide(card);
                        }
                        else
                        {
                            PluginContext.Log.Info("Send with SendKeys");
                            SendCardToFrontWithSendKeys(card);
                        }
                    }
                    else
                    {
                        PluginContext.Log.Info("Send with CardSlide");
                        SendCardToFrontWithCardSlide(card);
                    }

                    // Gives the front time to raise ScreenChanged before the flag is checked
                    // again; blocks the calling thread.
                    Thread.Sleep(1500);
                }

                // This line is also logged when every attempt ran out without a screen change.
                PluginContext.Log.Info($"Card rolled on attempt {currentAttemptCount}");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }

        public static void SendCardToFrontWithCardSlide(string card)
        {
            try
            {
                // Slow mode sends F4, then each character with a 100 ms pause, so a 10-digit card
                // takes over a second.
                if (_cardProblems)
                {
                    PluginContext.Log.Info($"SendCardToFront: IfCardProblems - true, slow sending...");
                    SendKeys.SendWait("{F4}");
                    PluginContext.Log.Info($"Send F4 comlete!");
                    Thread.Sleep(100);

                    var cardChars = card.ToCharArray();

                    foreach (var cardChar in cardChars)
                    {
                        SendKeys.SendWait($"{cardChar}");
                        PluginContext.Log.Info("Send card char comlete!");
                        Thread.Sleep(100);
                    }

                    SendKeys.SendWait("{ENTER}");
                    PluginContext.Log.Info($"Send ENTER comlete!");
                }
                else
                {
                    PluginContext.Log.Info($"SendCardToFront: IfCardProblems - false, fast sending...");
                    SendKeys.SendWait("{F4}");
                    PluginContext.Log.Info($"Send F4 comlete!");
                    SendKeys.SendWait(card);
                    PluginContext.Log.Info("Send card comlete!");
                    SendKeys.SendWait("{ENTER}");
                    PluginContext.Log.Info($"Send ENTER comlete!");
                }

                PluginContext.Log.Info($"SendCardToFront: Card sending completed!");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"SendCardToFront error: {e}");
            }
        }

        public static void SendCardToFrontWithSendKeys(string card)
        {
            try
            {
                // Strips the extension because GetProcessesByName expects a bare process name.
                var processlist = Process.GetProcessesByName(Path.GetFileNameWithoutExtension("iikoFront.Net.exe"));

                if (processlist.Count() > 0)
                {
                    var proc = processlist[0];
                    var main = proc.MainWindowHandle;
                    // Brings the front to the foreground so the keystrokes that follow reach it;
                    // only the first matching process is used.
                    SetForegroundWindow(main);

                    PluginContext.Log.Info("Окно найдено");
                }
                else
                {
                    PluginContext.Log.Warn("Окно не найдено");
                }

                if (_cardProblems)
                    SendKeys.SendWait(';' + card + '?');
                else
                    SendKeys.SendWait(card);

                PluginContext.Log.Info("Карта прокатана");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"SendCardToFrontWithSendKeys error: {e}");
            }
        }
    }
}
