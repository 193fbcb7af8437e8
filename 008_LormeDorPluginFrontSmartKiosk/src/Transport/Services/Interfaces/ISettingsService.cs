using LormeDor.Plugin.Back.SmartKiosk.Data.DTO;
using LormeDor.SST.Data.DTO;

namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces
{
    internal interface ISettingsService
    {
        /// <summary>The calling kiosk's visual config.</summary>
        VisualConfig GetTheme();

        /// <summary>The calling kiosk's whole config.</summary>
        SSTConfig GetConfig();
    }
}
