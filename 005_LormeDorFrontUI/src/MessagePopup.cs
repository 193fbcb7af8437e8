/*
 * Shows MessagePopUpWindow modally, without an owner, inside UiDispatcher.DispatcherCallback, for
 * a plain message with an optional header. The window has nothing to return, so no result is read.
 */
using System.Windows;

namespace LormeDor.Front.UI
{
    public class MessagePopup
    {
        public static void ShowPopup(string message, string header = null)
        {
            UiDispatcher.DispatcherCallback(() =>
                                            {
                                                var messageHolder = new MessagePopUpWindow(message, header)
                                                                    {
                                                                        AllowsTransparency = true
                                                                    };

                                                messageHolder.Owner = null;

                                                messageHolder.ShowDialog();
                                            });
        }
    }
}
