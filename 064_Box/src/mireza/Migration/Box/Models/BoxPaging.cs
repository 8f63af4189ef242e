/*
 * Holds the limit and offset paging values read from JSON; either one stays 0 when its field is
 * absent.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Box.Models
{
    public class BoxPaging
    {
        private int _limit;
        private int _offset;

        [JsonProperty(PropertyName = "limit")]
        public int Limit
        {
            get { return _limit; }

            set { _limit = value; }
        }

        [JsonProperty(PropertyName = "offset")]
        public int Offset
        {
            get { return _offset; }

            set { _offset = value; }
        }
    }
}
