/*
 * Three kinds of authorization an order can carry; the filtered grid fill counts each kind in its
 * total row.
 */
namespace LormeDor.iiko.Back.Plugins.Biometric.FireBaseApiClient
{
    public enum AuthorizeType
    {
        Pin,
        Card,
        Finger
    }
}
