// Stand-in for the Torletra client SDK: the key server's policy model (what is posted to /api/policies and read back).
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TorletraAcm.v2.Data
{
    /// <summary>An access policy: who owns it, who may open the data, its keys and storage links.</summary>
    public class Policy
    {
        [JsonProperty("uuid")] public string Uuid { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("owner")] public string Owner { get; set; }
        [JsonProperty("displayName")] public string DisplayName { get; set; }
        [JsonProperty("simplePolicy")] public SimplePolicy SimplePolicy { get; set; } = new SimplePolicy();
        [JsonProperty("keys")] public List<PolicyKey> Keys { get; set; } = new List<PolicyKey>();
        [JsonProperty("children")] public List<Policy> Children { get; set; }
        [JsonProperty("clientInfo")] public ClientInfo ClientInfo { get; set; }
        [JsonProperty("storageLinks")] public StorageLinks StorageLinks { get; set; }
    }

    public class SimplePolicy
    {
        [JsonProperty("state"), JsonConverter(typeof(StringEnumConverter))] public StateOption State { get; set; }
        [JsonProperty("isManaged")] public bool IsManaged { get; set; }
        [JsonProperty("emailUsers")] public IList<string> EmailUsers { get; set; }
        [JsonProperty("activeBegin")] public string ActiveBegin { get; set; }
        [JsonProperty("activeEnd")] public string ActiveEnd { get; set; }
        [JsonProperty("authorizations")] public IList<string> Authorizations { get; set; }
    }

    public enum StateOption
    {
        Active,
        Inactive,
        Revoked
    }

    /// <summary>One key of a policy: the payload key, wrapped for a public key or handed to the key server.</summary>
    public class PolicyKey
    {
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("details")] public PolicyKeyDetails Details { get; set; } = new PolicyKeyDetails();
    }

    public class PolicyKeyDetails
    {
        [JsonProperty("publicKeyFingerprint")] public string PublicKeyFingerprint { get; set; }
        [JsonProperty("wrappedKey")] public string WrappedKey { get; set; }
        [JsonProperty("key")] public string Key { get; set; }
    }

    public class ClientInfo
    {
        [JsonProperty("platform")] public string Platform { get; set; }
        [JsonProperty("personalIntro")] public PersonalIntro PersonalIntro { get; set; }
        [JsonProperty("campaignId")] public string CampaignId { get; set; }
        [JsonProperty("templateId")] public string TemplateId { get; set; }
    }

    public class PersonalIntro
    {
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("isModified")] public bool IsModified { get; set; }
    }

    /// <summary>Where the ciphertext of a policy's payload and metadata is put and read.</summary>
    public class StorageLinks
    {
        [JsonProperty("payload")] public StorageLink Payload { get; set; }
        [JsonProperty("metadata")] public StorageLink Metadata { get; set; }
    }

    public class StorageLink
    {
        [JsonProperty("upload")] public string Upload { get; set; }
        [JsonProperty("download")] public string Download { get; set; }
    }

    /// <summary>The key server's answer to a new policy.</summary>
    public class CreatePolicyResponse
    {
        [JsonProperty("uuid")] public string Uuid { get; set; }
        [JsonProperty("storageLinks")] public StorageLinks StorageLinks { get; set; }
    }

    /// <summary>A user's settings on the accounts service: the organization public key the user encrypts to.</summary>
    public class UserSetting
    {
        [JsonProperty("orgPublicKey")] public UserPublicKey PublicKey { get; set; }
    }

    public class UserPublicKey
    {
        [JsonProperty("fingerprint")] public string Fingerprint { get; set; }
        [JsonProperty("payload")] public string Payload { get; set; }
    }
}
