/*
 * Holds the migration settings as a JSON-bindable object; the two [JsonIgnore] members are
 * internal and skipped by Newtonsoft.Json, so they must be set in code rather than read from the
 * file.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Torletra.MailMigration
{

  public class Config
  {
    public string MigrationAcmHostName { get; set; }
    public List<string> MigrationDomains { get; set; }
    public string DefaultPolicyOwnerSmtpAddress { get; set; }
    public string TokenId { get; set; }
    /// <summary>
    /// The request signer UTF-8 encodes this as its HMAC key and sends TokenId beside the
    /// signature, as "&lt;null&gt;" when missing.
    /// </summary>
    public string Secret { get; set; }
    public string DebugOverrideSenderSmtpAddr { get; set; }
    public string DebugIncludeRecipientSmtpAddr { get; set; }
    public string ChilKatAssemblyFileNameOverride { get; set; }

    public string EncryptedSearchKeyHexEncoded { get; set; }
    [JsonIgnore] internal byte[] EncryptedSearchKeyBytes { get; set; }
    public string OrganizationPublicKey { get; set; }
    [JsonIgnore]
    internal string OrganizationPublicKeyFingerPrint { get; set; }
    public string MigrationVendorVersion { get; set; }
    public string MigrationVendor { get; set; }
    public string MigrationUuId { get; set; }


    public Config()
    {
    }


  }
}
