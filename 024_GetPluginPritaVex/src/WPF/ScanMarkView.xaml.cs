/*
 * Code-behind for the scan window. It creates its own view model and uses it as the DataContext.
 * It forces focus when the window loads so that scanner keystrokes reach it, and passes each text
 * input to the view model.
 */
using System.Windows;
using System.Windows.Input;

namespace Get.Plugin.PritaVex.WPF
{
    public partial class ScanMarkView
    {
        private readonly ScanMarkViewModel viewModel;
        
        public ScanMarkView()
        {
            InitializeComponent();
            
            viewModel = new ScanMarkViewModel();
            
            DataContext = viewModel;

            // Focus is set on Loaded, when the window has a handle that WindowsHelper can pass to
            // the system.
            Loaded += OnLoaded;
        }
        
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowsHelper.SetFocusToWindow(this);
        }
        
        /// <summary>
        /// Each text input, one character or a carriage return, is passed on without change.
        /// </summary>
        private void ScanMark_TextInput(object sender, TextCompositionEventArgs e)
        {
            viewModel.HandleKeyPress(e.Text);
        }
    }
}
