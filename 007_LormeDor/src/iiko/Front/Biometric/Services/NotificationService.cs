/*
 * Shows biometric messages to the front user. Depending on the UseWpfNotifications setting, it
 * uses either a modal WPF window created on the UI dispatcher or a front warning, notification or
 * error message. It is reached through a lazily created shared instance, and each method catches
 * and logs exceptions raised inside it instead of passing them to the caller.
 */
using LormeDor.Front.UI;
using LormeDor.iiko.Front.Biometric.Properties;
using LormeDor.iiko.Front.Biometric.WPF;
using Resto.Front.Api;
using System;
using System.Windows;

namespace LormeDor.iiko.Front.Biometric.Services
{
    public class NotificationService : IDisposable
    {
        /// <summary>
        /// Created on first access to Instance and cleared by Dispose, so a later access builds a
        /// fresh instance. The constructor is public, so other instances can also exist.
        /// </summary>
        private static NotificationService _instance;
        public static NotificationService Instance
        {
            get {
                if (_instance == null) _instance = new NotificationService();
                return _instance;
            }
        }

        public NotificationService()
        {
            PluginContext.Log.Info($"[NotificationService] Started");
        }

        public void FingerprintNotRecognizedNotification()
        {
            try
            {
                // The resource strings are read on the calling thread and captured, and the window
                // is built inside the dispatcher callback, because WPF windows must be created on
                // the UI thread.
                if (Properties.Settings.Default.UseWpfNotifications)
                {
                    var title = Resources.Fingerprint;
                    var message = Resources.NotRecognized;
                    var additionalMessage = Resources.TryAgain;
                    UiDispatcher.DispatcherCallback(() =>
                    {
                        var word = new NotificationWPF(title, message, additionalMessage)
                        {
                            AllowsTransparency = true
                        };
                        // Topmost with no owner keeps the window above the front. ShowDialog makes
                        // it modal, so the dispatched callback does not return until the user
                        // closes the window.
                        word.Topmost = true;
                        word.Owner = null;
                        word.ShowDialog();
                    });
                }
                else
                {
                    // The non-WPF path shows a single warning that joins the two resource texts
                    // and leaves out the try-again line.
                    PluginContext.Operations.AddWarningMessage(
                        $"{Resources.Fingerprint} {Resources.NotRecognized}",
                         "Biometric");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[NotificationService:FingerprintNotRecognizedNotification] Error: {ex}");
            }
        }

        /// <summary>
        /// The date is passed only to the WPF window; the plain-message path shows just the status
        /// text and the user name.
        /// </summary>
        public void TimeControlNotification(AttendanceRequestStatus status, string userName, string date)
        {
            try
            {
                PluginContext.Log.Info($"[NotificationService:TimeControlNotification] Sending notification...");
                if (Properties.Settings.Default.UseWpfNotifications)
                {
                    UiDispatcher.DispatcherCallback(() =>
                    {
                        var word = new TimeControlNotificationWPF(userName, date, status)
                        {
                            AllowsTransparency = true
                        };
                        word.Topmost = true;
                        word.Owner = null;
                        word.ShowDialog();
                    });
                }
                else
                {
                    // Opened and Closed give notifications, and the already-opened and
                    // already-closed cases give warnings. NotOpened, NotClosed and UnknownError
                    // all give the same error text. Any other status value shows nothing but still
                    // logs that the notification was sent.
                    switch (status)
                    {
                        case AttendanceRequestStatus.Opened:
                            PluginContext.Operations.AddNotificationMessage(
                                $"{Resources.AttendanceOpen} {userName}",
                                "Biometric");
                            break;
                        case AttendanceRequestStatus.Closed:
                            PluginContext.Operations.AddNotificationMessage(
                                $"{Resources.AttendanceClose} {userName}",
                                "Biometric");
                            break;
                        case AttendanceRequestStatus.AlredyOpened:
                            PluginContext.Operations.AddWarningMessage(
                                $"{Resources.AttendanceAlreadyOpen} {userName}",
                                 "Biometric");
                            break;
                        case AttendanceRequestStatus.AlredyClosed:
                            PluginContext.Operations.AddWarningMessage(
                                $"{Resources.AttendanceAlreadyClose} {userName}",
                                 "Biometric");
                            break;
                        case AttendanceRequestStatus.NotOpened:
                            PluginContext.Operations.AddErrorMessage(
                                $"{Resources.CouldnotSendAttendence} {userName}",
                                 "Biometric");
                            break;
                        case AttendanceRequestStatus.NotClosed:
                            PluginContext.Operations.AddErrorMessage(
                                $"{Resources.CouldnotSendAttendence} {userName}",
                                 "Biometric");
                            break;
                        case AttendanceRequestStatus.UnknownError:
                            PluginContext.Operations.AddErrorMessage(
                                $"{Resources.CouldnotSendAttendence} {userName}",
                                 "Biometric");
                            break;
                    }
                }
                PluginContext.Log.Info($"[NotificationService:TimeControlNotification] Notification sent");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[NotificationService:TimeControlNotification] Error: {ex}");
            }
        }

        public void Dispose()
        {
            // Clearing the static field lets Instance create a new service the next time it is
            // read.
            _instance = null;
            PluginContext.Log.Info($"[NotificationService] Disposed");
        }
    }
}
