namespace mireza.Common
{
    /// <summary>
    /// Base64 helpers for hashes and message bodies that services send encoded.
    /// </summary>
    public static class Base64
    {
        /// <summary>
        /// Standard or URL-safe Base64, padding optional; null gives null.
        /// </summary>
        public static byte[] Decode(string data)
        {
            return data == null ? null : StringUtil.UrlSafeBase64Decode(data.Trim().Replace("\r", string.Empty).Replace("\n", string.Empty));
        }

        /// <summary>
        /// Writes the standard, padded Base64 of input as ASCII bytes into output (which must hold
        /// EncodeBase.CalculateEncodedLength(input.Length) bytes) and gives the number written.
        /// </summary>
        public static int EncodeAsciiBytes(byte[] input, byte[] output)
        {
            if (input == null || input.Length == 0)
            {
                return 0;
            }

            var text = Convert.ToBase64String(input);
            for (var i = 0; i < text.Length; i++)
            {
                output[i] = (byte)text[i];
            }

            return text.Length;
        }

        /// <summary>
        /// Decodes URL-safe Base64 ASCII from input (its first length bytes; a negative length means
        /// all of it) into output and gives the number of bytes written. Characters outside the
        /// alphabet (white space, escapes, padding) are skipped. A chunk is decoded on its own, so
        /// chunks of a longer text must hold whole groups of four characters.
        /// </summary>
        public static int DecodeUrlSafeAsciiBytes(byte[] input, byte[] output, int length)
        {
            if (input == null || output == null)
            {
                return 0;
            }

            var count = length < 0 || length > input.Length ? input.Length : length;
            var written = 0;
            var accumulator = 0;
            var bits = 0;
            for (var i = 0; i < count; i++)
            {
                int value;
                var c = input[i];
                if (c >= 'A' && c <= 'Z') value = c - 'A';
                else if (c >= 'a' && c <= 'z') value = c - 'a' + 26;
                else if (c >= '0' && c <= '9') value = c - '0' + 52;
                else if (c == '-' || c == '+') value = 62;
                else if (c == '_' || c == '/') value = 63;
                else continue;

                accumulator = (accumulator << 6) | value;
                bits += 6;
                if (bits >= 8)
                {
                    bits -= 8;
                    if (written < output.Length)
                    {
                        output[written++] = (byte)((accumulator >> bits) & 0xFF);
                    }
                }
            }

            return written;
        }
    }

    /// <summary>
    /// Sizes of Base64 text.
    /// </summary>
    public static class EncodeBase
    {
        /// <summary>
        /// Characters of padded Base64 for that many bytes: 4 for every 3 started.
        /// </summary>
        public static int CalculateEncodedLength(int byteCount)
        {
            return (byteCount + 2) / 3 * 4;
        }

        /// <summary>
        /// Bytes that many Base64 characters decode to at most: 3 for every 4.
        /// </summary>
        public static int CalculateDecodedLength(int charCount)
        {
            return charCount / 4 * 3;
        }
    }

    /// <summary>
    /// Small helpers on sequences.
    /// </summary>
    public static class EnumerableHelper
    {
        /// <summary>
        /// The sequence is not null and has at least one item.
        /// </summary>
        public static bool HasAny<T>(IEnumerable<T> items)
        {
            return items != null && items.Any();
        }

        public static bool HasAny(System.Collections.IEnumerable items)
        {
            return items != null && items.GetEnumerator().MoveNext();
        }
    }
}
