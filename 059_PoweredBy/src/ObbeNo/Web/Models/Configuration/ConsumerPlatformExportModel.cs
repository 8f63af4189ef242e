/*
 * Form model for exporting from a consumer platform, holding the platform type, its login and an
 * empty advanced model.
 */
using Newtonsoft.Json;
using PoweredBy.Domain.Platforms;
using PoweredBy.Localization.Attributes;
using mireza.Common;

namespace PoweredBy.Web.Models.Configuration
{
    public class ConsumerPlatformExportModel : IConfigurationModel<ConsumerPlatformExportAdvancedModel>
    {
        public ConsumerPlatformExportModel()
        {
        }

        public SourcePlatform SourcePlatformType { get; set; }

        /// <summary>
        /// This property is read-only and recomputed from SourcePlatformType on each read. Json.NET
        /// writes it out but cannot set it back when deserializing.
        /// </summary>
        public string Title { get { return SourcePlatformType.GetDescription(); } }

        /// <summary>
        /// JsonIgnore keeps this property and Port out of serialized output, and leaves them unset
        /// when JSON is read back.
        /// </summary>
        [JsonIgnore]
        public string ServerAddress { get; set; }

        [JsonIgnore]
        public int Port { get; set; }

        /// <summary>
        /// The login name must match the same email pattern used by the Box and Dropbox export
        /// models.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Consumer_Platforms_UserName_Name",
            "Configuration.Export_Consumer_Platforms_UserName_Description")]
        [LocalizedRequired]
        [LocalizedRegularExpression(@"^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        public string ConsumerName { get; set; }

        [LocalizedRequired]
        [LocalizationAttribute("Configuration.Export_Consumer_Platforms_UserPassword_Name",
            "Configuration.Export_Consumer_Platforms_UserPassword_Description")]
        public string ConsumerPassword { get; set; }

        public ConsumerPlatformExportAdvancedModel AdvancedSettings {get;set;}
    }
}
