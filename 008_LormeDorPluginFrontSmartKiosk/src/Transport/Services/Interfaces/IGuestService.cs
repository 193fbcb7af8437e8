/*
 * Guest operations: identify by identifier and type, hold a payment sum given as int, hold an
 * authorization, cancel a payment and request a ready notification. Every call carries the
 * userSession string.
 */
using LormeDor.Plugin.Front.SmartKiosk.DTOs;

namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces
{
    internal interface IGuestService
    {
        GuestIdentificationResult Identify(string identifier, string identifierType, string userSession);
        PaymentHoldResult HoldPayment(string customerId, int paymentSum, string walletId, string paymentSystemKey, string userSession);
        AuthHoldResult HoldAuth(string extPaymentId, string paymentSystemKey, string extPaymentPass, string userSession);
        string CancelPayment(string paymentSystemKey, string userSession);
        bool NotifyOnReady(string notifyId, string notifyMethod, string userSession);
    }
}
