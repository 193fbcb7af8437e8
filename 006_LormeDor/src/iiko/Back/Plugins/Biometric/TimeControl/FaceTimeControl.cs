/*
 * A WPF window that builds its markup-defined content when constructed and closes itself from a
 * routed event handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace LormeDor.iiko.Back.Plugins.Biometric.TimeControl
{
    public partial class FaceTimeControl : Window
    {
        public FaceTimeControl(string name)
        {
            // Must run before any other constructor code touches elements declared in the window's
            // markup.
            InitializeComponent();
        }

        private void Close_Btn(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
