// Joined from 015/021 WorkingState (LormeDor.SST.Plugins.Back.Enums) with the newer member Normal that 008 answers.
namespace LormeDor.Plugin.Back.SmartKiosk.Enums
{
    public enum WorkingState
    {
        Normal = 0,
        Testing = 1,
        Exhibition = 5,
        Full = 10,
        Preorder = 12,
        TableStation = 15,
        ScreenPayment = 20
    }
}
