/*
 * Cash and card payment kinds, with explicit values 0 and 1.
 */
namespace LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto
{
    public enum ApiPaymentType
    {
        Cash = 0,
        Card = 1
    }
}
