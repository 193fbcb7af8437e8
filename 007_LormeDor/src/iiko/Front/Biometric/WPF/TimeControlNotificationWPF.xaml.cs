/*
 * Shows the result of a time-control attendance request. The status chooses the message text and
 * background colour, while the caller supplies the title and time. A one-second countdown from the
 * TimeOutTimeControl setting updates the scan prompt and closes the window when it reaches zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using LormeDor.iiko.Front.Biometric.Properties;
using LormeDor.iiko.Front.Biometric.Services;
using Resto.Front.Api;

namespace LormeDor.iiko.Front.Biometric.WPF
{
    /// <summary>
    /// Логика взаимодействия для TimeControlNotificationWPF.xaml
    /// </summary>
    public partial class TimeControlNotificationWPF : Window
    {
        private DispatcherTimer _dispatcherTimer;
        public TimeControlNotificationWPF(string title, string notificationTime, AttendanceRequestStatus status)
        {
            PluginContext.Log.Info($"[TimeControlNotificationWPF] Initializing WPF");
            InitializeComponent();
            var col = Colors.White;
            // Opened is green, Closed is red, and the other listed statuses are white. NotOpened,
            // NotClosed and UnknownError share the same failure text. A status not listed keeps
            // white and leaves Message unchanged.
            switch (status)
            {
                case AttendanceRequestStatus.Opened:
                    Message.Text = Properties.Resources.AttendanceOpen;
                    col = Colors.LimeGreen;
                    break;
                case AttendanceRequestStatus.Closed:
                    Message.Text = Properties.Resources.AttendanceClose;
                    col = Colors.Red;
                    break;
                case AttendanceRequestStatus.AlredyOpened:
                    Message.Text = Properties.Resources.AttendanceAlreadyOpen;
                    col = Colors.White;
                    break;
                case AttendanceRequestStatus.AlredyClosed:
                    Message.Text = Properties.Resources.AttendanceAlreadyClose;
                    col = Colors.White;
                    break;
                case AttendanceRequestStatus.NotOpened:
                    Message.Text = Properties.Resources.CouldnotSendAttendence;
                    col = Colors.White;
                    break;
                case AttendanceRequestStatus.NotClosed:
                    Message.Text = Properties.Resources.CouldnotSendAttendence;
                    col = Colors.White;
                    break;
                case AttendanceRequestStatus.UnknownError:
                    Message.Text = Properties.Resources.CouldnotSendAttendence;
                    col = Colors.White;
                    break;
            }
            Title.Content = title;
            Time.Content = notificationTime;
            // The prompt shows no number until the first tick, one second after opening.
            AdditionalMessage.Content = Properties.Resources.Scan;
            MainBorder.Background = new SolidColorBrush(col);
            var time = TimeSpan.FromSeconds(Properties.Settings.Default.TimeOutTimeControl);
            _dispatcherTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, (e, f) =>
            {
                // "ss" prints only the seconds part, as two digits. With a timeout of 5, the ticks
                // show 05, 04, down to 00, and the window closes on the sixth tick. A timeout of
                // 75 would first show 15.
                AdditionalMessage.Content = Properties.Resources.Scan + " " + time.ToString(@"ss");
                if (time == TimeSpan.Zero)
                {
                    _dispatcherTimer.Stop();
                    this.Close();
                    PluginContext.Log.Info($"[TimeControlNotificationWPF] WPF closed");
                }
                time = time.Add(TimeSpan.FromSeconds(-1));
            }, Application.Current.Dispatcher);
            _dispatcherTimer.Start();
        }
    }
}
