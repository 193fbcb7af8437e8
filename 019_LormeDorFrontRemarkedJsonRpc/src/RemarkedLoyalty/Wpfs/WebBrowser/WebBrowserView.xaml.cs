/*
 * Shows a given HTML string in a WebView2 window. The view passes the HTML and title to
 * WebBrowserViewModel, which sets the default window size from CustomWindowSettings. Once the
 * WebView2 control has loaded, the view runs the model's InitializeWebViewCommand with that
 * control. The command creates a WebView2 environment, attaches it to the control, and navigates
 * to the stored HTML.
 */
using System.Windows;
using System.Windows.Input;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpf;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs.Certificates.ViewAbstractions;
using Microsoft.Web.WebView2.Core;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs.WebBrowser
{
    public partial class WebBrowserView : Window
    {
        public WebBrowserView(string htmlContent, string title)
        {
            InitializeComponent();
            var viewModel = new WebBrowserViewModel(htmlContent, title);

            DataContext = viewModel;

        }

        /// <summary>
        /// Passes the loaded control as the command parameter, which InitializeWebView requires; if
        /// the DataContext is not a WebBrowserViewModel, nothing runs.
        /// </summary>
        private void WebView2_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as WebBrowserViewModel;

            viewModel?.InitializeWebViewCommand.Execute(sender);
        }
    }

    public class WebBrowserViewModel : IBaseViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        private double _windowHeight;
        private double _windowWidth;
        /// <summary>
        /// Set only after EnsureCoreWebView2Async completes and then used for navigation.
        /// </summary>
        private CoreWebView2 _core;
        private string _htmlContent;

        public string HtmlContent
        {
            get => _htmlContent;
            set
            {
                if (_htmlContent != value)
                {
                    _htmlContent = value;
                    OnPropertyChanged(nameof(HtmlContent));
                }
            }
        }

        public double WindowHeight
        {
            get => _windowHeight;
            // Each of these setters notifies bindings only when the value differs from the current
            // one.
            set
            {
                if (_windowHeight != value)
                {
                    _windowHeight = value;
                    OnPropertyChanged(nameof(WindowHeight));
                }
            }
        }

        public double WindowWidth
        {
            get => _windowWidth;
            set
            {
                if (_windowWidth != value)
                {
                    _windowWidth = value;
                    OnPropertyChanged(nameof(WindowWidth));
                }
            }
        }

        public string Title { get; }

        public ICommand CloseCommand { get; }

        public ICommand InitializeWebViewCommand { get; }

        public WebBrowserViewModel(string htmlContent, string title)
        {
            Title = title;
            HtmlContent = htmlContent;

            WindowWidth = RemarkedLoyalty.Dtos.WindowContent.CustomWindowSettings.DefaultWindowWidth;
            WindowHeight = RemarkedLoyalty.Dtos.WindowContent.CustomWindowSettings.DefaultWindowHeight;

            InitializeWebViewCommand = new RelayCommand(InitializeWebView);
            CloseCommand = new RelayCommand(CloseWindow);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public event System.Action MinimizeWindow;

        public event System.Action NormalizeWindow;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Expects the window itself as the command parameter; with any other parameter nothing
        /// happens.
        /// </summary>
        private void CloseWindow(object obj)
        {
            if (!(obj is Window window))
                return;

            window.Close();
        }

        private async void InitializeWebView(object parameter)
        {
            // Any parameter other than a WebView2 control is ignored, and no content is loaded.
            if (parameter is Microsoft.Web.WebView2.Wpf.WebView2 browser)
            {
                // The browser user data is kept in a "WebView2" folder under the user's local
                // application data directory.
                string userDataFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "WebView2");
                // A null browser executable folder makes CoreWebView2Environment use the installed
                // WebView2 runtime.
                var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
                // The core object exists only after this await, which is why navigation comes
                // after it.
                await browser.EnsureCoreWebView2Async(env);
                _core = browser.CoreWebView2;

                // Загружаем HTML контент
                _core.NavigateToString(HtmlContent);
            }
        }
    }
}
