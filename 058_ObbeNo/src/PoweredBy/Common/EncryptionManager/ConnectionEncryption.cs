using System.Security.Cryptography;
using System.Text;

namespace PoweredBy.Common.EncryptionManager
{
    /// <summary>
    /// Connection settings are protected for this machine (DPAPI, local-machine scope), the same way
    /// the database connection string is, and stored as Base64. Any account on the machine can read
    /// them back; a value protected on another machine cannot be read here.
    /// </summary>
    public class ConnectionEncryption : IConnectionEncryption
    {
        public string Encrypt(string plainText) => Encrypt(plainText, null);

        public string Decrypt(string cipherText) => Decrypt(cipherText, null);

        /// <summary>
        /// Optional entropy must be given again, unchanged, to decrypt. Null or empty text gives
        /// back the same value.
        /// </summary>
        public string Encrypt(string plainText, string entropy)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return plainText;
            }

            var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), GetEntropy(entropy), DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(bytes);
        }

        public string Decrypt(string cipherText, string entropy)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }

            var bytes = ProtectedData.Unprotect(Convert.FromBase64String(cipherText), GetEntropy(entropy), DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(bytes);
        }

        private static byte[] GetEntropy(string entropy) => string.IsNullOrEmpty(entropy) ? null : Encoding.UTF8.GetBytes(entropy);
    }
}
