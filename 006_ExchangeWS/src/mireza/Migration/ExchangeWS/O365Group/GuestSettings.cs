/*
 * Carries two nullable flags keyed allowCreateUpdateChannels and allowDeleteChannels; a missing
 * key reads as null rather than false, and with default Json.NET settings an unset flag is written
 * as an explicit null.
 */
using Newtonsoft.Json;

namespace mireza.Migration.ExchangeWS.O365Group
{
    public class GuestSettings
    {
        private bool? _allowCreateUpdateChannels;
        private bool? _allowDeleteChannels;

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
    }
}
