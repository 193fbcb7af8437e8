// Stand-in for WPF's message box and a few control types (not the real ones; Mono has no WPF), for the SmartKiosk back
// plugin (009): the types its WPF controls declare as base and x:Name fields, so that its WinForms dialogs, which hold
// such a control, load under Mono; and MessageBox, shown as a WinForms message box (BackHost answers those).
// No WPF control is shown here.
namespace System.Windows.Controls
{
    public class UserControl : Threading.DispatcherObject { }

    public class ContentControl : Threading.DispatcherObject
    {
        public object Content { get; set; }
    }

    public class Label : ContentControl { }

    public class TextBox : Threading.DispatcherObject
    {
        public string Text { get; set; }
    }

    public class Button : ContentControl { }
    public class CheckBox : ContentControl { }
    public class ComboBox : Threading.DispatcherObject { }
    public class DataGrid : Threading.DispatcherObject { }
    public class TabControl : Threading.DispatcherObject { }
    public class TabItem : ContentControl { }
    public class GroupBox : ContentControl { }
}

namespace System.Windows
{
    public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) =>
            (MessageBoxResult)(int)Forms.MessageBox.Show(messageBoxText, caption, (Forms.MessageBoxButtons)(int)button);
    }
}
