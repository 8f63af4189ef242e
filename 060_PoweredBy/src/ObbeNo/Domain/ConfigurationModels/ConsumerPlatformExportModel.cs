/*
 * Holds the settings for exporting to a consumer mail platform: the chosen platform, the account
 * name and password, and an advanced-settings object. The display title is derived from the
 * selected platform. Server address and port are left out of JSON serialization. The two
 * credential properties share one settings section and carry required, format and localization
 * attributes.
 */
using mireza.Common;
using Newtonsoft.Json;
using PoweredBy.Common.Models;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Domain.Platforms;
using PoweredBy.Localization;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class ConsumerPlatformExportModel : IConfigurationModel<ConsumerPlatformExportAdvancedModel>
    {
        public SourcePlatform SourcePlatformType { get; set; }

        /// <summary>
        /// Computed on every read by calling GetDescription on the current SourcePlatformType, so
        /// it follows any change to that property and is never stored separately.
        /// </summary>
        public string Title => SourcePlatformType.GetDescription();

        /// <summary>
        /// Ignored by Newtonsoft.Json, so it is neither written to nor read from the serialized
        /// configuration.
        /// </summary>
        [JsonIgnore]
        public string ServerAddress { get; set; }

        [JsonIgnore]
        public int Port { get; set; }

        [SettingsSection("UserDetails")]
        [LocalizedRequired]
        [LocalizedRegularExpression(@"^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [Localization("Configuration.Export_Consumer_Platforms_UserName_Name", "Configuration.Export_Consumer_Platforms_UserName_Description")]
        public string ConsumerName { get; set; }

        [SettingsSection("UserDetails")]
        [LocalizedRequired]
        [Localization("Configuration.Export_Consumer_Platforms_UserPassword_Name", "Configuration.Export_Consumer_Platforms_UserPassword_Description")]
        public string ConsumerPassword { get; set; }

        public ConsumerPlatformExportAdvancedModel AdvancedSettings { get; set; }
    }
}
