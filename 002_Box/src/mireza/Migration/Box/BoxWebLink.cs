/*
 * Box item variant that carries a link URL. Json.NET fills it from the "url" field through the
 * private setter.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Box
{
    public class BoxWebLink : BoxItem
    {
        public const string FieldUrl = "url";

        private string _url;

        public BoxWebLink()
        {
        }

        [JsonProperty(FieldUrl)]
        public string Url
        {
            get { return _url; }
            private set { _url = value; }
        }

    }
}
