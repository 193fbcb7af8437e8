namespace LormeDor.Front.Plugins.AzsLoyalty.WebApiClient.Dto
{
    /// <summary>
    /// Тип бонуса
    /// </summary>
    public enum BonusType : int
    {
        /// <summary>
        /// Numeric values are fixed; keep them when adding members.
        /// </summary>
        Money = 0,
        Ware = 1
    }
}
