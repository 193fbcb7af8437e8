/*
 * Brings a WPF window to the front: it activates and focuses the window, then calls the Win32
 * SetForegroundWindow with the window's handle.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Get.Plugin.PritaVex.WPF
{
    public static class WindowsHelper
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(nint hWnd);

        public static void SetFocusToWindow(Window window)
        {
            // The handle is zero until the window's native source exists, so this should run after
            // the window has loaded.
            var windowHandle = new WindowInteropHelper(window).Handle;

            window.Activate();
            window.Focus();
            
            SetForegroundWindow(windowHandle);
        }
    }
}
