/*
 * Shows a modal yes/no prompt whose InputResult is true only after the OK button. The cancel
 * button, or closing the window any other way, leaves it false, because the property starts out
 * false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace LormeDor.Front.UI
{
    /// <summary>
    /// Interaction logic for YesNoPopUpWindow.xaml
    /// </summary>
    internal partial class YesNoPopUpWindow : Window
    {
        public bool InputResult { get; private set; } = false;

        public YesNoPopUpWindow(string message, string header = null)
        {
            this.InitializeComponent();
            this.ShowInTaskbar = false;
            this.txtMessage.Text = message;
            this.txtHeader.Text = header;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            InputResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            InputResult = false;
            Close();
        }
    }
}
