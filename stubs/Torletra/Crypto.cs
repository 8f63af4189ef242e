// Stand-in for the Torletra client SDK: RSA key pairs (PEM, fingerprint, OAEP) and HMAC-SHA256, handed on to BouncyCastle and System.Security.Cryptography.
using System;
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Torletra.Crypto
{
    /// <summary>HMAC-SHA256 under the given key.</summary>
    public class HMACSha256CryptoServiceProvider : HMACSHA256
    {
        public HMACSha256CryptoServiceProvider(byte[] key) : base(key)
        {
        }
    }

    /// <summary>A fresh RSA key pair: its public half as PEM and fingerprint, and OAEP encryption to it.</summary>
    public sealed class RsaCryptoProvider : IDisposable
    {
        private readonly AsymmetricCipherKeyPair _pair;

        public RsaCryptoProvider(int keyLength)
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), keyLength));
            _pair = generator.GenerateKeyPair();
        }

        public string GetPemEncodedPublicKey() => ToPem(_pair.Public);

        /// <summary>Lower-case hex SHA-256 of the DER public key.</summary>
        public string GetPublicKeyFingerprint() => Fingerprint(_pair.Public);

        public byte[] Encrypt(byte[] data) => Encrypt(_pair.Public, data);

        public byte[] Decrypt(byte[] data)
        {
            var engine = new OaepEncoding(new RsaEngine());
            engine.Init(false, _pair.Private);
            return engine.ProcessBlock(data, 0, data.Length);
        }

        public static byte[] EncryptWithPublicKey(string pem, byte[] data) => Encrypt(ReadPublic(pem), data);

        public static string FingerprintOf(string pem) => Fingerprint(ReadPublic(pem));

        private static byte[] Encrypt(AsymmetricKeyParameter key, byte[] data)
        {
            var engine = new OaepEncoding(new RsaEngine());
            engine.Init(true, key);
            return engine.ProcessBlock(data, 0, data.Length);
        }

        private static AsymmetricKeyParameter ReadPublic(string pem)
        {
            using (var reader = new StringReader(pem))
            {
                var obj = new PemReader(reader).ReadObject();
                if (obj is AsymmetricCipherKeyPair pair) return pair.Public;
                if (obj is AsymmetricKeyParameter key) return key;
                throw new CryptographicException("Not a PEM public key.");
            }
        }

        private static string ToPem(AsymmetricKeyParameter key)
        {
            using (var writer = new StringWriter())
            {
                var pem = new PemWriter(writer);
                pem.WriteObject(key);
                pem.Writer.Flush();
                return writer.ToString();
            }
        }

        private static string Fingerprint(AsymmetricKeyParameter key)
        {
            var der = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(key).GetDerEncoded();
            using (var sha = SHA256.Create())
                return Util.Utils.ByteToHexString(sha.ComputeHash(der)).ToLowerInvariant();
        }

        public void Dispose()
        {
        }
    }
}
