// Stand-in for the cash-desk host's plugin API (not the real assembly): popups a plugin opens.
using System.Collections.Generic;
using Resto.Front.Api.Data.View;

namespace Resto.Front.Api.UI
{
    public partial interface IViewManager
    {
        /// <summary>Index of the chosen item, or -1 when the cashier cancels.</summary>
        int ShowChooserPopup(string title, IReadOnlyList<string> items);
        IInputDialogResult ShowInputDialog(string title, InputDialogTypes types, ExtendedInputDialogSettings settings = null);
    }

    public partial class ExtendedInputDialogSettings
    {
        public bool EnableBarcode { get; set; }
        public bool EnableCardSlider { get; set; }
    }

    public partial interface IInputDialogResult { }

    public partial class NumberInputDialogResult : IInputDialogResult
    {
        public NumberInputDialogResult(decimal number) { Number = number; }
        public decimal Number { get; }
    }

    public partial class StringInputDialogResult : IInputDialogResult
    {
        public StringInputDialogResult(string result) { Result = result; }
        public string Result { get; }
    }
}

namespace Resto.Front.Api.Data.View
{
    [System.Flags]
    public enum InputDialogTypes
    {
        None = 0,
        Card = 1,
        Number = 2,
        NaturalNumber = 4,
        String = 8
    }

    public partial class CardInputDialogResult : Resto.Front.Api.UI.IInputDialogResult
    {
        public CardInputDialogResult(string fullCardTrack, string track2)
        {
            FullCardTrack = fullCardTrack;
            Track2 = track2;
        }
        public string FullCardTrack { get; }
        public string Track2 { get; }
    }
}
