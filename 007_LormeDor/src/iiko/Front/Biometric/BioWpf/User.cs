using System.Windows;
using System.Windows.Controls;
using Resto.Front.Api.Data.Security;

namespace LormeDor.iiko.Front.Biometric.BioWpf
{
    /// <summary>
    /// The user picked for registration: name and card, and the button that opens the fingerprint registration for them.
    /// </summary>
    public class User : Window
    {
        /// <summary>
        /// Each step closes its own window, so SearchUser, User and BioControlWpf leave only one
        /// window open.
        /// </summary>
        public User(IUser user)
        {
            Title = Properties.Resources.TitleWpf;
            Width = 400;
            Height = 250;
            Topmost = true;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new Label { Content = $"{Properties.Resources.NameTitle}: {user.Name}", FontSize = 18 });
            panel.Children.Add(new Label { Content = $"{Properties.Resources.CardText}: {user.Card}", FontSize = 18 });
            var register = new Button { Content = Properties.Resources.Fingerprint, FontSize = 18, Margin = new Thickness(0, 10, 0, 0) };
            register.Click += (s, e) =>
            {
                // The user is passed on, so registration is for the person shown here.
                new BioControlWpf(user).Show();
                Close();
            };
            var cancel = new Button { Content = Properties.Resources.Cancel, FontSize = 18, Margin = new Thickness(0, 10, 0, 0) };
            cancel.Click += (s, e) => Close();
            panel.Children.Add(register);
            panel.Children.Add(cancel);
            Content = panel;
        }
    }
}
