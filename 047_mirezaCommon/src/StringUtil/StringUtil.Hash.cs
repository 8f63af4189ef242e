using System.Globalization;
using System.Text;

namespace mireza.Common
{
    public static partial class StringUtil
    {
        /// <summary>
        /// Ids up to this length are kept as they are by GetTagOrMd5.
        /// </summary>
        public const int MaxTagLength = 64;

        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text. With keepMailDomain, an address keeps its domain
        /// and only the part before '@' is hashed ("md5hex@domain.com").
        /// </summary>
        public static string MD5(this string text, bool keepMailDomain = false)
        {
            var value = text ?? string.Empty;
            var at = value.LastIndexOf('@');
            if (keepMailDomain && at > 0)
            {
                return MD5(value.Substring(0, at)) + value.Substring(at);
            }

            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return ByteArrayToString(md5.ComputeHash(Encoding.UTF8.GetBytes(value)));
            }
        }

        /// <summary>
        /// Lower-case hex SHA-1 of the UTF-8 text.
        /// </summary>
        public static string SHA1(this string text)
        {
            return ByteArrayToString(SHA1Bytes(text));
        }

        public static byte[] SHA1Bytes(this string text)
        {
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                return sha1.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
            }
        }

        public static byte[] SHA256(this string text)
        {
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                return sha256.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
            }
        }

        /// <summary>
        /// Short ids are kept as they are; longer ones (over MaxTagLength) become their MD5.
        /// </summary>
        public static string GetTagOrMd5(this string id)
        {
            if (string.IsNullOrEmpty(id) || id.Length <= MaxTagLength)
            {
                return id;
            }

            return MD5(id);
        }

        /// <summary>
        /// Lower-case hex, two digits per byte.
        /// </summary>
        public static string ByteArrayToString(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            var builder = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                builder.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Upper-case hex, two digits per byte.
        /// </summary>
        public static string ToHexString(byte[] bytes)
        {
            return ByteArrayToString(bytes)?.ToUpperInvariant();
        }

        /// <summary>
        /// Hex text (either case, an optional 0x) to bytes; an odd length or a non-hex digit throws
        /// FormatException.
        /// </summary>
        public static byte[] HexStringToByteArray(string hex)
        {
            if (hex == null)
            {
                return null;
            }

            hex = hex.Trim();
            if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                hex = hex.Substring(2);
            }

            if (hex.Length % 2 != 0)
            {
                throw new FormatException("A hex string needs an even number of digits.");
            }

            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    throw new FormatException($"'{hex.Substring(i * 2, 2)}' is not a hex byte.");
                }
            }

            return bytes;
        }

        /// <summary>
        /// The bytes a hex id stands for (the form hashes and ids are kept in).
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return HexStringToByteArray(hex);
        }

        /// <summary>
        /// Each character as a little-endian code unit of digitsPerChar hex digits: 2 gives one
        /// byte (ASCII), 4 gives UTF-16LE, so "SM" with 4 is "53004D00".
        /// </summary>
        public static string ConvertToHex(string text, int digitsPerChar)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            var bytesPerChar = Math.Max(1, digitsPerChar / 2);
            var builder = new StringBuilder(text.Length * bytesPerChar * 2);
            foreach (var c in text)
            {
                var value = (int)c;
                for (var i = 0; i < bytesPerChar; i++)
                {
                    builder.Append(((value >> (8 * i)) & 0xFF).ToString("X2", CultureInfo.InvariantCulture));
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// A stable 32-bit hash of the UTF-8 text (FNV-1a), the same on every machine and run, for
        /// spreading items over buckets.
        /// </summary>
        public static int SpookyHash32(this string text)
        {
            unchecked
            {
                var hash = 2166136261u;
                foreach (var b in Encoding.UTF8.GetBytes(text ?? string.Empty))
                {
                    hash = (hash ^ b) * 16777619u;
                }

                return (int)hash;
            }
        }

        /// <summary>
        /// A stable 64-bit hash of the UTF-8 text (FNV-1a).
        /// </summary>
        public static long SpookyHash64(this string text)
        {
            unchecked
            {
                var hash = 14695981039346656037ul;
                foreach (var b in Encoding.UTF8.GetBytes(text ?? string.Empty))
                {
                    hash = (hash ^ b) * 1099511628211ul;
                }

                return (long)hash;
            }
        }

        /// <summary>
        /// Gmail's URL-safe base64 ('-' and '_', padding optional) to bytes.
        /// </summary>
        public static byte[] UrlSafeBase64Decode(string data)
        {
            if (data == null)
            {
                return null;
            }

            var base64 = data.Trim().Replace('-', '+').Replace('_', '/');
            switch (base64.Length % 4)
            {
                case 2:
                    base64 += "==";
                    break;
                case 3:
                    base64 += "=";
                    break;
            }

            return Convert.FromBase64String(base64);
        }
    }
}
