namespace LormeDor.iiko.Back.Plugins.Biometric.Utility
{
    /// <summary>
    /// The plugin's utility namespace: the cache and POS-server client files import it; nothing in it is used yet.
    /// </summary>
    internal static class UtilityNamespace
    {
    }
}
