/*
 * Decodes migration messages and files that are AES-encrypted with a Base64 key and IV, and
 * generates new Base64 keys. INITIALIZATION_VECTOR is the metadata key under which the upload code
 * stores each blob's IV and the download code looks it up.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using mireza.Common;
using mireza.Migration.SharePoint.MigrationApi.Models;
using mireza.Migration.Core;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;

namespace mireza.Migration.SharePoint.MigrationApi
{
    public static class AzureMessageFileHelper
    {
        public const string INITIALIZATION_VECTOR = "IV";

        /// <summary>
        /// In Queue storage mode the message is an encrypted envelope whose JobId selects the key
        /// through jobIdEncryptionKey; it returns null when no callback is given or the key comes
        /// back empty. In any other mode the text is parsed directly as MigrationApiMessage JSON.
        /// </summary>
        public static MigrationApiMessage GetMessage(IConfigurationResolver configurationResolver, string message, Func<Guid?, string> jobIdEncryptionKey = null)
        {
            if (configurationResolver.MigrationApiAzureStorage == SharePointMigrationApiStorage.Queue)
            {
                var messageEncrypted = JsonConvert.DeserializeObject<MigrationApiMessageEncrypted>(message);
                var jobKey = jobIdEncryptionKey?.Invoke(messageEncrypted?.JobId);
                if (!string.IsNullOrEmpty(jobKey))
                {
                    return DecryptMessage(jobKey, messageEncrypted?.Iv, messageEncrypted?.Content);
                }
            }
            else 
            {
                return JsonConvert.DeserializeObject<MigrationApiMessage>(message);
            }

            return null;
        }

        public static string DecryptFile(Core.Configuration configuration, string inputFile, string key, string iv, string type)
        {
            return DecryptFileInternal(configuration, inputFile, key, iv, type);
        }

        internal static string GenerateKey()
        {
            return GenerateBase64Key();
        }

        private static string DecryptFileInternal(Core.Configuration configuration, string inputFile, string key, string iv, string type)
        {
            // Output goes to a new temp file whose name ends in "-" plus type, for example "-Log";
            // the input file is left for the caller.
            var outputFile = configuration.StorageContext.GetTempFileName(configuration.ApplicationName) + "-" + type;
            using (var cipher = new AesManaged())
            {
                cipher.Key = Convert.FromBase64String(key);
                cipher.IV = Convert.FromBase64String(iv);

                using (var input = new FileStream(inputFile, FileMode.Open))
                using (var output = new FileStream(outputFile, FileMode.Create))
                using (var decryptor = cipher.CreateDecryptor(cipher.Key, cipher.IV))
                using (var cryptoStream = new CryptoStream(input, decryptor, CryptoStreamMode.Read))
                {
                    int bit;
                    // Copies the plaintext byte by byte until ReadByte returns -1 at the end of
                    // the decrypted stream.
                    while ((bit = cryptoStream.ReadByte()) != -1)
                    {
                        output.WriteByte((byte)bit);
                    }
                }
            }

            return outputFile;
        }

        internal static MigrationApiMessage DecryptMessage(string key, string iv, string message)
        {
            return DecryptMessageInternal(key, iv, message);
        }

        private static MigrationApiMessage DecryptMessageInternal(string key, string iv, string message)
        {
            // The key and IV must be non-empty and the message non-null; all three are Base64
            // text.
            ThrowIf.Argument.IsEmpty(key, nameof(key));
            ThrowIf.Argument.IsEmpty(iv, nameof(iv));
            ThrowIf.Argument.IsNull(message, nameof(message));

            using (var cipher = new AesManaged())
            {
                cipher.Key = Convert.FromBase64String(key);

                var utfBase64 = Convert.ToBase64String(Convert.FromBase64String(message));
                cipher.IV = Convert.FromBase64String(iv);

                using (var decryptor = cipher.CreateDecryptor(cipher.Key, cipher.IV))
                {
                    var bytes = Convert.FromBase64String(utfBase64);
                    // The whole ciphertext is decrypted in one TransformFinalBlock call, which
                    // also strips padding, and the UTF-8 result is parsed as JSON.
                    var json = Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));

                    return JsonConvert.DeserializeObject<MigrationApiMessage>(json);
                }
            }
        }

        private static string GenerateBase64Key()
        {
            using (var cipher = new AesManaged())
            {
                cipher.GenerateIV();
                cipher.GenerateKey();
                // Returns only the key; with AesManaged's default 256-bit key size that is 32
                // bytes, or 44 Base64 characters.
                return Convert.ToBase64String(cipher.Key);
            }
        }
    }
}
