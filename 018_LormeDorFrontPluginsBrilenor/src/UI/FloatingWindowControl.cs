/*
 * Content of the full panel: its buttons collapse the panel into the tab window or queue the
 * linked client's products for the current order through the owning FloatingWindow.
 */
using System.Windows;

namespace LormeDor.Front.Plugins.Brilenor.UI;

public partial class FloatingWindowControl : System.Windows.Controls.UserControl
{
    private FloatingWindow ParentWindow;

    public FloatingWindowControl(FloatingWindow window)
    {
        InitializeComponent();

        ParentWindow = window;
    }

    private void Hide_Click(object sender, RoutedEventArgs e)
    {
        // Owning the tab by the panel and resetting Topmost on deactivation keep the tab on top
        // once the panel is hidden.
        Application.Current.Deactivated += (o, r) => ParentWindow.OpenWindow.Topmost = true;
        ParentWindow.OpenWindow.Deactivated += (o, r) => ParentWindow.OpenWindow.Topmost = true;
        ParentWindow.OpenWindow.Owner = ParentWindow.Window;
        ParentWindow.OpenWindow.Show();
        ParentWindow.Window.Hide();
    }

    private void Add_Click(object sender, RoutedEventArgs e)
    {
        ParentWindow.AddToOrderInitiated();
    }
}
