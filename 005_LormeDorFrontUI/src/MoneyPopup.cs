/*
 * Shows the money keypad modally inside UiDispatcher.DispatcherCallback and turns the confirmed
 * text into a decimal. The result is null when the dialog was not confirmed or the digits do not
 * parse. fullSum and maxLength are passed through to the window unchanged.
 */
using System.Linq;
using System.Windows;

namespace LormeDor.Front.UI
{
    public class MoneyPopup
    {
        public static decimal? ShowPopup(decimal fullSum, string message, string header = null, int maxLength = 9)
        {
            var showAsDialog = UiDispatcher.DispatcherCallback(() =>
                                                               {
                                                                   decimal? result = null;

                                                                   var messageHolder = new MoneyPopUpWindow(message, header, maxLength, fullSum)
                                                                                       {
                                                                                           AllowsTransparency = true
                                                                                       };

                                                                   messageHolder.Owner = null;

                                                                   messageHolder.ShowDialog();

                                                                   // DialogResult is a nullable bool; it is true only
                                                                   // after Continue, so a cancelled or closed dialog
                                                                   // gives null.
                                                                   if (messageHolder.DialogResult == true)
                                                                   {
                                                                       int value;
                                                                       // Keeping only the digits and dividing by 100
                                                                       // rebuilds the two-decimal amount. For example,
                                                                       // "12.34" → "1234" → 1234 / 100m = 12.34. More
                                                                       // digits than int can hold make TryParse fail, which
                                                                       // gives null.
                                                                       var str = new string(messageHolder.InputResult.Where(char.IsDigit).ToArray());
                                                                       if (int.TryParse(str, out value))
                                                                       {
                                                                           result = value / 100m;
                                                                       }
                                                                   }

                                                                   return result;
                                                               });

            return showAsDialog;
        }
    }
}
