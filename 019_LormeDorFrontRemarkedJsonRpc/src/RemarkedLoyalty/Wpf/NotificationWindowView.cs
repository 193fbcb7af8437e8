/*
 * Shows a message window whose data context is a NotificationWindowViewModel holding the title and
 * text, so the XAML bindings read them from it.
 */
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs.Certificates.ViewAbstractions;
using System.Windows;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpf;

   public partial class NotificationWindowView : Window
    {
        public NotificationWindowView(string message, string title)
        { 
            this.InitializeComponent();
            var viewModel = new NotificationWindowViewModel(message, title);
            this.DataContext = viewModel;
        }
    }
