/*
 * Box item model for a web link, adding the url read from JSON.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Box.Models
{
    public class BoxWebLink : BoxItem
    {
        public const string FieldUrl = "url";

        private string _url;

        [JsonProperty(PropertyName = "url")]
        public string Url
        {
            get { return _url; }

            private set { _url = value; }
        }
    }
}
