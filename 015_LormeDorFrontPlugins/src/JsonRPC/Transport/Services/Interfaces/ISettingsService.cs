using LormeDor.SST.Data.DTO;
using LormeDor.SST.Plugins.Back.Data.DTO;

namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services.Interfaces
{
    internal interface ISettingsService
    {
        VisualConfig GetTheme();

        SSTConfig GetConfig();
    }
}
