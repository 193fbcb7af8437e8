/*
 * Holds theme colors as hex strings, plus a currency symbol and a rotation, and converts between
 * hex strings and Color.
 */
using System.Drawing;

namespace LormeDor.SST.Data.DTO
{
    public class SSTTheme
    {
        public string background { get; set; } = "#FFFFFFFF";
        public string elementBackground { get; set; } = "#FFFFFFFF";
        public string secondaryTextColor { get; set; } = "#FFFFFFFF";
        public string cancelButton { get; set; } = "#FFFFFFFF";
        public string acceptButton { get; set; } = "#FFFFFFFF";
        public string accent { get; set; } = "#FFFFFFFF";
        public string text { get; set; } = "#FFFFFFFF";
        public string disabledButton { get; set; } = "#FFFFFFFF";
        public char currencySymbol { get; set; } = '$';

        public int rotation { get; set; }

        /// <summary>
        /// Drops the first character, and for eight digits also drops the leading alpha pair, then
        /// reads the red, green and blue pairs; "#FF102030" gives R 16, G 32, B 48, fully opaque.
        /// </summary>
        public static Color ConvertColor(string colorStr)
        {
            colorStr = colorStr.Remove(0, 1);
            if (colorStr.Length == 8)
            {
                colorStr = colorStr.Substring(2);
            }
            return Color.FromArgb(System.Convert.ToInt32(colorStr.Substring(0, 2), 16), System.Convert.ToInt32(colorStr.Substring(2, 2), 16), System.Convert.ToInt32(colorStr.Substring(4, 2), 16));
        }

        /// <summary>
        /// Writes only RGB, so alpha is lost; "#FF102030" comes back as "#102030".
        /// </summary>
        public static string ConvertColor(Color color)
        {
            return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        }
    }
}
