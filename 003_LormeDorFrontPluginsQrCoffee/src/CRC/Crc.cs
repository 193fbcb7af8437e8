namespace LormeDor.Front.Plugins.QrCoffee.CRC
{
    /// <summary>
    /// Computes the CRC its <see cref="Parameters"/> describe (widths 8 to 64), bit by bit.
    /// </summary>
    public class Crc
    {
        private readonly Parameters _parameters;
        private readonly ulong _mask;
        private readonly ulong _topBit;

        public Crc(Parameters parameters)
        {
            _parameters = parameters;
            _mask = parameters.Width == 64 ? ulong.MaxValue : (1UL << parameters.Width) - 1;
            _topBit = 1UL << (parameters.Width - 1);
        }

        public ulong ComputeHash(byte[] data)
        {
            var crc = _parameters.Init & _mask;
            foreach (var b in data)
            {
                var value = _parameters.RefIn ? Reflect(b, 8) : b;
                crc ^= value << (_parameters.Width - 8);
                for (var i = 0; i < 8; i++)
                {
                    crc = (crc & _topBit) != 0 ? (crc << 1) ^ _parameters.Poly : crc << 1;
                }

                crc &= _mask;
            }

            if (_parameters.RefOut)
            {
                crc = Reflect(crc, _parameters.Width);
            }

            return (crc ^ _parameters.XorOut) & _mask;
        }

        private static ulong Reflect(ulong value, int width)
        {
            ulong result = 0;
            for (var i = 0; i < width; i++)
            {
                result = (result << 1) | ((value >> i) & 1);
            }

            return result;
        }
    }
}
