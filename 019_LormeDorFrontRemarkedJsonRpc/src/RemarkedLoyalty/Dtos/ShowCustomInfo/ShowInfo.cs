using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dtos.ShowCustomInfo
{
    /// <summary>
    /// Информация от сервера для показа кассиру: окно и/или всплывающее сообщение.
    /// </summary>
    public class ShowInfo
    {
        [JsonProperty("windows")]
        public Windows Windows { get; set; }

        [JsonProperty("popup")]
        public Popup Popup { get; set; }

        public override bool Equals(object obj)
        {
            // The static Equals treats two nulls as equal, so two ShowInfo objects with neither
            // window nor popup are equal.
            return obj is ShowInfo showInfo && Equals(showInfo.Windows, Windows) && Equals(showInfo.Popup, Popup);
        }

        /// <summary>
        /// The hash uses only one message text; equal objects still share it, since Equals compares
        /// every field.
        /// </summary>
        public override int GetHashCode() => (Windows?.Message ?? Popup?.Message ?? string.Empty).GetHashCode();
    }

    public class Windows
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        public override bool Equals(object obj)
        {
            // Ordinal, case-sensitive comparison; null titles or messages only match null.
            return obj is Windows windows && string.Equals(windows.Title, Title) && string.Equals(windows.Message, Message);
        }

        public override int GetHashCode() => (Message ?? string.Empty).GetHashCode();
    }
}
