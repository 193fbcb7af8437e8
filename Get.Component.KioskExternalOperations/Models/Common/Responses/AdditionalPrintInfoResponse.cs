using Get.Component.KioskExternalOperations.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.Component.KioskExternalOperations.Models.Common.Responses
{
    /// <summary>
    /// One entry for the kiosk's receipt: a code (printed as QR) and its text.
    /// </summary>
    public class AdditionalPrintInfoResponse
    {
        public AdditionalPrintInfoResponse(string code, AdditionalPrintDataType type, string text)
        {
            Code = code;
            Type = type;
            Text = text;
        }

        public string Code { get; }

        [JsonConverter(typeof(StringEnumConverter))]
        public AdditionalPrintDataType Type { get; }

        public string Text { get; }
    }
}
