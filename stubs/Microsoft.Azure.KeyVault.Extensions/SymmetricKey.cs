// Stand-in for the Microsoft.Azure.KeyVault.Extensions library (not served by any registry): a
// symmetric key that wraps content keys with AES key wrap (RFC 3394) and encrypts with AES-CBC.
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.KeyVault.Core;

namespace Microsoft.Azure.KeyVault
{
    /// <summary>A local AES key (128, 192 or 256 bits) under a key id.</summary>
    public sealed class SymmetricKey : IKey
    {
        private static readonly byte[] DefaultIv = { 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6 };
        private byte[] _key;

        public SymmetricKey(string kid, byte[] keyMaterial)
        {
            if (string.IsNullOrWhiteSpace(kid)) throw new ArgumentNullException(nameof(kid));
            if (keyMaterial == null) throw new ArgumentNullException(nameof(keyMaterial));
            if (keyMaterial.Length != 16 && keyMaterial.Length != 24 && keyMaterial.Length != 32)
                throw new ArgumentOutOfRangeException(nameof(keyMaterial), "The key must be 128, 192 or 256 bits long");
            Kid = kid;
            _key = (byte[])keyMaterial.Clone();
        }

        public string Kid { get; }

        public string DefaultEncryptionAlgorithm => "A" + (_key.Length * 8) + "CBC";

        public string DefaultKeyWrapAlgorithm => "A" + (_key.Length * 8) + "KW";

        public string DefaultSignatureAlgorithm => null;

        public Task<Tuple<byte[], string>> WrapKeyAsync(byte[] key, string algorithm = null, CancellationToken token = default(CancellationToken))
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            CheckAlgorithm(algorithm, DefaultKeyWrapAlgorithm);
            return Task.FromResult(Tuple.Create(Wrap(Key(), key), DefaultKeyWrapAlgorithm));
        }

        public Task<byte[]> UnwrapKeyAsync(byte[] encryptedKey, string algorithm = null, CancellationToken token = default(CancellationToken))
        {
            if (encryptedKey == null) throw new ArgumentNullException(nameof(encryptedKey));
            CheckAlgorithm(algorithm, DefaultKeyWrapAlgorithm);
            return Task.FromResult(Unwrap(Key(), encryptedKey));
        }

        public Task<Tuple<byte[], byte[], string>> EncryptAsync(byte[] plaintext, byte[] iv, byte[] authenticationData = null, string algorithm = null, CancellationToken token = default(CancellationToken))
        {
            if (plaintext == null) throw new ArgumentNullException(nameof(plaintext));
            CheckAlgorithm(algorithm, DefaultEncryptionAlgorithm);
            using (var aes = Aes.Create())
            {
                aes.Key = Key();
                aes.IV = iv ?? throw new ArgumentNullException(nameof(iv));
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (var encryptor = aes.CreateEncryptor())
                {
                    var cipher = encryptor.TransformFinalBlock(plaintext, 0, plaintext.Length);
                    return Task.FromResult(Tuple.Create(cipher, (byte[])null, DefaultEncryptionAlgorithm));
                }
            }
        }

