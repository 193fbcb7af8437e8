namespace LormeDor.iiko.Back.Plugins.Biometric
{
    /// <summary>
    /// Настройки из конфига
    /// </summary>
    public class SettingsJsonDTO
    {
        public string serverAddress;
        public int timeout;

        /// <summary>
        /// Base address of the order store used by FireBaseClient.
        /// </summary>
        public string firebaseAddress;
    }
}
