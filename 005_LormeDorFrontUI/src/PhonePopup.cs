/*
 * Shows the keypad in phone style as a modal window through UiDispatcher.DispatcherCallback. It
 * returns "+7" plus the typed digits, or null when the window closed without Continue.
 */
using System;
using System.Windows;

namespace LormeDor.Front.UI
{
    public class PhonePopup
    {
        public static string ShowPopup(string message, string header = null)
        {
            System.Func<string> workCallback =
                delegate
                {
                    var window = new NumericPopUpWindow(message, header, NumericPopupStyle.Phone);
                    window.AllowsTransparency = true;
                    window.Owner = null;
                    window.ShowDialog();

                    return window.DialogResult == true ? window.InputResult : null;
                };

            var res = UiDispatcher.DispatcherCallback<string>(workCallback);

            return res;
        }
    }
}
