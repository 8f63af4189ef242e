/*
 * JSON body carrying a single public key under the publicKey property name.
 */
using Newtonsoft.Json;

namespace Torletra.MailMigration.Models
{
    internal class PublicKeyRequest
    {
        public PublicKeyRequest(string publicKey)
        {
            this.PublicKey = publicKey;
        }

        [JsonProperty("publicKey")]
        public string PublicKey { get; set; }
    }
}
