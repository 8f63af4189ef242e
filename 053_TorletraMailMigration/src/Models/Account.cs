/*
 * JSON shapes for the accounts service. UserSettingsResponse reads an organization public key
 * (fingerprint, payload, type) out of user settings. RegisterTokenRequest is the body that pairs a
 * client instance id with a public key. The attributes fix the wire names apart from the C#
 * property names.
 */
using Newtonsoft.Json;

namespace Torletra.MailMigration.Models
{
    public class UserSettingsResponse
    {
        [JsonProperty("orgPublicKey")]
        public virtual PublicKey PublicKey { get; set; }
    }

    public class PublicKey
    {
        [JsonProperty("fingerprint")]
        public virtual string Fingerprint { get; set; }

        [JsonProperty("payload")]
        public virtual string Payload { get; set; }

        [JsonProperty("type")]
        public virtual string Type { get; set; }
    }

    public class RegisterTokenRequest
    {
        // clientInstanceId is the email of user in mail migration!
        public RegisterTokenRequest(string clientInstanceId, string publicKey)
        {
            this.ClientInstanceId = clientInstanceId;
            this.PublicKey = publicKey;
        }

        [JsonProperty("clientInstanceId")]
        public string ClientInstanceId { get; }

        [JsonProperty("publicKey")]
        public string PublicKey { get; }
    }
}
