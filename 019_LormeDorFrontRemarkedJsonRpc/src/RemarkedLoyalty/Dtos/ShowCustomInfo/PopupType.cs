/*
 * Severity level of a popup: info, warning or error.
 */
namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dtos.ShowCustomInfo
{
    public enum PopupType
    {
        Info,
        Warning,
        Error
    }
}
