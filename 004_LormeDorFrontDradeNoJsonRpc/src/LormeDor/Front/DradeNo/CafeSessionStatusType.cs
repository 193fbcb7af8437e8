/*
 * Two states of a cafe session: Open (0) and Closed (1).
 */
namespace LormeDor.Front.DradeNo
{
    public enum CafeSessionStatusType
    {
        Open = 0,
        Closed = 1
    }
}
