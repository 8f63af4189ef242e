/*
 * Fetches the bytes of a cached Google key file and turns a PEM RSA private key into a .NET RSA
 * object. GetJsonPrivateKey looks up the file path in a SQLite-backed cache; on a hit it deletes
 * the file at that path and decodes the bytes as text. GetGoogleAuthPrivateKeyFromString reads the
 * PEM with BouncyCastle and copies the key numbers into RSAParameters. It then pads them to fixed
 * lengths and imports them into RSA.Create().
 */
using mireza.Common;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Transactions;

namespace mireza.Migration.Core
{
    public static class GoogleJsonKeyHelper
    {
        public const string FILE_DATA = "filedata";
        public const string TYPE = "type";
        public const string PROJECT_ID = "project_id";
        public const string PRIVATE_KEY_ID = "private_key_id";
        public const string PRIVATE_KEY = "private_key";
        public const string CLIENT_EMAIL = "client_email";
        public const string CLIENT_ID = "client_id";
        public const string AUTH_URI = "auth_uri";
        public const string TOKEN_URI = "token_uri";
        public const string AUTH_PROVIDER_X509_CERT_URL = "auth_provider_x509_cert_url";
        public const string CLIENT_X509_CERT_URL = "client_x509_cert_url";

        public static string GetJsonPrivateKey(Configuration config, string filePath)
        {
            ThrowIf.Argument.IsNull(config, nameof(config));

            var privateKeyBytes = GetGoogleKeyFromResource(config, filePath);
            // Decoding uses Encoding.Default; a cache miss gives null, not an empty string.
            return privateKeyBytes != null ? Encoding.Default.GetString(privateKeyBytes) : null;
        }

        private static byte[] GetGoogleKeyFromResource(Configuration o, string t)
        {
            byte[] toReturn = null;
            // Suppress keeps the cache read out of any ambient transaction, and async flow lets
            // the scope survive awaits; the scope is completed whether or not the key was found.
            using (var p = new TransactionScope(TransactionScopeOption.Suppress, TransactionScopeAsyncFlowOption.Enabled))
            {
                var fileCache = new GenericSqliteBackedDictionary<InternalBinaryFileData, System.Collections.Generic.List<byte>>(o, "GoogleKeyCache", false);

                if (fileCache.TryGetValue(t, out var result3))
                {
                    // On a hit the file at the looked-up path is removed, and the cached bytes
                    // become the result.
                    SafeFileUtils.RemoveFileSafe(t);
                    toReturn = result3.ToArray();
                }

                p.Complete();
            }
            return toReturn;
        }

        /// <summary>
        /// Converts the PEM RSA private key from the string into a usefull RSA key which the library can utilize
        /// </summary>
        public static RSA GetGoogleAuthPrivateKeyFromString(string stringKey)
        {
            ThrowIf.Argument.IsEmpty(stringKey, nameof(stringKey));

            using (var sr = new StringReader(stringKey))
            {
                var result = new PemReader(sr).ReadObject();

                // Only a parsed RsaPrivateCrtKeyParameters object yields a key; PEM text that
                // parses to any other object returns null.
                return result is RsaPrivateCrtKeyParameters key
                    ? CreateRsa(ToRSAParameters(key))
                    : null;
            }
        }

        private static RSA CreateRsa(RSAParameters parameters)
        {
            RSA rsa = RSA.Create();
            rsa.ImportParameters(parameters);
            return rsa;
        }

        private static RSAParameters ToRSAParameters(RsaPrivateCrtKeyParameters bouncyCastleKey)
        {
            RSAParameters parameters = new RSAParameters();

            parameters.Modulus = bouncyCastleKey.Modulus.ToByteArrayUnsigned();
            parameters.Exponent = bouncyCastleKey.PublicExponent.ToByteArrayUnsigned();
            parameters.P = bouncyCastleKey.P.ToByteArrayUnsigned();
            parameters.Q = bouncyCastleKey.Q.ToByteArrayUnsigned();
            // ToByteArrayUnsigned drops leading zero bytes, but RSA.ImportParameters expects fixed
            // sizes. So D is padded to the modulus length, and DP, DQ and InverseQ to the prime
            // lengths.
            parameters.D = ConvertRSAParametersField(bouncyCastleKey.Exponent, parameters.Modulus.Length);
            parameters.DP = ConvertRSAParametersField(bouncyCastleKey.DP, parameters.P.Length);
            parameters.DQ = ConvertRSAParametersField(bouncyCastleKey.DQ, parameters.Q.Length);
            parameters.InverseQ = ConvertRSAParametersField(bouncyCastleKey.QInv, parameters.Q.Length);

            return parameters;
        }

        private static byte[] ConvertRSAParametersField(Org.BouncyCastle.Math.BigInteger n, int size)
        {
            byte[] bs = n.ToByteArrayUnsigned();

            if (bs.Length == size)
                return bs;

            if (bs.Length > size)
                throw new ArgumentException("Specified size too small", "size");

            // Left-pads with zeros. For example, a 127-byte value with size 128 is copied to
            // offset 1, which leaves one leading zero byte and the same number; longer input
            // throws.
            byte[] padded = new byte[size];
            Array.Copy(bs, 0, padded, size - bs.Length, bs.Length);
            return padded;
        }
    }
}
