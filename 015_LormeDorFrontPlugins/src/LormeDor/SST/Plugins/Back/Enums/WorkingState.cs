/*
 * Working modes with fixed, non-consecutive integer values from 1 to 20.
 */
namespace LormeDor.SST.Plugins.Back.Enums
{
    public enum WorkingState
    {
        Testing = 1,
        Exhibition = 5,
        Full = 10,
        Preorder = 12,
        TableStation = 15,
        ScreenPayment = 20
    }
}
