/*
 * Collects a digit string from an on-screen keypad in a modal window: either a plain number or a
 * phone number shown after a fixed "+7" prefix. Each digit, backspace and clear handler edits
 * currentNumber and then rewrites PinBox.Text as mask plus digits. The resulting TextChanged event
 * is where the keypad locks at maxLength and where backspace is enabled only while digits exist.
 * The caller reads InputResult once the Continue button has set DialogResult to true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace LormeDor.Front.UI
{
    public enum NumericPopupStyle
    {
        Numbers,
        Phone
    }

    /// <summary>
    /// Interaction logic for NumericPopUpWindow.xaml
    /// </summary>
    internal partial class NumericPopUpWindow : Window
    {
        #region Member variables

        NumericPopupStyle style;

        /// <summary>
        /// Holds only the digits the user typed, while the fixed prefix lives in mask, so length
        /// checks and backspace never touch the prefix.
        /// </summary>
        string currentNumber = string.Empty;
        string mask = string.Empty;

        /// <summary>
        /// Counts digits in currentNumber only, not the prefix. The phone layout allows 10 digits,
        /// so a full result is 12 characters: "+7" followed by ten digits.
        /// </summary>
        int maxLength = 6;

        #endregion

        #region Constructors and initializers


        public NumericPopUpWindow(string message, string header, NumericPopupStyle style = NumericPopupStyle.Numbers)
        {
            this.style = style;

            // Phone style fixes both the prefix and the digit limit, while Numbers keeps an empty
            // mask and the default limit of 6.
            if (style == NumericPopupStyle.Phone)
            {
                mask = "+7";
                maxLength = 10;
            }

            this.InitializeComponent();
            this.ShowInTaskbar = false;
            // The box starts out showing just the prefix, which is empty for Numbers.
            this.PinBox.Text = mask;
            this.txtMessage.Text = message;
            this.txtHeader.Text = header;
        }

        /// <summary>
        /// Builds a plain-number keypad with a digit limit chosen by the caller and no prefix.
        /// </summary>
        public NumericPopUpWindow(string message, string header, int maxLength)
        {
            this.style = NumericPopupStyle.Numbers;
            this.maxLength = maxLength;
            this.InitializeComponent();
            this.ShowInTaskbar = false;
            this.PinBox.Text = mask;
            this.txtMessage.Text = message;
            this.txtHeader.Text = header;
        }

        #endregion

        #region UI event handlers

        private void button_Continue_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult lets the caller tell a confirmed entry from a window closed any
            // other way.
            DialogResult = true;
            Close();
        }

        #endregion

        #region Public methods and accessors

        /// <summary>
        /// Returns the prefix plus digits once the window closes, holding whatever was typed even
        /// if it is shorter than maxLength.
        /// </summary>
        public string InputResult { get { return this.mask + this.currentNumber; } }

        #endregion

        private void button_1_Click(object sender, RoutedEventArgs e)
        {
            // Each digit button appends one character and rewrites the box, which raises
            // PinBox_TextChanged to re-check the limit.
            this.currentNumber += "1";
            this.PinBox.Text = this.mask + this.currentNumber;
        }

        private void button_2_Click(object sender, RoutedEventArgs e)
        {
            this.currentNumber += "2";
            this.PinBox.Text = this.mask + this.currentNumber;
        }

        private void button_3_Click(object sender, RoutedEventArgs e)
        {
            this.currentNumber += "3";
            this.PinBox.Text = this.mask + this.currentNumber;
        }

        private void button_4_Click(object sender, RoutedEventArgs e)
        {
            this.currentNumber += "4";
            this.PinBox.Text = this.mask + this.currentNumber;
        }

        private void button_5_Click(object sender, RoutedEventArgs e)
        {
            this.currentNumber += "5";
            this.PinBox.Text = this.mask + this.currentNumber;
        }

        private void button_6_Click(object sender, RoutedEventArgs e)
        {
            this.currentNumber += "6";
            this.PinBox.Text = this.mask + this.currentNumber;
        }

        private void button_7_Click(object sender, RoutedEventArgs e)
        {
            this.currentNumber += "7";
            this.PinBox.Text = this.mask + this.currentNumber;
        }

        private void button_8_Click(object sender, RoutedEventArgs e)
        {
            this.currentNumber += "8";
            this.PinBox.Text = this.mask + this.currentNumber;
        }

        private void button_9_Click(object sender, RoutedEventArgs e)
        {
            this.currentNumber += "9";
            this.PinBox.Text = this.mask + this.currentNumber;
        }

        private void button_0_Click(object sender, RoutedEventArgs e)
        {
            this.currentNumber += "0";
            this.PinBox.Text = this.mask + this.currentNumber;
        }

        private void button_Backspace_Click(object sender, RoutedEventArgs e)
        {
            // Drops the last digit. With no digits, Length - 1 is -1 and Remove throws, so this
            // relies on PinBox_TextChanged having disabled the button while currentNumber is
            // empty.
            this.currentNumber = this.currentNumber.Remove(this.currentNumber.Length - 1);
            this.PinBox.Text = this.mask + this.currentNumber;
        }

        private void button_Clear_Click(object sender, RoutedEventArgs e)
        {
            // Removes every digit but keeps the prefix on screen.
            this.currentNumber = "";
            this.PinBox.Text = this.mask + this.currentNumber;
        }

        private void PinBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reaching maxLength disables all ten digit buttons, so no click can push the count
            // past the limit, and backspace or clear re-enables them. For example, in Phone style
            // the tenth digit makes 10 == 10 and locks the keypad.
            if (this.currentNumber.Length == maxLength)
            {
                this.button_1.IsEnabled = false;
                this.button_2.IsEnabled = false;
                this.button_3.IsEnabled = false;
                this.button_4.IsEnabled = false;
                this.button_5.IsEnabled = false;
                this.button_6.IsEnabled = false;
                this.button_7.IsEnabled = false;
                this.button_8.IsEnabled = false;
                this.button_9.IsEnabled = false;
                this.button_0.IsEnabled = false;
            }
            else
            {
                this.button_1.IsEnabled = true;
                this.button_2.IsEnabled = true;
                this.button_3.IsEnabled = true;
                this.button_4.IsEnabled = true;
                this.button_5.IsEnabled = true;
                this.button_6.IsEnabled = true;
                this.button_7.IsEnabled = true;
                this.button_8.IsEnabled = true;
                this.button_9.IsEnabled = true;
                this.button_0.IsEnabled = true;
            }

            // Backspace is available only while there is a digit to remove.
            if (this.currentNumber.Length > 0)
            {
                this.button_Backspace.IsEnabled = true;
            }
            else
            {
                this.button_Backspace.IsEnabled = false;
            }
        }
    }
}
