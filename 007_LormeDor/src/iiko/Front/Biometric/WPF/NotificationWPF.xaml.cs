/*
 * Shows a notification window with a title, a message and an extra line on an orange-red
 * background, and closes it on its own through a one-second DispatcherTimer on the application
 * dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Resto.Front.Api;

namespace LormeDor.iiko.Front.Biometric.WPF
{
	/// <summary>
	/// Логика взаимодействия для NotificationWPF.xaml
	/// </summary>
	public partial class NotificationWPF : Window
    {
        private DispatcherTimer _dispatcherTimer;
        public NotificationWPF(string title, string message, string additionalMessage)
        {
            PluginContext.Log.Info($"[TimeControlNotificationWPF] Initializing WPF");
            InitializeComponent();
            Title.Content = title;
            Message.Text = message;
            AdditionalMessage.Content = additionalMessage;
            MainBorder.Background = new SolidColorBrush(Colors.OrangeRed);
            var time = TimeSpan.FromSeconds(10);
            _dispatcherTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, (e, f) =>
            {
                // The zero check comes before the decrement, so starting from 10 the window closes
                // on the eleventh tick, about 11 seconds after it opens.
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
