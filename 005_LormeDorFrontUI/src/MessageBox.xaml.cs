/*
 * Shows a modal, ownerless, transparent-capable message window with a header and text, closed by
 * its OK button.
 */
using System.Windows;

namespace LormeDor.Front.UI
{
    // <summary>
    // Logique d'interaction pour MessageBox.xaml
    // </summary>
    public partial class MessageBox : Window
    {
        /// <summary>
        /// Builds and shows the window inside the UiDispatcher.DispatcherCallback delegate;
        /// ShowDialog blocks there until OK is pressed.
        /// </summary>
        public static void Show(string message, string header)
        {
            UiDispatcher.DispatcherCallback(delegate
            {
                var window = new MessageBox(message, header){Owner = null};
	            window.ShowDialog();
            });
        }

        public MessageBox(string message, string header)
        {
            InitializeComponent();
	        ShowInTaskbar = false;
            this.AllowsTransparency = true;
            txtMessage.Text = message;
            txtHeader.Text = header;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
