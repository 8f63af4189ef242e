using System.Security.Cryptography;
using System.Text;

namespace mireza.Common
{
    public static partial class StringUtil
    {
        private const int IvLength = 16;

        /// <summary>
        /// Encrypts stored settings with a key text: AES-256 (CBC, PKCS7) with the SHA-256 of the key
        /// text as key and a random IV, written as Base64 of IV followed by the cipher text.
        /// Null or empty text comes back unchanged.
        /// </summary>
        public static string EncStr(string plainText, string key)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return plainText;
            }

            using (var aes = CreateAes(key))
            {
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(plainText);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    var output = new byte[IvLength + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, output, 0, IvLength);
                    Buffer.BlockCopy(cipher, 0, output, IvLength, cipher.Length);
                    return Convert.ToBase64String(output);
                }
            }
        }

        /// <summary>
        /// Reverses EncStr with the same key text. Text that is not Base64 throws FormatException; a
        /// wrong key or damaged data throws CryptographicException.
        /// </summary>
        public static string DeStr(string cipherText, string key)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }

            var input = Convert.FromBase64String(cipherText);
            if (input.Length <= IvLength)
            {
                throw new CryptographicException("The encrypted text is too short.");
            }

            using (var aes = CreateAes(key))
            {
                var iv = new byte[IvLength];
                Buffer.BlockCopy(input, 0, iv, 0, IvLength);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(input, IvLength, input.Length - IvLength);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        /// <summary>
        /// Encrypts the data of a stored configuration or connection file; as EncStr.
        /// </summary>
        public static string En(string data, string key)
        {
            return EncStr(data, key);
        }

        /// <summary>
        /// Decrypts what En wrote; as DeStr.
        /// </summary>
        public static string De(string data, string key)
        {
            return DeStr(data, key);
        }

        /// <summary>
        /// Encrypts binary data: the IV followed by the AES-256 cipher text, key from the key text as
        /// in EncStr. Null or empty data comes back unchanged.
        /// </summary>
        public static byte[] En(byte[] data, string key)
        {
            if (data == null || data.Length == 0)
            {
                return data;
            }

            using (var aes = CreateAes(key))
            {
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                    var output = new byte[IvLength + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, output, 0, IvLength);
                    Buffer.BlockCopy(cipher, 0, output, IvLength, cipher.Length);
                    return output;
                }
            }
        }

        /// <summary>
        /// Reverses En(byte[], string) with the same key text.
        /// </summary>
        public static byte[] De(byte[] data, string key)
        {
            if (data == null || data.Length == 0)
            {
                return data;
            }

            if (data.Length <= IvLength)
            {
                throw new CryptographicException("The encrypted data is too short.");
            }

            using (var aes = CreateAes(key))
            {
                var iv = new byte[IvLength];
                Buffer.BlockCopy(data, 0, iv, 0, IvLength);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, IvLength, data.Length - IvLength);
                }
            }
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.KeySize = 256;
            aes.Key = SHA256(key ?? string.Empty);
            return aes;
        }
    }
}
