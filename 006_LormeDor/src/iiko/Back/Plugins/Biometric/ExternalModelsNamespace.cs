namespace LormeDor.Biometric.External.Models
{
    /// <summary>
    /// The external models namespace the modes and monitoring tabs import (nothing from it is used; the models are in
    /// LormeDor.Biometric.External.ExternalModels).
    /// </summary>
    internal static class ExternalModelsNamespace
    {
    }
}
