// Stand-in for the Torletra client SDK: argument checks, hex, version and the policy keys block.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using TorletraAcm.v2.Data;

namespace Torletra.Util
{
    public static class ArgumentExtensions
    {
        public static void ThrowIfNull<T>(this T value, string name) where T : class
        {
            if (value == null) throw new ArgumentNullException(name);
        }

        public static void ThrowIfNullOrEmpty(this string value, string name)
        {
            if (string.IsNullOrEmpty(value)) throw new ArgumentException(name, name);
        }

        public static void ThrowIfNullOrEmpty<T>(this ICollection<T> value, string name)
        {
            if (value == null || value.Count == 0) throw new ArgumentException(name, name);
        }
    }

    public static class Utils
    {
        /// <summary>The file version of the SDK assembly (its assembly version when it has none).</summary>
        public static string GetAssemblyFileVersion()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var attribute = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
            return attribute?.Version ?? assembly.GetName().Version.ToString();
        }

        /// <summary>Upper-case hex of the bytes, two digits each.</summary>
        public static string ByteToHexString(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes) sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        public static byte[] HexStringToBytes(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++) bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        /// <summary>The keys block of a policy: the payload key wrapped (RSA-OAEP) for the organization
        /// public key when there is one, else handed to the key server to keep.</summary>
        public static List<PolicyKey> GeneratePolicyKeysProperty(byte[] key, string publicKeyPem, string publicKeyFingerprint)
        {
            if (string.IsNullOrEmpty(publicKeyPem))
            {
                return new List<PolicyKey> { new PolicyKey { Type = "remote", Details = new PolicyKeyDetails { Key = Convert.ToBase64String(key) } } };
            }
            var wrapped = Crypto.RsaCryptoProvider.EncryptWithPublicKey(publicKeyPem, key);
            return new List<PolicyKey>
            {
                new PolicyKey
                {
                    Type = "wrapped",
                    Details = new PolicyKeyDetails
                    {
                        WrappedKey = Convert.ToBase64String(wrapped),
                        PublicKeyFingerprint = string.IsNullOrEmpty(publicKeyFingerprint) ? Crypto.RsaCryptoProvider.FingerprintOf(publicKeyPem) : publicKeyFingerprint
                    }
                }
            };
        }

        /// <summary>As above, with the organization key of the sender's user settings.</summary>
        public static List<PolicyKey> GeneratePolicyKeysProperty(byte[] key, UserSetting senderUserSetting)
        {
            return GeneratePolicyKeysProperty(key, senderUserSetting?.PublicKey?.Payload, senderUserSetting?.PublicKey?.Fingerprint);
        }
    }
}
