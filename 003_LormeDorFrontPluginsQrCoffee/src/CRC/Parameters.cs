namespace LormeDor.Front.Plugins.QrCoffee.CRC
{
    /// <summary>
    /// A CRC algorithm in the usual parameter model: width, polynomial, initial value, input and
    /// output reflection, final XOR, and the check value (the CRC of "123456789").
    /// </summary>
    public class Parameters
    {
        public Parameters(string name, int width, ulong poly, ulong init, bool refIn, bool refOut, ulong xorOut, ulong check)
        {
        }
    }
}
