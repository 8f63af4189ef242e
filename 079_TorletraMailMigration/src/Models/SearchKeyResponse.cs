/*
 * JSON shape of the search-key reply, mapping the "key" field to Key.
 */
namespace Torletra.MailMigration.Models
{
    public class SearchKeyResponse
    {
        [Newtonsoft.Json.JsonProperty("key")]
        public virtual string Key { get; set; }
    }
}
