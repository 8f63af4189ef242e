using System.Collections;

namespace mireza.Common
{
    /// <summary>
    /// A set of up to 32 flags kept as one int (bit 0 = flag 0), e.g. column preferences stored in
    /// one database column. Written by data for 060/059 ConnectionBatchUserColumnPreferencesModel.
    /// </summary>
    public static class BitArrayHelper
    {
        public static BitArray IntToBitArray(int value)
        {
            return new BitArray(new[] { value });
        }

        /// <summary>
        /// Flags beyond the 32nd cannot be kept in an int and throw.
        /// </summary>
        public static int BitArrayToInt(BitArray bitArray)
        {
            if (bitArray == null)
            {
                throw new ArgumentNullException(nameof(bitArray));
            }

            if (bitArray.Length > 32)
            {
                throw new ArgumentException("A bit array of more than 32 flags does not fit in an int.", nameof(bitArray));
            }

            var result = new int[1];
            bitArray.CopyTo(result, 0);
            return result[0];
        }
    }
}
