using System.Windows.Controls;

namespace LormeDor.Front.UI
{
    /// <summary>
    /// Interaction logic for Spinner.xaml.
    /// </summary>
    internal partial class ProgressSpinner : UserControl
    {
        /// <summary>
        /// Builds an instance of the ProgressSpinner class.
        /// </summary>
        public ProgressSpinner()
        {
            // The rotation starts from the Loaded trigger in Spinner.xaml; no code drives it.
            this.InitializeComponent();
        }
    }
}
