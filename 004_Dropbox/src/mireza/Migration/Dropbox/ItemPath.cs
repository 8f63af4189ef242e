/*
 * Maps a JSON ".tag" field onto the Tag string property.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Dropbox
{
    public class ItemPath
    {
		[JsonProperty(".tag")]
		public string Tag { get; set; }
    }
}
