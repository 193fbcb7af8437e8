using System.Text;

namespace LormeDor.Plugin.Back.SmartKiosk.AssemblySettings
{
    /// <summary>
    /// Plain field container. Unset strings are null and unset numbers are 0.
    /// </summary>
    public class SettingsData
    {
        #region public fields

        public string ServerAddress;
        public string ServerToken;
        public int Timeout;
        public string Version;
        public int Threshold;
        public string IikoServerAddress;
        public int RetryCount; // Количество попыток попытки повторного подключения к iiko
        public int SyncMinutesCount; // Количество минут до следующей попытки синхронизации данных
        public string SentryKey;

        public string UserName;
        public string Password;
        #endregion public fields
        /// <summary>
        /// Dumps every field on its own line between two marker lines, with secret values masked.
        /// A null string prints as its label alone.
        /// </summary>
        public string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("###############CONFIG###############");
            sb.AppendLine("Server address: " + ServerAddress);
            sb.AppendLine("Server token: " + Mask(ServerToken));
            sb.AppendLine($"Timeout: {Timeout}");
            sb.AppendLine("Version: " + Version);
            sb.AppendLine($"Threshold: {Threshold}");
            sb.AppendLine("Iiko server address: " + IikoServerAddress);
            sb.AppendLine($"Retry count: {RetryCount}");
            sb.AppendLine($"Sync minutes count: {SyncMinutesCount}");
            sb.AppendLine("Sentry key: " + Mask(SentryKey));
            sb.AppendLine("User name: " + UserName);
            sb.AppendLine("Password: " + Mask(Password));
            sb.AppendLine("####################################");
            return sb.ToString();
        }

        private static string Mask(string value)
        {
            return value == null ? null : "********";
        }
    }
}
