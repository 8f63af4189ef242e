namespace mireza.Migration.Core
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// Team messaging permissions. The nullable flags let an unset value be distinguished from an
    /// explicit false.
    /// </summary>
    public class MessagingSettings
    {
        /// <summary>
        /// Gets or sets if users are allowed to edit their sent messages.
        /// Only owners can update this setting.
        /// </summary>
        [JsonPropertyName(name: "allowUserEditMessages")]
        public bool? AllowUserEditMessages { get; set; }

        /// <summary>
        /// Gets or sets if users are allowed to delete their sent messages.
        /// Only owners can update this setting.
        /// </summary>
        [JsonPropertyName(name: "allowUserDeleteMessages")]
        public bool? AllowUserDeleteMessages { get; set; }

        /// <summary>
        /// Gets or sets if owners are allowed to delete messages.
        /// Only owners can update this setting.
        /// </summary>
        [JsonPropertyName(name: "allowOwnerDeleteMessages")]
        public bool? AllowOwnerDeleteMessages { get; set; }

        /// <summary>
        /// Gets or sets if `@team` mentions are allowed.
        /// Only owners can update this setting.
        /// </summary>
        [JsonPropertyName(name: "allowTeamMentions")]
        public bool? AllowTeamMentions { get; set; }

        /// <summary>
        /// Gets or sets if `@channel` mentions are allowed. 
        /// Only owners can update this setting.
        /// </summary>
        [JsonPropertyName(name: "allowChannelMentions")]
        public bool? AllowChannelMentions { get; set; }
    }
}
