/*
 * Shows a modal window with an on-screen keypad that stays open until the typed digits equal the
 * PIN it was given. Each digit button appends to currentPin and copies it into PinBox; that text
 * change triggers PinBox_TextChanged, which turns the keypad and backspace buttons on or off. The
 * confirm button compares currentPin with _pin and closes the window only on an exact match.
 */
using System.Windows;

namespace LormeDor.Front.UI
{
    /// <summary>
    /// Logique d'interaction pour Lock.xaml
    /// </summary>
    public partial class Lock : Window
    {
        /// <summary>
        /// Expected code, fixed at construction; its length also caps how many digits can be typed,
        /// so pin must not be null.
        /// </summary>
        private readonly string _pin;

        /// <summary>
        /// Creates an ownerless Lock inside the UiDispatcher.DispatcherCallback delegate;
        /// ShowDialog blocks inside that delegate until a matching PIN closes the window.
        /// </summary>
        public static void Show(string message, string pin)
        {
            UiDispatcher.DispatcherCallback(delegate
            {
                var window = new Lock(message, pin) { Owner = null };
                window.ShowDialog();
            });
        }

        /// <summary>
        /// Digits typed so far; PinBox.Text is only a copy of it, rewritten after every change.
        /// </summary>
        private string currentPin = "";

        public Lock(string message, string pin)
        {
            InitializeComponent();
            textBlock.Text = message;
            _pin = pin;
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Ordinal string match, so "0123" does not equal "123"; a wrong entry leaves the window
        /// open with its digits kept; an empty _pin matches the initial empty entry.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            if (_pin.Equals(currentPin))
            {
                Close();
            }
        }

        private void button_1_Click(object sender, RoutedEventArgs e)
        {
            // Each digit handler appends, then mirrors into PinBox, which fires PinBox_TextChanged
            // to update button states.
            currentPin += "1";
            PinBox.Text = currentPin;
        }

        private void button_2_Click(object sender, RoutedEventArgs e)
        {
            currentPin += "2";
            PinBox.Text = currentPin;
        }

        private void button_3_Click(object sender, RoutedEventArgs e)
        {
            currentPin += "3";
            PinBox.Text = currentPin;
        }

        private void button_4_Click(object sender, RoutedEventArgs e)
        {
            currentPin += "4";
            PinBox.Text = currentPin;
        }


        private void button_5_Click(object sender, RoutedEventArgs e)
        {
            currentPin += "5";
            PinBox.Text = currentPin;
        }



        private void button_6_Click(object sender, RoutedEventArgs e)
        {
            currentPin += "6";
            PinBox.Text = currentPin;
        }

        private void button_7_Click(object sender, RoutedEventArgs e)
        {
            currentPin += "7";
            PinBox.Text = currentPin;
        }

        private void button_8_Click(object sender, RoutedEventArgs e)
        {
            currentPin += "8";
            PinBox.Text = currentPin;
        }


        private void button_9_Click(object sender, RoutedEventArgs e)
        {
            currentPin += "9";
            PinBox.Text = currentPin;
        }



        private void button_0_Click(object sender, RoutedEventArgs e)
        {
            currentPin += "0";
            PinBox.Text = currentPin;
        }


        private void button_Backspace_Click(object sender, RoutedEventArgs e)
        {
            // Remove(Length - 1) on an empty string would throw, since the start index would be
            // -1.
            if (currentPin.Length == 0)
            {
                return;
            }
            currentPin = currentPin.Remove(currentPin.Length - 1);
            PinBox.Text = currentPin;
        }

        private void button_Clear_Click(object sender, RoutedEventArgs e)
        {
            // Resetting to empty also disables backspace through PinBox_TextChanged.
            currentPin = "";
            PinBox.Text = currentPin;


        }
        /// <summary>
        /// With _pin "1234", a fourth digit gives length 4 &gt;= 4 and disables every digit button;
        /// one backspace leaves 3 and re-enables them.
        /// </summary>
        private void PinBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (PinBox.Text.Length >= _pin.Length)
            {
                button_1.IsEnabled = false;
                button_2.IsEnabled = false;
                button_3.IsEnabled = false;
                button_4.IsEnabled = false;
                button_5.IsEnabled = false;
                button_6.IsEnabled = false;
                button_7.IsEnabled = false;
                button_8.IsEnabled = false;
                button_9.IsEnabled = false;
                button_0.IsEnabled = false;
            }
            else
            {
                button_1.IsEnabled = true;
                button_2.IsEnabled = true;
                button_3.IsEnabled = true;
                button_4.IsEnabled = true;
                button_5.IsEnabled = true;
                button_6.IsEnabled = true;
                button_7.IsEnabled = true;
                button_8.IsEnabled = true;
                button_9.IsEnabled = true;
                button_0.IsEnabled = true;
            }
            // Backspace is usable only while there is a digit to remove.
            if(PinBox.Text.Length > 0)
            {
                button_Backspace.IsEnabled = true;
            }
            else
            {
                button_Backspace.IsEnabled= false;
            }
        }
    }
}
