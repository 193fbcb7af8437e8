/*
 * Converts logical sizes to physical pixels using the primary monitor's effective DPI, read
 * through Win32 calls. ConvertLogicalToPixels queries the DPI again on every call, then scales
 * each axis separately by its DPI over 96.
 */
using System;
using System.Runtime.InteropServices;

public static class DpiHelper {
    private const uint MONITOR_DEFAULTTOPRIMARY = 0x00000001;
    
    [DllImport("User32.dll")]
    private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

    [DllImport("Shcore.dll")]
    private static extern int GetDpiForMonitor(IntPtr hMonitor, MonitorDpiType dpiType, out uint dpiX, out uint dpiY);

    private enum MonitorDpiType {
        MDT_EFFECTIVE_DPI = 0,
        MDT_ANGULAR_DPI = 1,
        MDT_RAW_DPI = 2,
        MDT_DEFAULT = 0
    }

    private static (uint dpiX, uint dpiY) GetPrimaryMonitorDpi() {
        // A zero window handle with the primary-monitor flag makes Windows return the primary
        // display.
        IntPtr monitor = MonitorFromWindow(IntPtr.Zero, MONITOR_DEFAULTTOPRIMARY);
        if (monitor == IntPtr.Zero) {
            throw new InvalidOperationException("Can't get primary monitor dpi");
        }

        GetDpiForMonitor(monitor, MonitorDpiType.MDT_EFFECTIVE_DPI, out uint dpiX, out uint dpiY);
        return (dpiX, dpiY);
    }

    public static (double pixelWidth, double pixelHeight) ConvertLogicalToPixels(double logicalWidth, double logicalHeight) {
        var (dpiX, dpiY) = GetPrimaryMonitorDpi();

        // 96 DPI is the 100% baseline: at 144 DPI, a width of 200 becomes 200 * 144 / 96 = 300
        // pixels.
        double pixelWidth = logicalWidth * dpiX / 96.0;
        double pixelHeight = logicalHeight * dpiY / 96.0;

        return (pixelWidth, pixelHeight);
    }
}
