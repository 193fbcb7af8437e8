/*
 * Opens the chooser window modally through UiDispatcher.DispatcherCallback and returns the clicked
 * option's index. It returns -1 when the window is cancelled or closed without a choice.
 */
using System.Collections.Generic;

namespace LormeDor.Front.UI
{
    public class ChooserPopup
    {
        public static int ShowPopup(string message, string header = null, List<string> options = null)
        {
            // A null list becomes an empty one, so the window builds no option buttons and the
            // result stays -1.
            if (options == null)
                options = new List<string>();

            var showAsDialog = UiDispatcher.DispatcherCallback(() =>
                                                               {
                                                                   var messageHolder = new ChooserPopUpWindow(message, options, header)
                                                                                       {
                                                                                           AllowsTransparency = true
                                                                                       };

                                                                   // With no owner, the popup is not tied to the
                                                                   // position or lifetime of any other window.
                                                                   messageHolder.Owner = null;

                                                                   messageHolder.ShowDialog();

                                                                   // ShowDialog has returned by now, so the window is
                                                                   // closed and InputResult holds its final value.
                                                                   return messageHolder.InputResult;
                                                               });

            return showAsDialog;
        }
    }
}
