/*
 * Declares a single operation that adds a message with an integer level.
 */
namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services.Interfaces
{
    internal interface ICommonService
    {
        void AddMessage(string message, int level);
    }
}
