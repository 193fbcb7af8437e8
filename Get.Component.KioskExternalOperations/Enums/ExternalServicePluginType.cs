namespace Get.Component.KioskExternalOperations.Enums
{
    /// <summary>
    /// The kind of service a plugin offers the kiosk; it decides which external operations are registered.
    /// </summary>
    public enum ExternalServicePluginType
    {
        /// <summary>Adds data to the kiosk's receipt: GetOrderAdditionalPrintInfoExternal.</summary>
        FiscalizationService
    }
}
