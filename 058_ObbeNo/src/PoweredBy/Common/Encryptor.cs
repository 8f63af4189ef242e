using System.Security.Cryptography;
using System.Text;

namespace PoweredBy.Common
{
    /// <summary>
    /// Password-based encryption of short texts (the portal's OAuth state, keyed with the
    /// antiforgery cookie): AES-256 with a key derived from the password (PBKDF2, random salt),
    /// given as Base64 of salt, IV and cipher text. Only the same password decrypts it.
    /// </summary>
    public static class Encryptor
    {
        private const int SaltSize = 16;
        private const int KeySize = 32;
        private const int Iterations = 10000;

        public static string Encrypt(string plainText, string password)
        {
            var salt = new byte[SaltSize];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey(password, salt);
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    var result = new byte[salt.Length + aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(salt, 0, result, 0, salt.Length);
                    Buffer.BlockCopy(aes.IV, 0, result, salt.Length, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, result, salt.Length + aes.IV.Length, cipher.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        /// <summary>
        /// The text Encrypt was given; null when cipherText is no such text or the password is
        /// another one.
        /// </summary>
        public static string Decrypt(string cipherText, string password)
        {
            try
            {
                var data = Convert.FromBase64String(cipherText ?? string.Empty);
                using (var aes = Aes.Create())
                {
                    var ivSize = aes.BlockSize / 8;
                    if (data.Length <= SaltSize + ivSize)
                    {
                        return null;
                    }
                    var salt = new byte[SaltSize];
                    var iv = new byte[ivSize];
                    Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
                    Buffer.BlockCopy(data, SaltSize, iv, 0, ivSize);
                    aes.Key = DeriveKey(password, salt);
                    aes.IV = iv;
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        var plain = decryptor.TransformFinalBlock(data, SaltSize + ivSize, data.Length - SaltSize - ivSize);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch (FormatException)
            {
                return null;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        private static byte[] DeriveKey(string password, byte[] salt)
        {
            using (var derive = new Rfc2898DeriveBytes(password ?? string.Empty, salt, Iterations))
            {
                return derive.GetBytes(KeySize);
            }
        }
    }
}
