// Stand-in for the cash-desk host (not the real program): the popups of the reservation/loyalty plugin (019),
// printed and answered by the next input line.
using System;
using System.Collections.Generic;
using System.Globalization;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    public partial class HostViewManager
    {
        public int ShowChooserPopup(string title, IList<string> items, int selectedIndex, ButtonWidth buttonWidth) =>
            ShowChooserPopup(title, new List<string>(items));

        public void ShowOkPopup(string title, string message, Action onClose = null)
        {
            _host.Print($"[POPUP OK] {title}: {message}");
            onClose?.Invoke();
        }

        public void ShowErrorPopup(string message, string title = null) => _host.Print("[POPUP ERROR] " + message);

        public bool ShowYesNoPopup(string title, string message) => ShowYesNoPopup(title, message, null, null);

        public bool ShowYesNoPopup(string title, string message, string yesText, string noText) =>
            string.Equals(_host.Ask($"{title}: {message} (yes/no)")?.Trim(), "yes", StringComparison.OrdinalIgnoreCase);

        /// <summary>The answer "phone:...", "barcode:..." or "card:..." picks the tab; plain text is a string.</summary>
        public IInputDialogResult ShowExtendedInputDialog(string title, string hint, ExtendedInputDialogSettings settings)
        {
            var tabs = (settings?.EnablePhone == true ? " phone:<number>" : "") + (settings?.EnableBarcode == true ? " barcode:<code>" : "") +
                       (settings?.EnableCardSlider == true ? " card:<track>" : "");
            return Parse(_host.Ask($"{title}: {hint} ({tabs.Trim()}; empty to cancel)"));
        }

        public IInputDialogResult ShowExtendedKeyboardDialog(string title, string initialText, bool enableBarcode, int maxLength, bool capitalize,
            bool isMultiline, bool enableCardSlider, bool enablePhone, string barcodeTabTitle = null, string phoneTabTitle = null) =>
            Parse(_host.Ask($"{title} (text{(enableBarcode ? ", barcode:<code>" : "")}{(enableCardSlider ? ", card:<track>" : "")}; empty to cancel)"));

        public string ShowKeyboard(string title, string initialText)
        {
            var answer = _host.Ask(title);
            return string.IsNullOrEmpty(answer) ? null : answer;
        }

        public DateTime? ShowDateNumpadPopup(DateTime initialDate, string title) =>
            DateTime.TryParse(_host.Ask(title + " (yyyy-MM-dd)"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : (DateTime?)null;

        public void ChangeProgressBarMessage(string message) => _host.Print("[PROGRESS] " + message);

        private static IInputDialogResult Parse(string answer)
        {
            if (string.IsNullOrEmpty(answer))
                return null;
            if (answer.StartsWith("phone:"))
                return new PhoneInputDialogResult(answer.Substring(6));
            if (answer.StartsWith("barcode:"))
                return new BarcodeInputDialogResult(answer.Substring(8));
            if (answer.StartsWith("card:"))
                return new CardInputDialogResult(answer.Substring(5), answer.Substring(5));
            return new StringInputDialogResult(answer);
        }
    }
}
