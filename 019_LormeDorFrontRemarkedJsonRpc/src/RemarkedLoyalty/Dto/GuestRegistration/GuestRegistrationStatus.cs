/*
 * Values start at 1, so the default value 0 matches no named member.
 */
namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.GuestRegistration
{
    public enum GuestRegistrationStatus
    {
        New = 1,
        Old = 2
    }
}
