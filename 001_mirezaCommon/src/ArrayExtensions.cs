/*
 * Array helpers: a null-or-empty test and a byte copy that picks its copying method by size.
 */
namespace mireza.Common;

using System;

public static class ArrayExtensions
{
    public static bool IsNullOrEmpty<T>(this T[] array)
    {
        return array == null || array.Length == 0;
    }

    public static void FastCopy(this byte[] fromBuffer, int sourceOffset, byte[] toBuffer, int destOffset, int count)
    {
        // Under 100 bytes an element loop copies; larger counts go to Buffer.BlockCopy. A count of
        // zero or below copies nothing.
        if (count < 100)
        {
            for (int j = 0; j < count; j++)
            {
                toBuffer[destOffset + j] = fromBuffer[sourceOffset + j];
            }
        }
        else
        {
            Buffer.BlockCopy(fromBuffer, sourceOffset, toBuffer, destOffset, count);
        }
    }
}
