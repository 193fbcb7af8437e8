using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;

namespace LormeDor.iiko.Front.Biometric.BioWpf
{
    /// <summary>
    /// Picks the cash-desk user to register: the users whose name or card contains the typed text; a double click
    /// opens the user.
    /// </summary>
    public class SearchUser : Window
    {
        private readonly TextBox _search = new TextBox { FontSize = 18, Margin = new Thickness(5) };
        private readonly ListBox _list = new ListBox { FontSize = 18, Margin = new Thickness(5) };

        public SearchUser()
        {
            Title = Properties.Resources.TitleWpf;
            Width = 500;
            Height = 600;
            Topmost = true;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var panel = new DockPanel();
            DockPanel.SetDock(_search, Dock.Top);
            panel.Children.Add(_search);
            panel.Children.Add(_list);
            Content = panel;
            _search.TextChanged += (s, e) => Fill();
            _list.MouseDoubleClick += (s, e) => Open();
            Fill();
        }

        private void Fill()
        {
            // The list is rebuilt on every keystroke, and each rebuild asks GetUsers again.
            _list.Items.Clear();
            var text = _search.Text ?? "";
            // The name match ignores case; the card match is ordinal and case-sensitive. Empty
            // text matches every user.
            foreach (var user in PluginContext.Operations.GetUsers().Where(u =>
                         (u.Name ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || (u.Card ?? "").Contains(text)))
                _list.Items.Add(new ListBoxItem { Content = $"{user.Name} {user.Card}", Tag = user });
        }

        private void Open()
        {
            // A double click with nothing selected does nothing.
            if ((_list.SelectedItem as ListBoxItem)?.Tag is IUser user)
            {
                new User(user).Show();
                Close();
            }
        }
    }
}
