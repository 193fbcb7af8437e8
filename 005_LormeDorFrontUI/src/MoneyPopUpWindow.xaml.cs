/*
 * Keypad dialog for entering a money amount that always has two decimals, in the style of a cash
 * register. Each digit enters from the right and pushes the earlier ones left, so typing 1, 2, 3
 * gives 0.01, 0.12 and then 1.23. The field currentNumber is the only state. Every key handler
 * rewrites it and copies it into PinBox, and PinBox_TextChanged then enables or disables the keys
 * according to the new value. The Continue button sets DialogResult to true, and the caller reads
 * the amount as a string through InputResult.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LormeDor.Front.UI
{
    /// <summary>
    /// Interaction logic for MoneyPopUpWindow.xaml
    /// </summary>
    internal partial class MoneyPopUpWindow : Window
    {
        /// <summary>
        /// Always holds digits with a point before the last two, starting at "0.00"; the digit and
        /// backspace handlers rely on this format.
        /// </summary>
        private string currentNumber = "0.00";
        /// <summary>
        /// A limit on the whole string length, point included: at the default of 9, "123456.78" is
        /// full.
        /// </summary>
        private int maxLength = 9;
        /// <summary>
        /// The amount that the Full sum button puts into the field.
        /// </summary>
        private decimal fullSum = 0;

        public MoneyPopUpWindow(string message, string header, int maxLength, decimal fullSum)
        {
            this.maxLength = maxLength;
            this.fullSum = fullSum;
            InitializeComponent();
            ShowInTaskbar = false;
            txtMessage.Text = message;
            txtHeader.Text = header;
            PinBox.Text = "0.00";
        }

        private void button_Continue_Click(object sender, RoutedEventArgs e)
        {
            // Only this handler sets DialogResult to true. MoneyPopup returns an amount only in
            // that case, so any other way of closing counts as a cancel.
            DialogResult = true;
            Close();
        }

        private void button_FullSum_Click(object sender, RoutedEventArgs e)
        {
            // Invariant culture makes the separator a '.', which the digit and backspace handlers
            // look for; for example, 12.5 becomes "12.50".
            currentNumber = fullSum.ToString("0.00", CultureInfo.InvariantCulture);
            PinBox.Text = currentNumber;
        }

        /// <summary>
        /// Raw display text such as "12.34"; the caller must parse it.
        /// </summary>
        public string InputResult
        {
            get
            {
                return currentNumber;
            }
        }

        /// <summary>
        /// Removes the point, appends the digit, drops a single leading zero only when that leaves
        /// three digits, then puts the point back before the last two. Trace: "0.00" → "000" + "1"
        /// = "0001" → "001" → "0.01"; then "2": "0012" → "012" → "0.12"; then "3": "0123" → "123" →
        /// "1.23". A leading zero can only come from the "0.xx" form, so removing one zero is
        /// enough.
        /// </summary>
        private void button_1_Click(object sender, RoutedEventArgs e)
        {
            var str = currentNumber.Replace(".", "");
            str = str + "1";
            if (str.First() == '0')
            {
                if (str.Length == 4)
                {
                    str = str.Remove(0, 1);
                }
            }

            str = str.Insert(str.Length - 2, ".");

            currentNumber = str;
            PinBox.Text = currentNumber;
        }

        /// <summary>
        /// Same steps as button_1_Click; the handlers for 2 through 9 and 0 differ only in the
        /// digit they append.
        /// </summary>
        private void button_2_Click(object sender, RoutedEventArgs e)
        {
            var str = currentNumber.Replace(".", "");
            str = str + "2";
            if (str.First() == '0')
            {
                if (str.Length == 4)
                {
                    str = str.Remove(0, 1);
                }
            }

            str = str.Insert(str.Length - 2, ".");

            currentNumber = str;
            PinBox.Text = currentNumber;
        }

        private void button_3_Click(object sender, RoutedEventArgs e)
        {
            var str = currentNumber.Replace(".", "");
            str = str + "3";
            if (str.First() == '0')
            {
                if (str.Length == 4)
                {
                    str = str.Remove(0, 1);
                }
            }

            str = str.Insert(str.Length - 2, ".");

            currentNumber = str;
            PinBox.Text = currentNumber;
        }

        private void button_4_Click(object sender, RoutedEventArgs e)
        {
            var str = currentNumber.Replace(".", "");
            str = str + "4";
            if (str.First() == '0')
            {
                if (str.Length == 4)
                {
                    str = str.Remove(0, 1);
                }
            }

            str = str.Insert(str.Length - 2, ".");

            currentNumber = str;
            PinBox.Text = currentNumber;
        }

        private void button_5_Click(object sender, RoutedEventArgs e)
        {
            var str = currentNumber.Replace(".", "");
            str = str + "5";
            if (str.First() == '0')
            {
                if (str.Length == 4)
                {
                    str = str.Remove(0, 1);
                }
            }

            str = str.Insert(str.Length - 2, ".");

            currentNumber = str;
            PinBox.Text = currentNumber;
        }

        private void button_6_Click(object sender, RoutedEventArgs e)
        {
            var str = currentNumber.Replace(".", "");
            str = str + "6";
            if (str.First() == '0')
            {
                if (str.Length == 4)
                {
                    str = str.Remove(0, 1);
                }
            }

            str = str.Insert(str.Length - 2, ".");

            currentNumber = str;
            PinBox.Text = currentNumber;
        }

        private void button_7_Click(object sender, RoutedEventArgs e)
        {
            var str = currentNumber.Replace(".", "");
            str = str + "7";
            if (str.First() == '0')
            {
                if (str.Length == 4)
                {
                    str = str.Remove(0, 1);
                }
            }

            str = str.Insert(str.Length - 2, ".");

            currentNumber = str;
            PinBox.Text = currentNumber;
        }

        private void button_8_Click(object sender, RoutedEventArgs e)
        {
            var str = currentNumber.Replace(".", "");
            str = str + "8";
            if (str.First() == '0')
            {
                if (str.Length == 4)
                {
                    str = str.Remove(0, 1);
                }
            }

            str = str.Insert(str.Length - 2, ".");

            currentNumber = str;
            PinBox.Text = currentNumber;
        }

        private void button_9_Click(object sender, RoutedEventArgs e)
        {
            var str = currentNumber.Replace(".", "");
            str = str + "9";
            if (str.First() == '0')
            {
                if (str.Length == 4)
                {
                    str = str.Remove(0, 1);
                }
            }

            str = str.Insert(str.Length - 2, ".");

            currentNumber = str;
            PinBox.Text = currentNumber;
        }

        /// <summary>
        /// From "0.00" a zero changes nothing: "0000" → "000" → "0.00".
        /// </summary>
        private void button_0_Click(object sender, RoutedEventArgs e)
        {
            var str = currentNumber.Replace(".", "");
            str = str + "0";
            if (str.First() == '0')
            {
                if (str.Length == 4)
                {
                    str = str.Remove(0, 1);
                }
            }

            str = str.Insert(str.Length - 2, ".");

            currentNumber = str;
            PinBox.Text = currentNumber;
        }

        /// <summary>
        /// Drops the last character and shifts the digits right, padding with a zero when only two
        /// digits remain. Trace: "12.34" → "12.3" → "123" → "1.23"; "0.12" → "0.1" → "01" → "001" →
        /// "0.01"; "0.01" → "00" → "000" → "0.00".
        /// </summary>
        private void button_Backspace_Click(object sender, RoutedEventArgs e)
        {
            currentNumber = currentNumber.Remove(currentNumber.Length - 1);

            var str = currentNumber.Replace(".", "");

            if (str.Length == 2)
            {
                str = str.Insert(0, "0");
            }

            str = str.Insert(str.Length - 2, ".");

            currentNumber = str;
            PinBox.Text = currentNumber;
        }

        private void button_Clear_Click(object sender, RoutedEventArgs e)
        {
            currentNumber = "0.00";
            PinBox.Text = currentNumber;
        }

        /// <summary>
        /// Runs after each handler has updated currentNumber and then PinBox.Text, so the checks
        /// below see the new value.
        /// </summary>
        private void PinBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // When the string has exactly maxLength characters, all digit keys are disabled;
            // Backspace and Clear stay usable, so the length can drop again and turn them back on.
            if (currentNumber.Length == maxLength)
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

            // Backspace is disabled only at the zero amount.
            if (currentNumber != "0.00")
            {
                button_Backspace.IsEnabled = true;
            }
            else
            {
                button_Backspace.IsEnabled = false;
            }
        }
    }
}
