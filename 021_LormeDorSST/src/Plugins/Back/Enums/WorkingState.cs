/*
 * Working modes with explicit values, so stored numbers survive reordering the members.
 */
namespace LormeDor.SST.Plugins.Back.Enums
{
    public enum WorkingState
    {
        Exhibition = 5,
        Full = 10,
        Preorder = 12,
        TableStation = 15
    }
}
