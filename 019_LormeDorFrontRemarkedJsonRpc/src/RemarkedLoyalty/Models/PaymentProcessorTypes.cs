/*
 * Payment processor kinds, either bonuses or certificates.
 */
namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Models
{
    public enum PaymentProcessorTypes
    {
        Bonuses,
        Certificates
    }
}
