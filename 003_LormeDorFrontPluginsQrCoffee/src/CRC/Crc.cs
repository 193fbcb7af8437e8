namespace LormeDor.Front.Plugins.QrCoffee.CRC
{
    /// <summary>
    /// The CRC the plugin's unused <c>_crc</c> field is created with; no line of the plugin computes one.
    /// </summary>
    public class Crc
    {
        public Crc(Parameters parameters)
        {
        }
    }
}
