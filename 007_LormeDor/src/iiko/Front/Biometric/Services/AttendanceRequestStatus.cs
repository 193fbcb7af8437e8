namespace LormeDor.iiko.Front.Biometric.Services
{
    /// <summary>
    /// The outcome of a time-control scan that the notification shows.
    /// </summary>
    public enum AttendanceRequestStatus
    {
        Opened,
        Closed,
        AlredyOpened,
        AlredyClosed,
        NotOpened,
        NotClosed,
        UnknownError
    }
}
