/*
 * Holds one internal constant naming the sender for this namespace.
 */
namespace LormeDor.Front.Remarked.JsonRpc
{
    internal class Consts
    {
        internal const string Sender = "Remarked Loyalty";
    }
}
