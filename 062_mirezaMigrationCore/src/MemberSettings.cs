namespace mireza.Migration.Core
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// Team member permission settings. Each flag is nullable so that an unset value stays null and
    /// is left out of or ignored in the payload, rather than being sent as false.
    /// </summary>
    public class MemberSettings
    {
        /// <summary>
        /// Gets or sets if members are allowed to create and update channels.
        /// Only owners can update this setting.
        /// </summary>
        [JsonPropertyName(name: "allowCreateUpdateChannels")]
        public bool? AllowCreateUpdateChannels { get; set; }

        /// <summary>
        /// Gets or sets if members are allowed to delete channels.
        /// Only owners can update this setting.
        /// </summary>
        [JsonPropertyName(name: "allowDeleteChannels")]
        public bool? AllowDeleteChannels { get; set; }

        /// <summary>
        /// Gets or sets if members are allowed to add and remove apps.
        /// Only owners can update this setting.
        /// </summary>
        [JsonPropertyName(name: "allowAddRemoveApps")]
        public bool? AllowAddRemoveApps { get; set; }

        /// <summary>
        /// Gets or sets if members are allowed to add, remove, or update tabs.
        /// Only owners can update this setting.
        /// </summary>
        [JsonPropertyName(name: "allowCreateUpdateRemoveTabs")]
        public bool? AllowCreateUpdateRemoveTabs { get; set; }

        /// <summary>
        /// Gets or sets if members are allowed to add, remove, or update connectors.
        /// Only owners can update this setting.
        /// </summary>
        [JsonPropertyName(name: "allowCreateUpdateRemoveConnectors")]
        public bool? AllowCreateUpdateRemoveConnectors { get; set; }
    }
}
