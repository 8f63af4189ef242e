using System.Security.Cryptography;

namespace mireza.Common.Cryptography
{
    /// <summary>
    /// CRC-32C (Castagnoli, reflected polynomial 0x82F63B78), the checksum Google Cloud Storage
    /// reports for objects; the 4-byte result is big-endian, as the service encodes it.
    /// </summary>
    public class Crc32C : HashAlgorithm
    {
        private const uint Polynomial = 0x82F63B78u;
        private static readonly uint[] Table = BuildTable();
        private uint _crc;

        public Crc32C()
        {
            HashSizeValue = 32;
            Initialize();
        }

        public static new Crc32C Create()
        {
            return new Crc32C();
        }

        public override void Initialize()
        {
            _crc = 0xFFFFFFFFu;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            var crc = _crc;
            for (var i = ibStart; i < ibStart + cbSize; i++)
            {
                crc = Table[(crc ^ array[i]) & 0xFF] ^ (crc >> 8);
            }

            _crc = crc;
        }

        protected override byte[] HashFinal()
        {
            var value = _crc ^ 0xFFFFFFFFu;
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        private static uint[] BuildTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                var entry = i;
                for (var bit = 0; bit < 8; bit++)
                {
                    entry = (entry & 1) != 0 ? (entry >> 1) ^ Polynomial : entry >> 1;
                }

                table[i] = entry;
            }

            return table;
        }
    }
}
