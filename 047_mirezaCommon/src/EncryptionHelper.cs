using System.Security.Cryptography;

namespace mireza.Common
{
    /// <summary>
    /// The key of this machine's encrypted SQLite caches: 32 random bytes (Base64) kept in a file
    /// of the common application data folder (MIREZA_KEY_FOLDER overrides the folder), created on
    /// first use and the same for every process after that.
    /// </summary>
    public static class EncryptionHelper
    {
        private const string KeyFileName = "sqlite.key";
        private static readonly object KeyLock = new object();
        private static string _key;

        /// <summary>
        /// Encrypts a setting (a password in a configuration file) with this machine's key, as
        /// StringUtil.EncStr does; null or empty text comes back unchanged.
        /// </summary>
        public static string Encrypt(this string plainText)
        {
            return StringUtil.EncStr(plainText, GetOrCreateSqliteEncryptionKey());
        }

        /// <summary>
        /// Reverses Encrypt on the machine that encrypted the text.
        /// </summary>
        public static string Decrypt(this string cipherText)
        {
            return StringUtil.DeStr(cipherText, GetOrCreateSqliteEncryptionKey());
        }

        public static string GetOrCreateSqliteEncryptionKey()
        {
            lock (KeyLock)
            {
                if (_key != null)
                {
                    return _key;
                }

                var folder = Environment.GetEnvironmentVariable("MIREZA_KEY_FOLDER");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "mireza");
                }

                Directory.CreateDirectory(folder);
                var file = Path.Combine(folder, KeyFileName);
                if (File.Exists(file))
                {
                    _key = File.ReadAllText(file).Trim();
                }

                if (string.IsNullOrEmpty(_key))
                {
                    var bytes = new byte[32];
                    using (var random = RandomNumberGenerator.Create())
                    {
                        random.GetBytes(bytes);
                    }

                    _key = Convert.ToBase64String(bytes);
                    File.WriteAllText(file, _key);
                }

                return _key;
            }
        }
    }
}
