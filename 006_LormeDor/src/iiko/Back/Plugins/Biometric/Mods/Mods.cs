namespace LormeDor.iiko.Back.Plugins.Biometric.Mods
{
    /// <summary>
    /// Mode of a position on the front: biometric sign-in (Main) or time control. The front reads the names.
    /// </summary>
    public enum Mods
    {
        Main,
        TimeControl
    }
}
