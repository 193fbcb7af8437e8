using System.Runtime.Serialization;

namespace LormeDor.Front.Remarked.JsonRpc.PluginSettings
{
    public enum ScanType
    {
        /// <summary>
        /// Mask expects the card id and pin as a query parameter.
        /// </summary>
        [EnumMember(Value = "mask")] Mask, // Ожидаем ссылку вида .../xxx-xxx-xxx?pn=xxxxxx
        /// <summary>
        /// Prefix expects the card id and pin as path segments.
        /// </summary>
        [EnumMember(Value = "prefix")] Prefix, //Ожидаем ссылку вида .../cards/card/xxx-xxx-xxx/pin/xxxxxx
        /// <summary>
        /// Regex expects a regular expression that the scanned value must match.
        /// </summary>
        [EnumMember(Value = "regex")] Regex
    }
}
