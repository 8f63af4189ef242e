using System.Security.Cryptography;

namespace mireza.Common.Cryptography
{
    /// <summary>
    /// OneDrive's QuickXorHash: every input byte is XORed into a 160-bit block at a position that
    /// moves 11 bits per byte, and the total length is XORed into the last 8 bytes at the end. The
    /// 20-byte result is what OneDrive reports (base64) as a file's quickXorHash.
    /// </summary>
    public class QuickXorHash : HashAlgorithm
    {
        private const int BitsInLastCell = 32;
        private const byte Shift = 11;
        private const int WidthInBits = 160;

        private ulong[] _data;
        private long _lengthSoFar;
        private int _shiftSoFar;

        public QuickXorHash()
        {
            HashSizeValue = WidthInBits;
            Initialize();
        }

        public static new QuickXorHash Create()
        {
            return new QuickXorHash();
        }

        public override void Initialize()
        {
            _data = new ulong[(WidthInBits - 1) / 64 + 1];
            _shiftSoFar = 0;
            _lengthSoFar = 0;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            unchecked
            {
                int currentShift = _shiftSoFar;
                // The bit vector is split into 64-bit cells; the last cell holds only 32 bits.
                int vectorArrayIndex = currentShift / 64;
                int vectorOffset = currentShift % 64;
                int iterations = Math.Min(cbSize, WidthInBits);

                for (int i = 0; i < iterations; i++)
                {
                    bool isLastCell = vectorArrayIndex == _data.Length - 1;
                    int bitsInVectorCell = isLastCell ? BitsInLastCell : 64;

                    // Bytes i, i + 160, i + 320 ... all land on the same bit position.
                    if (vectorOffset <= bitsInVectorCell - 8)
                    {
                        for (int j = ibStart + i; j < cbSize + ibStart; j += WidthInBits)
                        {
                            _data[vectorArrayIndex] ^= (ulong)array[j] << vectorOffset;
                        }
                    }
                    else
                    {
                        // The byte straddles two cells.
                        int index1 = vectorArrayIndex;
                        int index2 = isLastCell ? 0 : vectorArrayIndex + 1;
                        byte low = (byte)(bitsInVectorCell - vectorOffset);

                        byte xoredByte = 0;
                        for (int j = ibStart + i; j < cbSize + ibStart; j += WidthInBits)
                        {
                            xoredByte ^= array[j];
                        }
                        _data[index1] ^= (ulong)xoredByte << vectorOffset;
                        _data[index2] ^= (ulong)xoredByte >> low;
                    }

                    vectorOffset += Shift;
                    while (vectorOffset >= bitsInVectorCell)
                    {
                        vectorArrayIndex = isLastCell ? 0 : vectorArrayIndex + 1;
                        vectorOffset -= bitsInVectorCell;
                        isLastCell = vectorArrayIndex == _data.Length - 1;
                        bitsInVectorCell = isLastCell ? BitsInLastCell : 64;
                    }
                }

                // The starting position for the next block.
                _shiftSoFar = (int)((_shiftSoFar + (long)Shift * (cbSize % WidthInBits)) % WidthInBits);
            }

            _lengthSoFar += cbSize;
        }

        protected override byte[] HashFinal()
        {
            // The cells are laid out little-endian, then cut to 160 bits.
            byte[] rgb = new byte[(WidthInBits - 1) / 8 + 1];
            for (int i = 0; i < _data.Length - 1; i++)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(_data[i]), 0, rgb, i * 8, 8);
            }
            Buffer.BlockCopy(BitConverter.GetBytes(_data[_data.Length - 1]), 0, rgb, (_data.Length - 1) * 8, rgb.Length - (_data.Length - 1) * 8);

            // The file length is XORed into the last 8 bytes.
            byte[] lengthBytes = BitConverter.GetBytes(_lengthSoFar);
            for (int i = 0; i < lengthBytes.Length; i++)
            {
                rgb[WidthInBits / 8 - lengthBytes.Length + i] ^= lengthBytes[i];
            }

            return rgb;
        }
    }
}
