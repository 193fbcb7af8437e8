/*
 * Shows a message in a window that binds to itself and closes when its OK button is clicked.
 */
using System.Windows;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpf
{
    public partial class NotificationWindow
    {
        public string Message { get; set; }

        public NotificationWindow(string message)
        {
            InitializeComponent();
            // Makes this window the binding source for the XAML's bindings.
            DataContext = this;
            Message = message;
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
