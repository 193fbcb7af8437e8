
/*
 * Declares one operation that records a text message with an integer level.
 */
namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces
{
    internal interface ICommonService
    {
        void AddMessage(string message, int level);
    }
}
