/*
 * Wraps one source id for serialization; OptIn means only the JsonProperty-marked SourceId is
 * written, and its sourceId key is left out when the value is null.
 */
using Newtonsoft.Json;

namespace mireza.Migration.ExchangeWS.O365Group
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GroupSourceId
    {
        private string _sourceId;
        /// <summary>
        /// With no parameterless constructor, Json.NET can use this one when reading, matching its
        /// sourceId parameter to the property.
        /// </summary>
        public GroupSourceId(string sourceId)
        {
            SourceId = sourceId;
        }
        [JsonProperty(Required = Required.Default, NullValueHandling = NullValueHandling.Ignore, PropertyName = "sourceId")]
        public string SourceId
        {
            get
            {
                return this._sourceId;
            }
            set
            {
                if (SourceId != value)
                {
                    this._sourceId = value;                    
                }
            }
        }
    }
}
