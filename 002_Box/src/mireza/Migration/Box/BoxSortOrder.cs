/*
 * Sort field and direction for Box listings, read from JSON "by" and "direction". Outside the
 * class, values are set only by Json.NET through the attributed private setters.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Box
{
	public enum BoxSortBy { Type, Id, Date, Name, Size }

	public enum BoxSortDirection { ASC, DESC }

	public class BoxSortOrder
	{
        private BoxSortBy _by;
        private BoxSortDirection _direction;

        [JsonProperty("by")]
        public BoxSortBy By { get { return _by; } private set { this._by = value; } }

        [JsonProperty("direction")]
        public BoxSortDirection Direction { get { return _direction; } private set { this._direction = value; } }
    }
}
