/*
 * Visual settings for a screen: rotation, currency labels, a layout and a color palette keyed by
 * name. Static tables list the palette keys each layout uses and give dark and light default
 * colors for each layout. Equals compares the plain settings first and then the palettes. Palettes
 * count as equal only when both layouts match, and any exception during the comparison yields
 * false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LormeDor.SST.Plugins.Back.Data.DTO
{
    public class VisualConfig
    {
        [JsonProperty("rotation")]
        public int Rotation { get; set; }

        /// <summary>
        /// A single char, so only one-character symbols fit.
        /// </summary>
        [JsonProperty("currencySymbol")]
        public char CurrencySymbol { get; set; }

        [JsonProperty("currencyLabel")]
        public string CurrencyLabel { get; set; }

        [JsonProperty("currencyFullLabel")]
        public string CurrencyFullLabel { get; set; }

        [JsonProperty("kopeckLabel")]
        public string KopeckLabel { get; set; }

        /// <summary>
        /// StringEnumConverter writes the layout as its name, such as "Basic", rather than as a
        /// number, and reads it back the same way.
        /// </summary>
        [JsonProperty("layout")]
        [JsonConverter(typeof(StringEnumConverter))]
        public LayoutType Layout { get; set; }

        /// <summary>
        /// A public field that starts empty, so a payload without colorPalette leaves an empty
        /// dictionary.
        /// </summary>
        [JsonProperty("colorPalette")]
        public Dictionary<string, string> ColorPalette = new Dictionary<string, string>();

        /// <summary>
        /// Lists the palette keys for each layout. The dark and light tables below use exactly
        /// these key sets for Basic and Sandwitch. Only those two layouts have entries, so looking
        /// up None throws KeyNotFoundException. The capacity of 4 is only an initial size.
        /// </summary>
        public static Dictionary<LayoutType, List<string>> LayoutPaletteOptions = new Dictionary<LayoutType, List<string>>(4)
        {
            [LayoutType.Basic] = new List<string>()
            {
                "accent",
                "acceptButton",
                "background",
                "cancelButton",
                "disabledButton",
                "elementBackground",
                "secondaryTextColor",
                "text"
            },
            [LayoutType.Sandwitch] = new List<string>
            {
                "acceptButton",
                "background",
                "bottomPanel",
                "cancelButton",
                "cartBackground",
                "dishCardTextColor",
                "dishCardItemColor",
                "disabledButton",
                "elementBackground",
                "logoBackground",
                "removeButton",
                "text"
            }
        };
        /// Dark theme. Acess: VisualConfig.DarkPallets[layoutType]["key"]
        public static Dictionary<LayoutType, Dictionary<string, string>> DarkPallets = new Dictionary<LayoutType, Dictionary<string, string>>(4)
        {
            [LayoutType.Basic] = new Dictionary<string, string>()
               {
                   ["accent"] = "#808080",
                   ["acceptButton"] = "#22b273",
                   ["background"] = "#4d4d4d",
                   ["cancelButton"] = "#be272d",
                   ["disabledButton"] = "#808080",
                   ["elementBackground"] = "#333333",
                   ["secondaryTextColor"] = "#c9c9c9",
                   ["text"] = "#ffffff"

                },
                [LayoutType.Sandwitch] = new Dictionary<string, string>()
                {
                    ["acceptButton"] = "#dd2326",
                    ["background"] = "#0e5aa7",
                    ["bottomPanel"] = "#0e5aa7",
                    ["cancelButton"] = "#0a437c",
                    ["cartBackground"] = "#0e5aa7",
                    ["dishCardTextColor"] = "#ffffff",
                    ["dishCardItemColor"] = "#0e5aa7",
                    ["disabledButton"] = "#dd2326",
                    ["elementBackground"] = "#ffffff",
                    ["logoBackground"] = "#0e5aa7",
                    ["removeButton"] = "#dd2326",
                    ["text"] = "#000000"
                },
        };

        /// Light theme. Acess: VisualConfig.LightPallets[layoutType]["key"]
        public static Dictionary<LayoutType, Dictionary<string, string>> LightPallets = new Dictionary<LayoutType, Dictionary<string, string>>(4)
        {
            [LayoutType.Basic] = new Dictionary<string, string>()
            {
                ["accent"] = "#4d4d4d",
                ["acceptButton"] = "#22b273",
                ["background"] = "#ffffff",
                ["cancelButton"] = "#be272d",
                ["disabledButton"] = "#808080",
                ["elementBackground"] = "#ffffff",
                ["secondaryTextColor"] = "#808080",
                ["text"] = "#4d4d4d"
            },

            [LayoutType.Sandwitch] = new Dictionary<string, string>()
            {
                ["acceptButton"] = "",
                ["background"] = "",
                ["bottomPanel"] = "",
                ["cancelButton"] = "",
                ["cartBackground"] = "",
                ["dishCardTextColor"] = "",
                ["dishCardItemColor"] = "",
                ["disabledButton"] = "",
                ["elementBackground"] = "",
                ["logoBackground"] = "",
                ["removeButton"] = "",
                ["text"] = ""
            }
        };

        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }

                // Any object that is not a VisualConfig makes the as cast return null, so it
                // compares unequal.
                var box = obj as VisualConfig;

                if (box == null)
                {
                    return false;
                }

                bool rotationEqual = Rotation == box.Rotation;
                bool currencySymbolEqual = CurrencySymbol == box.CurrencySymbol;
                bool currencyLabelEqual = CurrencyLabel == box.CurrencyLabel;
                bool currencyFullLabelEqual = CurrencyFullLabel == box.CurrencyFullLabel;
                bool kopeckLabelEqual = KopeckLabel == box.KopeckLabel;
                bool layoutEqual = Layout == box.Layout;
                // Called even when the layouts differ. CompareDictionary then returns false by
                // itself, so layoutEqual and paletteEqual agree in that case.
                bool paletteEqual = CompareDictionary(Layout, box.Layout, ColorPalette, box.ColorPalette);

                return rotationEqual &&
                       currencySymbolEqual &&
                       currencyLabelEqual &&
                       currencyFullLabelEqual &&
                       kopeckLabelEqual &&
                       layoutEqual &&
                       paletteEqual;
            }
            catch (Exception)
            {
                // Any exception in the comparisons, such as one from a null palette, ends here as
                // unequal instead of propagating.
                return false;
            }
        }

        /// <summary>
        /// Walks the first palette and looks each of its keys up in the second. result starts null
        /// and is ANDed with each value match, so a single mismatch makes it false. Example: old
        /// {text: "a", accent: "b"} against new {text: "a", accent: "c"} gives true after the first
        /// match and false after the mismatch. With an empty first palette no loop runs and result
        /// stays null, so the answer is whether the second palette is empty too.
        /// </summary>
        private static bool CompareDictionary(LayoutType layoutTypeOld, LayoutType layoutTypeNew, Dictionary<string, string> keyValuePairsOld, Dictionary<string, string> keyValuePairsNew)
        {
            bool? result = null;
            if (layoutTypeOld == layoutTypeNew)
            {
                foreach (var item in keyValuePairsOld)
                {
                    // The indexer throws KeyNotFoundException for a key absent from the second
                    // palette, and Equals catches that and reports false.
                    result = result.HasValue ? item.Value == keyValuePairsNew[item.Key] && result.Value : item.Value == keyValuePairsNew[item.Key];
                }

                return result ?? keyValuePairsNew.Count == 0;

            }
            // Different layouts never compare equal, whatever the palettes hold.
            return false;
        }
    }
    /// <summary>
    /// StringEnumConverter uses the member names, which here match the Description texts. None has
    /// no entry in the static palette tables.
    /// </summary>
    public enum LayoutType
    {
        [Description("None")]
        None,
        [Description("Basic")]
        Basic,
        [Description("Sandwitch")]
        Sandwitch
    }
}
