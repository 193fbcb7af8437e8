/*
 * Content of the collapsed tab: one button brings back the full panel, and the other hides the tab
 * and unlinks the client from the current order.
 */
using System.Windows;

namespace LormeDor.Front.Plugins.Brilenor.UI;

public partial class FloatingWindowControlHidden : System.Windows.Controls.UserControl
{
    private FloatingWindow ParentWindow;

    public FloatingWindowControlHidden(FloatingWindow window)
    {
        InitializeComponent();

        ParentWindow = window;
    }

    private void Hide_Button_Click(object sender, RoutedEventArgs e)
    {
        ParentWindow.OpenWindow.Hide();
        ParentWindow.Window.Show();
    }

    private void Close_Button_Click(object sender, RoutedEventArgs e)
    {
        ParentWindow.OpenWindow.Hide();
        ParentWindow.RemoveCardInitiated();
    }
}
