namespace Get.Component.KioskExternalOperations.Enums
{
    /// <summary>
    /// Where the kiosk puts an additional print entry on its receipt.
    /// </summary>
    public enum AdditionalPrintDataType
    {
        ClientAddress
    }
}
