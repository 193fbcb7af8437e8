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
            Name = name;
            Width = width;
            Poly = poly;
            Init = init;
            RefIn = refIn;
            RefOut = refOut;
            XorOut = xorOut;
            Check = check;
        }

        public string Name { get; }
        public int Width { get; }
        public ulong Poly { get; }
        public ulong Init { get; }
        public bool RefIn { get; }
        public bool RefOut { get; }
        public ulong XorOut { get; }
        public ulong Check { get; }
    }
}
