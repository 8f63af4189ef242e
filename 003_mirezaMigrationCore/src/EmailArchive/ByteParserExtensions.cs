/*
 * Byte-level helpers for reading email archives line by line. They include a stream reader that
 * splits at a multi-byte line break, prefix tests at an offset or after repeated quote prefixes,
 * and a leading-byte trim.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace mireza.Migration.Core.EmailArchive
{
    public static class ByteParserExtensions
    {
        public static byte[] Replace(this byte[] source, byte[] replaceFrom, byte[] replaceTo)
        {
            return source;
        }

        /// <summary>
        /// Reads one byte at a time, keeps the break in the returned line, and compares the suffix
        /// only when the last break byte arrives. With break "\r\n", the stream "ab\r\ncd" yields
        /// "ab\r\n", then "cd", then null, since null means end of stream with nothing read.
        /// lineBreak must not be empty, because Last throws on an empty array.
        /// </summary>
        public static byte[] ReadLineOfBytes(this Stream stream, byte[] lineBreak)
        {
            var readLine = new System.Collections.Generic.List<byte>(256);

            int data = stream.ReadByte();
            while (data != -1)
            {
                readLine.Add((byte)data);

                if (data == lineBreak.Last() && EndsWithBytes(readLine, lineBreak))
                {
                    return readLine.ToArray();
                }

                data = stream.ReadByte();
            }

            if (data == -1 && readLine.Count == 0)
            {
                return null;
            }
            return readLine.ToArray();
        }

        private static bool EndsWithBytes(System.Collections.Generic.List<byte> readLine, byte[] test)
        {
            if (readLine.Count < test.Length)
                return false;

            // Compares the last test.Length bytes of the line with test, front to back.
            for (int i = test.Length; i > 0; i--)
            {
                if (readLine[readLine.Count - i] != test[test.Length - i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// False for a null or empty array, or when fewer than bytes.Length bytes remain after
        /// offset; an empty bytes argument matches any non-empty array.
        /// </summary>
        public static bool StartsWith(this byte[] arr, byte[] bytes, int offset = 0)
        {

            if (arr == null || arr.Length == 0)
            {
                return false;
            }

            if (arr.Length - offset < bytes.Length)
            {
                return false;
            }

            foreach (var b in bytes)
            {
                if (arr[offset++] != b)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Requires at least one quote, then skips any further repeats before testing bytes. With
        /// quote "&gt;" and bytes "From ", "&gt;&gt;From a" matches but "From a" does not.
        /// </summary>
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

            int offset = quote.Length;
            while (arr.StartsWith(quote, offset))
            {
                offset += quote.Length;
            }

            return arr.StartsWith(bytes, offset);
        }

        /// <summary>
        /// A trim longer than the array returns the same array without copying; a trim equal to its
        /// length gives an empty array.
        /// </summary>
        public static byte[] TrimStart(this byte[] line, int trimLength)
        {
            if (trimLength > line.Length)
            {
                return line;
            }

            byte[] result = new byte[line.Length - trimLength];

            System.Array.Copy(line, trimLength, result, 0, line.Length - trimLength);

            return result;
        }
    }
}
