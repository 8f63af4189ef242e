using System;
using System.Security.Cryptography;

namespace PoweredBy.Common.User
{
    /// <summary>
    /// Salted PBKDF2 (SHA-256) password hashes, stored as "iterations:salt:hash" in Base64, so a
    /// stored hash carries what is needed to check a password against it.
    /// </summary>
    public static class PasswordHash
    {
        private const int SALT_BYTES = 16;
        private const int HASH_BYTES = 32;
        private const int ITERATIONS = 100000;

        public static string CreateHash(string password)
        {
            if (password == null) throw new ArgumentNullException(nameof(password));

            var salt = new byte[SALT_BYTES];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            var hash = Derive(password, salt, ITERATIONS, HASH_BYTES);
            return $"{ITERATIONS}:{Convert.ToBase64String(salt)}:{Convert.ToBase64String(hash)}";
        }

        /// <summary>
        /// False for a wrong password and for a stored value that is not such a hash.
        /// </summary>
        public static bool ValidatePassword(string password, string correctHash)
        {
            if (password == null || string.IsNullOrEmpty(correctHash)) return false;

            var parts = correctHash.Split(':');
            if (parts.Length != 3 || !int.TryParse(parts[0], out var iterations) || iterations <= 0) return false;

            byte[] salt, expected;
            try
            {
                salt = Convert.FromBase64String(parts[1]);
                expected = Convert.FromBase64String(parts[2]);
            }
            catch (FormatException)
            {
                return false;
            }

            var actual = Derive(password, salt, iterations, expected.Length);
            // Compares every byte, so the time taken does not tell how much of the hash matched.
            var difference = 0;
            for (var i = 0; i < expected.Length; i++)
            {
                difference |= expected[i] ^ actual[i];
            }
            return difference == 0;
        }

        private static byte[] Derive(string password, byte[] salt, int iterations, int length)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations, HashAlgorithmName.SHA256))
            {
                return pbkdf2.GetBytes(length);
            }
        }
    }
}
