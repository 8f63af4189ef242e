/*
 * Permission entry serialized with System.Text.Json under the short property names "e", "r" and
 * "t".
 */
using System.Text.Json.Serialization;

namespace mireza.Migration.Core.RestoreBackup
{
    public class Permission
    {
        [JsonPropertyName("e")]
        public string EmailAddress { get; set; }
        [JsonPropertyName("r")]
        public string Role { get; set; }
        [JsonPropertyName("t")]
        public string Type { get; set; }
        
    }
}
