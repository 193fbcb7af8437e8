/*
 * Shows a modal progress window and lets other code close it. The window is stored in the static
 * currentWindow before ShowDialog blocks, so ClosePopup can find it, and only one window is
 * tracked at a time.
 */
using System;
using System.Windows;

namespace LormeDor.Front.UI
{
    public class ProgressBar
    {
        static ProgressBarWindow currentWindow;

        public static bool ShowPopup(string message, int? timeout = default(int?))
        {
            System.Func<bool> workCallback =
                delegate
                {
                    var window = new ProgressBarWindow(message, timeout);
                    window.AllowsTransparency = true;
                    window.Owner = null;

                    currentWindow = window;

                    window.ShowDialog();

                    // The result is false after a timeout or the cancel button, and true when
                    // ClosePopup was called from outside.
                    return !window.Cancelled;
                };

            var res = UiDispatcher.DispatcherCallback<bool>(workCallback);
            currentWindow = null;
            return res;
        }

        public static void ClosePopup()
        {
            UiDispatcher.DispatcherCallback(delegate
            {
                if (currentWindow != null)
                {
                    currentWindow.Close();
                    currentWindow = null;
                }
            });
        }
    }
}
