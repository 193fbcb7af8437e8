/*
 * Shows a message, a header and one button per option string, and records which option was clicked
 * as its zero-based position in the list. The constructor pairs each string with its index in a
 * ChooserOption list that becomes the items source. A clicked button's DataContext is then that
 * pair, so its Index becomes InputResult just before the window closes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LormeDor.Front.UI
{
    internal struct ChooserOption
    {
        public string Label { get; set; }

        /// <summary>
        /// Zero-based position of Label in the options list passed to the window.
        /// </summary>
        public int Index;
    }

    /// <summary>
    /// Interaction logic for ChooserPopUpWindow.xaml
    /// </summary>
    internal partial class ChooserPopUpWindow : Window
    {
        private readonly List<ChooserOption> ButtonsList = new List<ChooserOption>();

        public ChooserPopUpWindow(string message, List<string> options, string headerText)
        {
            ButtonsList = options.Select((value, index) => new ChooserOption() { Label = value, Index = index }).ToList();
            InitializeComponent();
            ic.ItemsSource = ButtonsList;
            ShowInTaskbar = false;
            txtMessage.Text = message;
            txtHeader.Text = headerText;
        }

        /// <summary>
        /// Set only by the two click handlers and -1 until one of them runs.
        /// </summary>
        public int InputResult { get; private set; } = -1;

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            InputResult = -1;
            Close();
        }

        private void BtnChosen_Click(object sender, RoutedEventArgs e)
        {
            var source = sender as Button;
            // The cast assumes each option button is generated for an item of ButtonsList. For
            // example, with options ["Yes", "No"], clicking "No" gives InputResult 1.
            var value = (ChooserOption)source.DataContext;
            InputResult = value.Index;
            Close();
        }
    }
}
