using System;
using System.Buffers;
using System.Runtime.CompilerServices;

namespace mireza.Common
{
    /// <summary>
    /// Provides common functions that work on arrays.
    /// </summary>
    public static class ArrayExtensions
    {
        /// <summary>
        /// Check if array is null or empty.
        /// </summary>
        /// <param name="array">Array to check</param>
        /// <returns>True if array is null or empty</returns>
        public static bool IsNullOrEmpty<T>(this T[] array)
        {
            // A null array counts as empty, so callers need no separate null check.
            return (array == null || array.Length == 0);
        }

        /// <summary>
        /// Copies count bytes. Below 100 bytes an element loop runs instead of Buffer.BlockCopy, so
        /// a zero or negative count copies nothing and throws nothing.
        /// </summary>
        public static void FastCopy(
         this byte[] fromBuffer, int sourceOffset,
         byte[] toBuffer, int destOffset, int count)
        {
            if (count < 100)
            {
                for (int i = 0; i < count; i++)
                {
                    toBuffer[destOffset + i] =
                        fromBuffer[sourceOffset + i];
                }
            }
            else
            {
                Buffer.BlockCopy(fromBuffer, sourceOffset, toBuffer, destOffset, count);
            }
        }
    }
}
