/*
 * Holds the has_more flag and cursor string that list responses such as DropboxListFolder inherit.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Dropbox.Models.V2
{
    public class DropboxList
    {
        [JsonProperty("has_more")]
        public bool HasMore { get; set; }

        [JsonProperty("cursor")]
        public string Cursor { get; set; }
    }
}
