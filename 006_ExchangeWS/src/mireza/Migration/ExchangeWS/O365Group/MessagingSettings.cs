/*
 * Holds five nullable flags about editing, deleting and mentions, each bound to the matching
 * camelCase JSON key. A null flag stays null through a round trip, so a reader cannot tell an
 * omitted key from an explicit null; with default Json.NET settings null flags are written as null
 * rather than dropped.
 */
using Newtonsoft.Json;

namespace mireza.Migration.ExchangeWS.O365Group
{
    public class MessagingSettings
    {
        /// <summary>
        /// Backing fields start null, not false, so a new instance holds no setting until one is
        /// assigned.
        /// </summary>
        private bool? _allowUserEditMessages;
        private bool? _allowUserDeleteMessages;
        private bool? _allowOwnerDeleteMessages;
        private bool? _allowTeamMentions;
        private bool? _allowChannelMentions;

        [JsonProperty("allowUserEditMessages")]
        public bool? AllowUserEditMessages
        {
            get => _allowUserEditMessages;
            set => _allowUserEditMessages = value;
        }

        [JsonProperty("allowUserDeleteMessages")]
        public bool? AllowUserDeleteMessages
        {
            get => _allowUserDeleteMessages;
            set => _allowUserDeleteMessages = value;
        }

        [JsonProperty("allowOwnerDeleteMessages")]
        public bool? AllowOwnerDeleteMessages
        {
            get => _allowOwnerDeleteMessages;
            set => _allowOwnerDeleteMessages = value;
        }

        [JsonProperty("allowTeamMentions")]
        public bool? AllowTeamMentions
        {
            get => _allowTeamMentions;
            set => _allowTeamMentions = value;
        }

        [JsonProperty("allowChannelMentions")]
        public bool? AllowChannelMentions
        {
            get => _allowChannelMentions;
            set => _allowChannelMentions = value;
        }
    }
}
