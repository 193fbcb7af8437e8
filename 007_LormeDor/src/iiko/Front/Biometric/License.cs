namespace LormeDor.iiko.Front.Biometric
{
    /// <summary>
    /// Licence codes checked for the product's modules.
    /// </summary>
    public enum License
    {
        GetIDDevice = 36029701,
        GetIDFace = 36050118,
        GetIDServer = 36029602,
        Payment = 21016318,
        ApiFront = 19011701,
    }
}
