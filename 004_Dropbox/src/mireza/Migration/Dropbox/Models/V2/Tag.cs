/*
 * Wraps a Dropbox union value whose JSON object carries its variant name under the .tag key.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Dropbox.Models.V2
{
    public class Tag
    {
        private string _value;

        public Tag()
        {

        }

        [JsonProperty(".tag")]
        public string Value { get => _value; set => _value = value; }
    }
}
