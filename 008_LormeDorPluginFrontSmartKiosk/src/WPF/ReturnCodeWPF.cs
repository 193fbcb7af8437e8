using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LormeDor.Plugin.Front.SmartKiosk.WPF
{
    /// <summary>The window that shows the cashier the refund code of a deleted kiosk order.</summary>
    public class ReturnCodeWPF : Window
    {
        public ReturnCodeWPF(string code)
        {
            Title = "Smart Kiosk";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            var ok = new Button { Content = "OK", Margin = new Thickness(20), Padding = new Thickness(20, 5, 20, 5), IsDefault = true };
            ok.Click += (sender, args) => Close();
            Content = new StackPanel
            {
                Children =
                {
                    new TextBlock { Text = string.Format(Properties.Resources.RefundCode, code), FontSize = 32, Margin = new Thickness(20), Foreground = Brushes.Black },
                    ok
                }
            };
        }
    }
}
