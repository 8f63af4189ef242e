using System;
using System.IO;
using System.Linq;

namespace mireza.Migration.Core.EmailArchive;

/// <summary>
/// Byte Array Parsing Extensions
/// </summary>
public static class ByteParserExtensions
{
    /// <summary>
    /// Read a single line from a stream.
    /// </summary>
    /// <param name="fromStream">The Stream</param>
    /// <param name="lineBreak">line break character(s)</param>
    /// <param name="toStream">The output stream.</param>
    /// <returns>
    /// the length of the line in bytes
    /// </returns>
    public static long ReadLineOfBytes(this Stream fromStream, byte[] lineBreak, MemoryStream toStream)
    {
        // The output stream is reused and cleared for each line. A returned line keeps its break
        // bytes at the end.
        toStream.SetLength(0);

        int read = fromStream.ReadByte();
        while (read != -1)
        {
            toStream.WriteByte((byte)read);
            // The full break sequence is compared only when the last break byte arrives, which
            // avoids scanning on every byte.
            if (read == lineBreak.Last() &&
                HasEol(toStream, lineBreak))
            {
                return toStream.Length;
            }
            read = fromStream.ReadByte();
        }

        // Returns -1 only at end of stream with nothing read. A final line without a break returns
        // its length.
        if (read == -1 && toStream.Length == 0)
        {
            return -1;
        }

        return toStream.Length;
    }

    private static bool HasEol(MemoryStream toStream, byte[] lineBreak)
    {

        if (toStream.Length < lineBreak.Length)
        {
            return false;
        }

        for (int i = lineBreak.Length; i > 0; i--)
        {
            // GetBuffer avoids a copy. It is only valid up to Length, which is why the indexing is
            // relative to Length.
            if (toStream.GetBuffer()[toStream.Length - i] != lineBreak[lineBreak.Length - i])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Determines whether first chars of [the specified line] start with [the specified character].
    /// </summary>
    /// <param name="arr">Byte line To parse</param>
    /// <param name="bytes">chars to check</param>
    /// <param name="offset">The quote offset.</param>
    /// <returns></returns>
    public static bool StartsWith(this byte[] arr, byte[] bytes, int offset = 0)
    {
        if (arr == null || arr.Length == 0)
        {
            return false;
        }

        // The quote bytes are matched at the offset. For example, for a line of 5 bytes, offset 3
        // and 3 check bytes, the check fails because only 2 bytes remain.
        if (arr.Length - offset < bytes.Length)
        {
            return false;
        }

        foreach (byte c in bytes)
        {
            if (arr[offset++] != c)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Determines whether first chars of [the specified line] start with [the specified character].
    /// </summary>
    /// <param name="arr">Byte line To parse</param>
    /// <param name="quote">quote chars</param>
    /// <param name="bytes">chars to check</param>
    /// <returns>true, if line starts with given bytes</returns>
    public static bool StartsWith(this byte[] arr, byte[] quote, byte[] bytes)
    {
        if (arr == null || arr.Length == 0)
        {
            return false;
        }

        if (arr.Length < quote.Length + bytes.Length)
        {
            return false;
        }

        if (!arr.StartsWith(quote))
        {
            return false;
        }

        int offset = 0;
        while (arr.StartsWith(quote, offset += quote.Length)) { };

        return arr.StartsWith(bytes, offset);
    }

    /// <summary>
    /// Removes offset length from array beginning.
    /// </summary>
    /// <param name="line">The bytes.</param>
    /// <param name="trimLength">Length of the quote.</param>
    /// <returns>copy of the line, without the trimmed characters </returns>
    public static byte[] TrimStart(this byte[] line, int trimLength)
    {
        // If the trim is longer than the line, the same array is returned rather than a copy.
        if (trimLength > line.Length)
        {
            return line;
        }

        byte[] bytes = new byte[line.Length - trimLength];
        Array.Copy(line, trimLength, bytes, 0, line.Length - trimLength);
        return bytes;
    }
}
