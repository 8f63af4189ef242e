/*
 * JSON reply whose key property carries the search key string.
 */
using Newtonsoft.Json;

namespace Torletra.MailMigration.Models
{
    public class SearchKeyResponse
    {
        [JsonProperty("key")]
        public virtual string Key { get; set; }
    }
}
