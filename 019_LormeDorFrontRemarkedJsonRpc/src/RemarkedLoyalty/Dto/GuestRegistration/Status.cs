namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.GuestRegistration
{

    /// <summary>
    /// Статус регистрации
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Values start at 1, so a zero default matches no member.
        /// </summary>
        New = 1,
        Old = 2
    }
}
