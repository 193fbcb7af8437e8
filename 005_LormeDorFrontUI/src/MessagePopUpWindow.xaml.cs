/*
 * Window showing a header and message text, with an OK handler that only closes it; it keeps no
 * result.
 */
using System.Windows;

namespace LormeDor.Front.UI
{
    /// <summary>
    /// Interaction logic for MessagePopUpWindow.xaml
    /// </summary>
    internal partial class MessagePopUpWindow : Window
    {
        public MessagePopUpWindow(string message, string header)
        {
            InitializeComponent();
            ShowInTaskbar = false;
            txtMessage.Text = message;
            txtHeader.Text = header;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
