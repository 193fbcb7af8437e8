/*
 * Names three kinds of change to an item: add, update or delete.
 */
namespace LormeDor.Front.Remarked.JsonRpc
{
    public enum Actions
    {
        Add,       // 0
        Update,    // 1
        Delete     // 2
    }
}
