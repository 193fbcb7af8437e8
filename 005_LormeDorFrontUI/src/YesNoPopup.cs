/*
 * Shows the yes/no prompt as a modal window through UiDispatcher.DispatcherCallback and returns
 * its InputResult without looking at DialogResult. Anything but the OK button therefore yields
 * false.
 */
using System;
using System.Windows;

namespace LormeDor.Front.UI
{
    public class YesNoPopup
    {
        public static bool ShowPopup(string message, string header = null)
        {
            System.Func<bool> workCallback =
                delegate
                {
                    var window = new YesNoPopUpWindow(message, header);
                    window.AllowsTransparency = true;
                    window.Owner = null;
                    window.ShowDialog();
                    return window.InputResult;
                };

            var res = UiDispatcher.DispatcherCallback<bool>(workCallback);

            return res;
        }
    }
}
