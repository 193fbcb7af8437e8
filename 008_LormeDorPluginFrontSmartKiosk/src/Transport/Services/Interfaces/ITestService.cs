/*
 * Exposes a flag for test data and an operation that initializes it.
 */
namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces
{
    internal interface ITestService
    {
        bool TestDataInitiated { get; set; }
        void InitTestData();
    }
}
