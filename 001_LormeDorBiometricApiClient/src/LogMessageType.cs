namespace LormeDor.Biometric.ApiClient
{
    /// <summary>
    /// Уровень сообщения, которое клиент передаёт в MessageNotify.
    /// </summary>
    public enum LogMessageType
    {
        Info,
        Error
    }
}
