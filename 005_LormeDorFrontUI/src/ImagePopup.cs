/*
 * Shows ImagePopUpWindow modally, with no owner, inside UiDispatcher.DispatcherCallback. The image
 * may be null, and then only the texts appear. No result is returned.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace LormeDor.Front.UI
{
    public class ImagePopup
    {
        public static void ShowPopup(Image image, string message, string header = null)
        {
            UiDispatcher.DispatcherCallback(() =>
                                            {
                                                var messageHolder = new ImagePopUpWindow(image, message, header)
                                                                    {
                                                                        AllowsTransparency = true
                                                                    };

                                                messageHolder.Owner = null;

                                                // ShowDialog blocks inside the callback until OK or
                                                // another close ends the dialog.
                                                messageHolder.ShowDialog();
                                            });
        }
    }
}
