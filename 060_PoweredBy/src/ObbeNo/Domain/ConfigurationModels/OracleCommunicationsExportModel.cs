/*
 * Holds the required connection settings for the Oracle Communications export. Through
 * IConfigurationModel with OracleCommunicationsExportAdvancedModel as its type argument, it links
 * to the optional settings in AdvancedSettings. The four connection properties all sit in the
 * "ServerDetails" section and are all marked LocalizedRequired.
 */
using PoweredBy.Localization;
using PoweredBy.Localization.Attributes;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ZenroVoApi.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{

    public class OracleCommunicationsExportModel : IConfigurationModel<OracleCommunicationsExportAdvancedModel>
    {
        /// <summary>
        /// The pattern accepts a host made of lowercase letters, digits, hyphens and dots, or four
        /// groups of one to three digits. Either form may be followed by a colon and one to five
        /// digits, as in host:993.
        /// </summary>
        [LocalizedRequired]
        [LocalizedRegularExpression(@"^(([a-z0-9\-\.]+)|(\d{1,3}.\d{1,3}.\d{1,3}.\d{1,3}))(:[0-9]{1,5})?$")]
        [LocalizationAttribute("Configuration.Export_OracleCommunications_ServerAddress_Name", "Configuration.Export_OracleCommunications_ServerAddress_Description")]
        [SettingsSection("ServerDetails")]
        public string ServerAddress { get; set; }

        [LocalizedRequired]
        [LocalizationAttribute("Configuration.Export_OracleCommunications_Port_Name", "Configuration.Export_OracleCommunications_Port_Description")]
        [SettingsSection("ServerDetails")]
        public int Port { get; set; }

        /// <summary>
        /// Uses the same address-or-bare-name pattern as TestName in the advanced model.
        /// </summary>
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.Export_OracleCommunications_AdminName_Name", "Configuration.Export_OracleCommunications_AdminName_Description")]
        [LocalizedRegularExpression(@"(^[a-zA-Z0-9!#$%&'*+\/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+\/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$)|((^[a-zA-Z0-9!#\/$%&'*+=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#\/$%&'*+=?^_`{|}~-]+)*)$)")]
        [SettingsSection("ServerDetails")]
        public string AdminName { get; set; }

        [LocalizedRequired]
        [LocalizationAttribute("Configuration.Export_OracleCommunications_AdminPassword_Name", "Configuration.Export_OracleCommunications_AdminPassword_Description")]
        [SettingsSection("ServerDetails")]
        public string AdminPassword { get; set; }


        /// <summary>
        /// Carries no attributes, so it has no localization keys, section or required mark of its
        /// own.
        /// </summary>
        public OracleCommunicationsExportAdvancedModel AdvancedSettings { get; set; }
    }
}
