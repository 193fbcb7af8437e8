// Stand-in for the cash-desk host's plugin API (not the real assembly): the popups and dialog results the
// reservation/loyalty plugin (019) opens; the host prints them and reads the answers (Host/HostViewManager.019.cs).
using System;
using Resto.Front.Api.Data.View;

namespace Resto.Front.Api.UI
{
    public enum ButtonWidth { Default, Buttons2_1, WidthExtraLarge, Double, Triple }

    public partial interface IViewManager
    {
        int ShowChooserPopup(string title, System.Collections.Generic.IList<string> items, int selectedIndex, ButtonWidth buttonWidth);
        void ShowOkPopup(string title, string message, Action onClose = null);
        void ShowErrorPopup(string message, string title = null);
        bool ShowYesNoPopup(string title, string message, string yesText = null, string noText = null);
        IInputDialogResult ShowExtendedInputDialog(string title, string hint, ExtendedInputDialogSettings settings);
        IInputDialogResult ShowExtendedKeyboardDialog(string title, string initialText, bool enableBarcode, int maxLength, bool capitalize,
            bool isMultiline, bool enableCardSlider, bool enablePhone, string barcodeTabTitle = null, string phoneTabTitle = null);
        string ShowKeyboard(string title, string initialText);
        DateTime? ShowDateNumpadPopup(DateTime initialDate, string title);
        void ChangeProgressBarMessage(string message);
    }

    public partial class ExtendedInputDialogSettings
    {
        public bool EnablePhone { get; set; }
        public string TabTitlePhone { get; set; }
        public string TabTitleBarcode { get; set; }
    }
}

namespace Resto.Front.Api.Data.View
{
    public partial class CardInputDialogResult
    {
        public string Track => FullCardTrack;
    }

    public partial class PhoneInputDialogResult : Resto.Front.Api.UI.IInputDialogResult
    {
        public PhoneInputDialogResult(string phoneNumber) { PhoneNumber = phoneNumber; }
        public string PhoneNumber { get; }
    }

    public partial class BarcodeInputDialogResult : Resto.Front.Api.UI.IInputDialogResult
    {
        public BarcodeInputDialogResult(string barcode) { Barcode = barcode; }
        public string Barcode { get; }
    }
}
