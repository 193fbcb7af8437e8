namespace LormeDor.Front.DradeNo.JsonRpc.ProcessingRequests.DTOs
{
    /// <summary>
    /// Статус подтверждения платежа.
    /// </summary>
    public enum PrePayStatusType
    {
        /// <summary>
        /// Без предоплаты (используется в случаях ресторана без предоплаты или метода Bank/Cash вместо Card).
        /// </summary>
        WithoutPrePay = 0,

        /// <summary>
        /// Предоплата успешно зашла.
        /// </summary>
        PrePayAdded = 1,

        /// <summary>
        /// Предоплата не зашла.
        /// </summary>
        PrePayFailed = 2,

        /// <summary>
        /// Предоплата произойдёт в будущем.
        /// </summary>
        DeferredPrePay = 3
    }
}
