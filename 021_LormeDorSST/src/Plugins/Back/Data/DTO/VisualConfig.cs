/*
 * Defines the layout kinds and the visual settings that travel as JSON, plus built-in dark and
 * light colour palettes for the Basic and Sandwitch layouts. The static tables are keyed by
 * layout, then by palette key name, and the per-instance ColorPalette uses the same key names.
 * Equals compares the scalar settings and the layout, then hands the palette comparison to
 * CompareDictionary and turns any exception into false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LormeDor.SST.Plugins.Back.Data.DTO
{
    /// <summary>
    /// The Description texts repeat the member names; StringEnumConverter on Layout writes the
    /// member name, such as "Sandwitch", not the number.
    /// </summary>
    public enum LayoutType
    {
        [Description("None")]
        None,
        [Description("Basic")]
        Basic,
        [Description("Sandwitch")]
        Sandwitch,
        [Description("Default")]
        Default
    }

    public class VisualConfig
    {
        /// <summary>
        /// Key names each layout's palette uses; the dark and light tables below carry the same
        /// keys per layout. Only Basic and Sandwitch have entries, so indexing with None or Default
        /// throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<LayoutType, List<string>> LayoutPaletteOptions = new Dictionary<LayoutType, List<string>>
        {
            [LayoutType.Basic] = new List<string>{
                "accent",
                "acceptButton",
                "background",
                "cancelButton",
                "disabledButton",
                "elementBackground",
                "secondaryTextColor",
                "text",
            },
            [LayoutType.Sandwitch] = new List<string>{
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
                "text",
            }
        };
        /// <summary>
        /// Values are #rrggbb hex colours. These static dictionaries are public, mutable and shared
        /// by every instance, so a change made through one reader is seen by all.
        /// </summary>
        public static Dictionary<LayoutType, Dictionary<string, string>> DarkPallets = new Dictionary<LayoutType, Dictionary<string, string>>()
        {
            [LayoutType.Basic] = new Dictionary<string, string>
            {
                ["accent"] = "#808080",
                ["acceptButton"] = "#22b273",
                ["background"] = "#4d4d4d",
                ["cancelButton"] = "#be272d",
                ["disabledButton"] = "#808080",
                ["elementBackground"] = "#333333",
                ["secondaryTextColor"] = "#c9c9c9",
                ["text"] = "#ffffff",
            },
            [LayoutType.Sandwitch] = new Dictionary<string, string>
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
                ["text"] = "#000000",
            }
        };
        /// <summary>
        /// Same key sets as the dark palettes, layout by layout.
        /// </summary>
        public static Dictionary<LayoutType, Dictionary<string, string>> LightPallets = new Dictionary<LayoutType, Dictionary<string, string>>()
        {
            [LayoutType.Basic] = new Dictionary<string, string>
            {
                ["accent"] = "#4d4d4d",
                ["acceptButton"] = "#22b273",
                ["background"] = "#ffffff",
                ["cancelButton"] = "#be272d",
                ["disabledButton"] = "#808080",
                ["elementBackground"] = "#ffffff",
                ["secondaryTextColor"] = "#808080",
                ["text"] = "#4d4d4d",
            },
            [LayoutType.Sandwitch] = new Dictionary<string, string>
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
                ["text"] = "",
            }
        };
        [JsonProperty("rotation")]
        public int Rotation { get; set; }
        /// <summary>
        /// The currency strings are compared in Equals with ordinal string equality, where null
        /// equals null.
        /// </summary>
        [JsonProperty("currencySymbol")]
        public string CurrencySymbol { get; set; }
        [JsonProperty("currencyLabel")]
        public string CurrencyLabel { get; set; }
        [JsonProperty("currencyFullLabel")]
        public string CurrencyFullLabel { get; set; }
        [JsonProperty("currencyName")]
        public string CurrencyName { get; set; }
        [JsonProperty("kopeckLabel")]
        public string KopeckLabel { get; set; }
        /// <summary>
        /// A public field rather than a property; Newtonsoft still serializes it under
        /// colorPalette. It starts empty, so a default instance compares without a null palette.
        /// </summary>
        [JsonProperty("colorPalette")]
        public Dictionary<string, string> ColorPalette = new Dictionary<string, string>();
        [JsonProperty("layout")]
        [JsonConverter(typeof(StringEnumConverter))]
        public LayoutType Layout { get; set; }

        /// <summary>
        /// CurrencyName is not compared, so configs that differ only in it are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null) return false;
                var config = obj as VisualConfig;
                if (config == null) return false;
                var rotationCheck = Rotation == config.Rotation;
                var CurrencySymbolCheck = CurrencySymbol == config.CurrencySymbol;
                var CurrencyLabelCheck = CurrencyLabel == config.CurrencyLabel;
                var CurrencyFullLabelCheck = CurrencyFullLabel == config.CurrencyFullLabel;
                var KopeckLabelCheck = KopeckLabel == config.KopeckLabel;
                var LayoutCheck = Layout == config.Layout;
                // Layout is checked again inside CompareDictionary, and only this side's palette
                // keys are walked.
                var ColorCheck = CompareDictionary(Layout, config.Layout, ColorPalette, config.ColorPalette);
                return rotationCheck && CurrencySymbolCheck && CurrencyLabelCheck && CurrencyFullLabelCheck && KopeckLabelCheck && LayoutCheck && ColorCheck;
            }
            catch(Exception)
            {
                // Reached when the other palette lacks one of this palette's keys, or when a
                // palette is null while the layouts match.
                return false;
            }
        }

        /// <summary>
        /// Palettes count as equal only when both layouts match and every key in the old palette
        /// has the same value in the new one. Keys present only in the new palette are not looked
        /// at. A key missing from the new palette throws KeyNotFoundException. An empty old palette
        /// leaves result null, which counts as equal; callers here catch the exception.
        /// </summary>
        private static bool CompareDictionary(LayoutType layoutTypeOld, LayoutType layoutTypeNew, Dictionary<string, string> keyValuePairsOld, Dictionary<string, string> keyValuePairsNew)
        {
            bool? result = null;
            if (layoutTypeOld == layoutTypeNew)
            {
                foreach (var i in keyValuePairsOld)
                {
                    // Example: old {accent:#808080, text:#ffffff}, new {accent:#808080,
                    // text:#000000}. The first key sets result true; the second gives false &&
                    // true, so false. The loop keeps indexing after a mismatch, so a later missing
                    // key still throws.
                    result = (result.HasValue) ? (i.Value == keyValuePairsNew[i.Key]) && result.Value : i.Value == keyValuePairsNew[i.Key];
                }
                return result ?? true;
            }
            // Differing layouts return false before either palette is touched, so null palettes
            // cannot throw on this path.
            return false;
        }
    }
}
