namespace LormeDor.Front.Plugins.JsonRPC.iiko
{
    /// <summary>
    /// The add-on's settings the back-office half stores as JSON under "SSTAssembly"; the front reads its Version.
    /// </summary>
    public class SettingsData
    {
        public string ServerAddress;
        public string ServerToken;
        public int Timeout;
        public string Version;
        public int Threshold;
        public string IikoServerAddress;
        public int RetryCount;
        public int SyncMinutesCount;
        public string SentryKey;
        public string UserName;
        public string Password;
    }
}
