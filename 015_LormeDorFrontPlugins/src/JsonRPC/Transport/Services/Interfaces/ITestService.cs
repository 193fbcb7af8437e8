/*
 * Declares a test-data setup call with a settable flag named for whether it has run.
 */
namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services.Interfaces
{
    interface ITestService
    {
        bool TestDataInitiated { get; set; }

        void InitTestData();
    }
}
