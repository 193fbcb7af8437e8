/*
 * Data object for a popup, sent as JSON with keys "message" and "type"; the type is written as its
 * enum name. Two popups are equal when both the message text and the type match.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dtos.ShowCustomInfo
{
    public class Popup
    {
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("type")]
        public PopupType Type { get; set; }

        public override bool Equals(object obj)
        {
            if (!(obj is Popup popup))
            {
                return false;
            }

            return string.Equals(popup.Message, Message) && Equals(popup.Type, Type);
        }
    }
}
