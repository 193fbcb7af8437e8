/*
 * Shows a modal window with a message, an optional countdown and a cancel button. Both a finished
 * countdown and the cancel button mark the window Cancelled and close it through
 * ProgressBar.ClosePopup.
 */
using System.Threading;
using System.Windows;

namespace LormeDor.Front.UI
{
    /// <summary>
    /// Interaction logic for ProgressBarWindow.xaml
    /// </summary>
    internal partial class ProgressBarWindow : Window
    {
        private Timer TimeoutTimer;
        public bool Cancelled;
        private int _timeout = 20;

        public ProgressBarWindow(string message, int? timeout = default(int?))
        {
            if (timeout.HasValue)
            {
                _timeout = timeout.Value;
                // The System.Threading.Timer ticks once per second on a pool thread, so timeout is
                // in seconds: a value of 5 closes the window after about five ticks. Without a
                // timeout no timer exists, and the window stays open until closed.
                TimeoutTimer = new Timer(new TimerCallback(OnTimerTick), this, 1000, 1000);
            }
            this.InitializeComponent();
            this.ShowInTaskbar = false;
            this.AllowsTransparency = true;
            this.txtMessage.Text = message;
            this.SizeChanged += ProgressBarWindow_SizeChanged;
            this.Closed += (s, e) => { if (TimeoutTimer != null) TimeoutTimer.Dispose(); };
        }

        private void OnTimerTick(object sender)
        {
            _timeout--;
            // The check is for exact equality, so a timeout of 0 or less counts down past zero and
            // never closes the window.
            if (_timeout == 0)
            {
                TimeoutTimer.Dispose();
                Cancelled = true;
                ProgressBar.ClosePopup();
            }

        }

        private void ProgressBarWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the window centred in the work area whenever its size changes.
            this.Top = (SystemParameters.WorkArea.Height - this.Height) / 2;
            this.Left = (SystemParameters.WorkArea.Width - this.Width) / 2;
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (TimeoutTimer != null)
            {
                TimeoutTimer.Dispose();
            }
            this.Cancelled = true;
            ProgressBar.ClosePopup();
        }


        private void ProgressSpinner_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
