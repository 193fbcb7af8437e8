using System.Windows.Media;

namespace LormeDor.SST.Data.DTO
{
    /// <summary>
    /// Palette colours: stored as "#rrggbb" text, shown as WPF brushes, picked in the WinForms colour dialog.
    /// </summary>
    public static class ColorExtensions
    {
        public static SolidColorBrush ConvertColor(this string color) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));

        public static string ConvertColor(this SolidColorBrush brush) =>
            $"#{brush.Color.R:x2}{brush.Color.G:x2}{brush.Color.B:x2}";

        public static Color DColorToMColor(this System.Drawing.Color color) =>
            Color.FromArgb(color.A, color.R, color.G, color.B);
    }
}
