/*
 * Extends the TDF v2 container with one step that writes its encryption information. That
 * information is a remote key access entry pointing at the policy's contract on the ACM service,
 * followed by the encryption method and its IV. The step also records the policy UUID on the file.
 */
namespace Torletra.MailMigration.Models
{
    using Torletra.GeneratedClasses.v1_1;
    using Torletra.Util;

    public class TdfFileV2 : TorletraAcm.TDF.TDFv2
    {
        public void SetFileEncryptionInformation(byte[] wrappedKeyIV, byte[] wrappedKeyValue, byte[] policyIV,
            string policyUUID)
        {
            // These two checks run before the algorithm choice, so the wrapped key and policy UUID
            // are required in both modes.
            wrappedKeyValue.ThrowIfNullOrEmpty("Must provide the WrappedKeyValue in bytes. Cannot be null or empty.");
            policyUUID.ThrowIfNullOrEmpty("Must provide the Policy Contract UUID. Cannot be null or empty.");

            // The client config flag picks the mode. Without GCM, both IVs must be non-empty and
            // CBC is declared; with GCM, the IVs are not checked and the wrapped key IV is
            // cleared, so the method entry carries no IV.
            string encryptionMethodAlgorithm;
            if (!ApplicationContext.ClientConfig.MessageIntegrityAes256Gcm)
            {
                wrappedKeyIV.ThrowIfNullOrEmpty("Must provide the WrappedKey IV in bytes. Cannot be null or empty.");
                policyIV.ThrowIfNullOrEmpty("Must provide the Policy IV in bytes. Cannot be null or empty.");
                encryptionMethodAlgorithm = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
            }
            else
            {
                encryptionMethodAlgorithm = "http://www.w3.org/2009/xmlenc11#aes256-gcm"; 
                wrappedKeyIV = null;
            }

            // The contract path is appended to AcmUri by plain string joining, so AcmUri needs a
            // trailing slash for the path to come out right.
            KeyAccessType wrappedKeyAccessType = new KeyAccessType()
            {
                Items = new object[]
                {
                    new RemoteKeyType
                    {
                        protocol = "torletra-protocol",
                        uri = string.Format(TorletraServiceUris.AcmUri + "api/policies/{0}/contract", policyUUID)
                    } 
                }
            };

            this.PolicyUUID = policyUUID;

            // Replaces any earlier encryption information, with the key access entry first and the
            // method entry second.
            this._tdo2_0.EncryptionInformation = new object[]
            {
                wrappedKeyAccessType,
                new EncryptionMethodType
                {
                    algorithm = encryptionMethodAlgorithm,
                    IV = wrappedKeyIV
                }
            };
        }
    }
}
