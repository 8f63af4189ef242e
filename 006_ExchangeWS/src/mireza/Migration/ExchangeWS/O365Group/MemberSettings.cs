/*
 * Holds five nullable permission flags, each mapped to the JSON key of the same camelCase name.
 * Using bool? keeps three states: true, false, and null for a key that was absent or never set.
 * With default Json.NET settings a null flag is still written as an explicit null, because no
 * NullValueHandling is set here.
 */
using Newtonsoft.Json;

namespace mireza.Migration.ExchangeWS.O365Group
{
    public class MemberSettings
    {
        /// <summary>
        /// The first two use the same keys as GuestSettings; the other three are extra.
        /// </summary>
        private bool? _allowCreateUpdateChannels;
        private bool? _allowDeleteChannels;
        private bool? _allowAddRemoveApps;
        private bool? _allowCreateUpdateRemoveTabs;
        private bool? _allowCreateUpdateRemoveConnectors;

        [JsonProperty("allowCreateUpdateChannels")]
        public bool? AllowCreateUpdateChannels
        {
            get => _allowCreateUpdateChannels;
            set => _allowCreateUpdateChannels = value;
        }

        [JsonProperty("allowDeleteChannels")]
        public bool? AllowDeleteChannels
        {
            get => _allowDeleteChannels;
            set => _allowDeleteChannels = value;
        }

        [JsonProperty("allowAddRemoveApps")]
        public bool? AllowAddRemoveApps
        {
            get => _allowAddRemoveApps;
            set => _allowAddRemoveApps = value;
        }

        [JsonProperty("allowCreateUpdateRemoveTabs")]
        public bool? AllowCreateUpdateRemoveTabs
        {
            get => _allowCreateUpdateRemoveTabs;
            set => _allowCreateUpdateRemoveTabs = value;
        }

        [JsonProperty("allowCreateUpdateRemoveConnectors")]
        public bool? AllowCreateUpdateRemoveConnectors
        {
            get => _allowCreateUpdateRemoveConnectors;
            set => _allowCreateUpdateRemoveConnectors = value;
        }
    }
}
