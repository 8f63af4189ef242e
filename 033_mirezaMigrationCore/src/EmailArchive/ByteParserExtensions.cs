/*
 * Byte helpers for parsing mail archives: a stream reader that splits input into lines ending with
 * a given byte sequence, plus prefix tests and trimming for those lines. ReadLineOfBytes fills a
 * reusable MemoryStream and uses EqualBufferEnd to detect the terminator.
 */
namespace mireza.Migration.Core.EmailArchive
{
    using System;
    using System.Linq;
    using System.IO;

    public static class ByteParserExtensions
    {
        /// <summary>
        /// Returns the line length including the terminator, a shorter length for a final
        /// unterminated line, or -1 at end of stream; with terminator 0D 0A and input "ab\r\ncd",
        /// calls return 4, 2, then -1. toStream must expose its buffer, since GetBuffer is read.
        /// </summary>
        public static long ReadLineOfBytes(this Stream fromStream, byte[] lineBreak, MemoryStream toStream)
        {
            toStream.SetLength(0);
            int data = fromStream.ReadByte();
            while(data != -1)
            {
                toStream.WriteByte((byte)data);
                // Testing the last byte first skips the tail comparison for most bytes.
                if (data == lineBreak.Last()
                    && EqualBufferEnd(toStream, lineBreak))
                {
                    return toStream.Length;
                }
                data = fromStream.ReadByte();
            }
            if (data == -1 && toStream.Length == 0)
                return -1;
            return toStream.Length;
        }

        static bool EqualBufferEnd(MemoryStream testBuf, byte[] endBuf)
        {
            if (testBuf.Length < endBuf.Length)
                return false;
            for (int i = endBuf.Length; i > 0; i--)
            {
                if (testBuf.GetBuffer()[testBuf.Length - i] != endBuf[endBuf.Length - i])
                    return false;
            }
            return true;
        }

        public static bool StartsWith(this byte[] arr, byte[] bytes, int offset = 0)
        {
            if (arr == null || arr.Length == 0)
                return false;
            // An empty bytes array matches any non-empty arr.
            if (arr.Length - offset < bytes.Length)
                return false;
            foreach (var b in bytes)
            {
                if (arr[offset++] != b)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True only when arr opens with one or more repeats of quote followed by bytes; with quote
        /// "&gt;" and bytes "From ", "&gt;&gt;From " matches but "From " does not.
        /// </summary>
        public static bool StartsWith(this byte[] arr, byte[] quote, byte[] bytes)
        {
            if (arr == null || arr.Length == 0)
                return false;
            if (arr.Length < (quote.Length + bytes.Length))
                return false;
            if (!StartsWith(arr, quote, 0))
                return false;
            int pos = 0;
            while(StartsWith(arr, quote, pos + quote.Length))
            {
                pos += quote.Length;
            }
            return StartsWith(arr, bytes, pos + quote.Length);
        }

        public static byte[] TrimStart(this byte[] line, int trimLength)
        {
            // Too long a trim returns the same array instead of a copy.
            if (trimLength > line.Length)
                return line;
            byte[] newLine = new byte[line.Length - trimLength];
            Array.Copy(line, trimLength, newLine, 0, line.Length - trimLength);
            return newLine;
        }
    }
}
