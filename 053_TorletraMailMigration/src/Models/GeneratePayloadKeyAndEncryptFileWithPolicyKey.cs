using System.Threading.Tasks;
using Torletra.Pipelines;
using Torletra.Pipelines.Filters;
using Torletra.Pipelines.Filters.Encrypt;
using Torletra.Pipelines.Messages;
using Torletra.Util;

namespace Torletra.MailMigration.Models
{
    /// <summary>
    /// Wrap a AsyncFilter with a data/logic to force its Process methods to use payload key specified by the user
    /// </summary>
    internal class GeneratePayloadKeyAndEncryptFileWithPolicyKey : IAsyncFilter<CreateTdfMsg<TdfFileV2>>, IFilter<CreateTdfMsg<TdfFileV2>>
    {
        public string PublicKeyFingerprintOverride { get; set; }

        public string PublicKeyOverride { get; set; }

        #region IAsyncFilter implementation
        public async Task ProcessAsync(CreateTdfMsg<TdfFileV2> message)
        {
            Process(message);
        }
        #endregion

        #region IFilter implementation
        /// <summary>
        /// Two AES-256 key and IV pairs are created: the first key is the payload key, and the
        /// second key wraps it and becomes message.Key.
        /// </summary>
        public void Process(CreateTdfMsg<TdfFileV2> message)
        {
            // Generate the message payload key
            Encrypt wrapPayloadKey = new Encrypt();
            Encrypt encrypt = new Encrypt();

            GenerateRandomKeyAndIVForAES256 genPayloadKey = new GenerateRandomKeyAndIVForAES256();

            genPayloadKey.Process(wrapPayloadKey.Msg);
            genPayloadKey.Process(encrypt.Msg);

            // Wrap (encrypt) the message payload key with the policy key to keep the key secure in the TDFv2 file
            encrypt.Msg.plainBytes = wrapPayloadKey.Msg.Key;
            encrypt.Execute();
            message.WrappedKeyInfo = new WrappedKeyInfo();
            message.WrappedKeyInfo.RemoteKeyIV = encrypt.Msg.IV;
            message.WrappedKeyInfo.WrappedKeyIV = wrapPayloadKey.Msg.IV;
            message.WrappedKeyInfo.WrappedKey = encrypt.Msg.cipherBytes;

            // Generate the policy keys block in the TDF
            message.Policy.Type = "file";
            message.Key = encrypt.Msg.Key;
            // The override key and fingerprint are used when present; otherwise the sender's user
            // settings supply the public key.
            if(!string.IsNullOrEmpty(PublicKeyOverride))
            {
                message.Policy.Keys = Utils.GeneratePolicyKeysProperty(message.Key, PublicKeyOverride, PublicKeyFingerprintOverride);
            }
            else
            {
                message.Policy.Keys = Utils.GeneratePolicyKeysProperty(message.Key, message.SenderUserSetting);
            }
        }
        #endregion
    }
}