        public Task<byte[]> DecryptAsync(byte[] ciphertext, byte[] iv, byte[] authenticationData = null, byte[] authenticationTag = null, string algorithm = null, CancellationToken token = default(CancellationToken))
        {
            if (ciphertext == null) throw new ArgumentNullException(nameof(ciphertext));
            CheckAlgorithm(algorithm, DefaultEncryptionAlgorithm);
            using (var aes = Aes.Create())
            {
                aes.Key = Key();
                aes.IV = iv ?? throw new ArgumentNullException(nameof(iv));
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Task.FromResult(decryptor.TransformFinalBlock(ciphertext, 0, ciphertext.Length));
                }
            }
        }

        public Task<Tuple<byte[], string>> SignAsync(byte[] digest, string algorithm, CancellationToken token = default(CancellationToken))
        {
            throw new NotSupportedException("Symmetric keys do not sign");
        }

        public Task<bool> VerifyAsync(byte[] digest, byte[] signature, string algorithm, CancellationToken token = default(CancellationToken))
        {
            throw new NotSupportedException("Symmetric keys do not verify signatures");
        }

        public void Dispose()
        {
            if (_key != null)
            {
                Array.Clear(_key, 0, _key.Length);
                _key = null;
            }
        }

        private byte[] Key() => _key ?? throw new ObjectDisposedException(nameof(SymmetricKey));

        private static void CheckAlgorithm(string algorithm, string expected)
        {
            if (!string.IsNullOrEmpty(algorithm) && !string.Equals(algorithm, expected, StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Algorithm " + algorithm + " is not supported by this key; use " + expected);
        }

        /// <summary>AES key wrap, RFC 3394 section 2.2.1.</summary>
        private static byte[] Wrap(byte[] kek, byte[] plain)
        {
            if (plain.Length % 8 != 0 || plain.Length < 16) throw new ArgumentException("The key to wrap must be a multiple of 64 bits, at least 128");
            var n = plain.Length / 8;
            var a = (byte[])DefaultIv.Clone();
            var r = new byte[n][];
            for (var i = 0; i < n; i++) { r[i] = new byte[8]; Buffer.BlockCopy(plain, i * 8, r[i], 0, 8); }
            using (var aes = EcbAes(kek))
            using (var enc = aes.CreateEncryptor())
            {
                var block = new byte[16];
                for (var j = 0; j <= 5; j++)
                {
                    for (var i = 0; i < n; i++)
                    {
                        Buffer.BlockCopy(a, 0, block, 0, 8);
                        Buffer.BlockCopy(r[i], 0, block, 8, 8);
                        var b = enc.TransformFinalBlock(block, 0, 16);
                        Buffer.BlockCopy(b, 0, a, 0, 8);
                        XorCounter(a, (ulong)(n * j + i + 1));
                        Buffer.BlockCopy(b, 8, r[i], 0, 8);
                    }
                }
            }
            var result = new byte[(n + 1) * 8];
            Buffer.BlockCopy(a, 0, result, 0, 8);
            for (var i = 0; i < n; i++) Buffer.BlockCopy(r[i], 0, result, (i + 1) * 8, 8);
            return result;
        }

        /// <summary>AES key unwrap, RFC 3394 section 2.2.2, with the integrity check.</summary>
        private static byte[] Unwrap(byte[] kek, byte[] cipher)
        {
            if (cipher.Length % 8 != 0 || cipher.Length < 24) throw new ArgumentException("The wrapped key has a wrong length");
            var n = cipher.Length / 8 - 1;
            var a = new byte[8];
            Buffer.BlockCopy(cipher, 0, a, 0, 8);
            var r = new byte[n][];
            for (var i = 0; i < n; i++) { r[i] = new byte[8]; Buffer.BlockCopy(cipher, (i + 1) * 8, r[i], 0, 8); }
            using (var aes = EcbAes(kek))
            using (var dec = aes.CreateDecryptor())
            {
                var block = new byte[16];
                for (var j = 5; j >= 0; j--)
                {
                    for (var i = n - 1; i >= 0; i--)
                    {
                        XorCounter(a, (ulong)(n * j + i + 1));
                        Buffer.BlockCopy(a, 0, block, 0, 8);
                        Buffer.BlockCopy(r[i], 0, block, 8, 8);
                        var b = dec.TransformFinalBlock(block, 0, 16);
                        Buffer.BlockCopy(b, 0, a, 0, 8);
                        Buffer.BlockCopy(b, 8, r[i], 0, 8);
                    }
                }
            }
            for (var i = 0; i < 8; i++)
                if (a[i] != DefaultIv[i]) throw new CryptographicException("The wrapped key does not belong to this key");
            var result = new byte[n * 8];
            for (var i = 0; i < n; i++) Buffer.BlockCopy(r[i], 0, result, i * 8, 8);
            return result;
        }

        private static Aes EcbAes(byte[] key)
        {
            var aes = Aes.Create();
            aes.Key = key;
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            return aes;
        }

        private static void XorCounter(byte[] a, ulong t)
        {
            for (var k = 7; k >= 0; k--)
            {
                a[k] ^= (byte)(t & 0xFF);
                t >>= 8;
            }
        }
    }
}
