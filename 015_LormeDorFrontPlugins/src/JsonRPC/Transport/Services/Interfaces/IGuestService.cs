/*
 * Declares the guest calls, each taking a user session string: identify a guest by identifier and
 * type, hold a payment or an authorization under a payment system key, and cancel by that key.
 */
using LormeDor.Front.Plugins.JsonRPC.DTO;


namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services.Interfaces
{
    /// <summary>
    /// Сервис для работы с гостями
    /// </summary>
    internal interface IGuestService
    {
        GuestIdentificationResult Identify(string identifier, IdentifierType identifierType, string userSession);

        PaymentHoldResult HoldPayment(string guestId, string paymentSystemKey, int paymentSum, string userSession);

        AuthHoldResult HoldAuth(string extPaymentId, string paymentSystemKey, string extPaymentPass, string userSession);
        
        string CancelPayment(string paymentSystemKey, string userSession);
    }
}
