/*
 * Two overloads that show NumericPopUpWindow modally inside UiDispatcher.DispatcherCallback and
 * parse its InputResult text. One returns an int and takes a caller-chosen maxLength that defaults
 * to 6. The other returns a double and always passes 18. Both return null when the dialog is not
 * confirmed or the text does not parse. Because the overloads differ only in parameters, a call
 * that passes maxLength reaches the int version. A call with just a message and a header reaches
 * the double version, since C# overload rules prefer the candidate that needs no default filled
 * in.
 */
using System.Windows;

namespace LormeDor.Front.UI
{
    public class NumericPopup
    {
        public static int? ShowPopup(string message, string header = null, int maxLength = 6)
        {
            var showAsDialog = UiDispatcher.DispatcherCallback(() =>
                                                               {
                                                                   int? result = null;

                                                                   var messageHolder = new NumericPopUpWindow(message, header, maxLength)
                                                                                       {
                                                                                           AllowsTransparency = true
                                                                                       };

                                                                   messageHolder.Owner = null;

                                                                   messageHolder.ShowDialog();

                                                                   // A DialogResult other than true, from a cancel or
                                                                   // from closing the window, leaves the result null.
                                                                   if (messageHolder.DialogResult == true)
                                                                   {
                                                                       int value;
                                                                       // int.TryParse accepts only whole numbers in int
                                                                       // range under the current culture; text such as
                                                                       // "12.5" gives null.
                                                                       if (int.TryParse(messageHolder.InputResult, out value))
                                                                        {
                                                                            result = value;
                                                                        }
                                                                   }

                                                                   return result;
                                                               });

            return showAsDialog;
        }

        public static double? ShowPopup(string message, string header = null)
        {
            var showAsDialog = UiDispatcher.DispatcherCallback(() =>
                                                               {
                                                                   double? result = null;

                                                                   // A fixed length of 18 is passed here instead of a
                                                                   // caller-supplied value.
                                                                   var messageHolder = new NumericPopUpWindow(message, header, 18)
                                                                                       {
                                                                                           AllowsTransparency = true
                                                                                       };

                                                                   messageHolder.Owner = null;

                                                                   messageHolder.ShowDialog();

                                                                   if (messageHolder.DialogResult == true)
                                                                   {
                                                                       double value;

                                                                       // double.TryParse uses the current culture, so which
                                                                       // decimal separator it accepts depends on the
                                                                       // thread's culture.
                                                                       if (double.TryParse(messageHolder.InputResult, out value))
                                                                       {
                                                                           result = value;
                                                                       }
                                                                   }

                                                                   return result;
                                                               });

            return showAsDialog;
        }
    }
}
