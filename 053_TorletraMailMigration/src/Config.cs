using System.Collections.Generic;
using Newtonsoft.Json;

namespace Torletra.MailMigration
{
    /// <summary>
    /// Run settings read from JSON. Members marked JsonIgnore are never read from or written to the
    /// file and must be filled at run time.
    /// </summary>
    public class Config
    {    
        /// <summary>
        /// [required]
        /// </summary>
        public string MigrationAcmHostName { get; set; }

        /// <summary>
        /// [required]
        /// </summary>        
        public string MigrationAccountsHostName { get; set; }

        /// <summary>
        /// used for filtering the users to only those with  email address with this domain
        /// </summary>
        public List<string> MigrationDomains { get; set; }

        /// <summary>
        /// resulting default policy owner after encrypted message is decrypted
        /// </summary>
        public string DefaultPolicyOwnerSmtpAddress { get; set; }

        /// <summary>
        /// Required to sign messages sent to the ACM Server
        /// base64 value leveraged from the organization API key provisioned in the ACM.
        /// </summary>
        public string TokenId { get; set; }

        /// <summary>
        /// we'll need a way to provide our encrypted API key to this tool. (Ingest / Decryption / KMS per discussion)
        /// 64 char hexadecimal
        /// </summary>
        public string Secret { get; set; }

        /// <summary>
        /// optional: This param will be used exclusively for debugging efforts. (PROD VALUE MUST BE EMPTY)
        /// </summary>
        public string DebugOverrideSenderSmtpAddr { get; set; }

        /// <summary>
        /// optional:  This param will be used exclusively for debugging efforts. (PROD VALUE MUST BE EMPTY)
        /// </summary>
        public string DebugIncludeRecipientSmtpAddr { get; set; }

        /// <summary>
        /// optional:  This params is for overriding the chilkat assembly being used. "(PROD VALUE MUST BE EMPTY)"  File must reside in same directory as this assembly.
        /// </summary>
        public string ChilKatAssemblyFileNameOverride { get; set; }


        /// <summary>
        /// This value is used to submit data to the mail search QR record set.
        /// The format is the same as an Organization API Key, except it is downvoted & encoded to hexidecimal (64chars @ 32 bytes)
        /// </summary>
        public string EncryptedSearchKeyHexEncoded { get; set; }

        /// <summary>
        /// decoded EncryptedSearchKeyHexEncoded, used in decryptor
        /// </summary>
        [JsonIgnore]
        internal byte[] EncryptedSearchKeyBytes { get; set; }
        
        /// <summary>
        /// This value uniquely identifies an organization. Used to verify 
        /// that we are encrypting to the correct ACM Server. The ACM Server 
        /// gives back a fingerprint of its public key. If it does not match the 
        /// value here, then an error will be thrown.
        /// </summary>
        public string OrganizationPublicKey { get; set; }


        /// <summary>
        /// runtime generated
        /// </summary>
        [JsonIgnore]
        internal string OrganizationPublicKeyFingerPrint { get; set; }

        /// <summary>
        /// version # of the mail migration tool
        /// </summary>
        public string MigrationVendorVersion { get; set; }

        /// <summary>
        /// name of the mail migration tool
        /// </summary>
        public string MigrationVendor { get; set; }

        /// <summary>
        /// custom guid generated for this run of the mail migration tool
        /// </summary>
        public string MigrationUuId { get; set; }
    }
}
