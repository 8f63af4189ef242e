/*
 * Holds the settings for importing from Exchange: admin credentials, the domain, an optional
 * autodiscovery URL, the chosen Exchange version and a nested advanced-settings object whose type
 * is fixed by the IConfigurationModel interface it implements. Each property is a plain
 * field-backed getter and setter with no logic, so all checking and presentation data sit in
 * attributes: required and regular-expression validators, localization keys and settings-section
 * names. Four properties share the AccountDetails section, and the version sits alone under
 * Version.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PoweredBy.Common.Models;
using mireza.Common;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class ExchangeImportModel : BaseOfficeExchangeModel, IConfigurationModel<ExchangeImportAdvancedModel>
    {
        private string adminName;
        private string adminPassword;
        private string domainName;
        private ExchangeVersion selectedExchangeVersion;
        private string autoDiscoveryUrl;
        private ExchangeImportAdvancedModel advancedSettings;

        [LocalizedRequired]
        [PoweredBy.Localization.Attributes.Localization("Configuration.Export_OfficeExchange_AdminName_Name", "Configuration.Export_OfficeOnPremExchange_AdminName_Desc")]
        [SettingsSection("AccountDetails")]
        public string AdminName
        {
            get { return adminName; }
            set { adminName = value; }
        }

        [LocalizedRequired]
        [PoweredBy.Localization.Attributes.Localization("Configuration.Export_OfficeExchange_AdminPassword_Name", "Configuration.Export_OfficeExchange_AdminPapssword_Desc")]
        [SettingsSection("AccountDetails")]
        public string AdminPassword
        {
            get { return adminPassword; }
            set { adminPassword = value; }
        }

        /// <summary>
        /// Accepts an optional http or https scheme in any letter case, an optional "://", an
        /// optional short www-style prefix, then one or more dot-terminated labels and a final
        /// label of at least two characters; mail.example.org matches, while a single label such as
        /// localhost fails because at least one dot is needed.
        /// </summary>
        [LocalizedRequired]
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\\:\\/\\/)?(?:[w|W]{0,3}\\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
        [PoweredBy.Localization.Attributes.Localization("Configuration.Export_OfficeExchange_DomainName_Name", "Configuration.Export_OfficeExchange_DomainName_Desc")]
        [Readonly]
        [SettingsSection("AccountDetails")]
        public string DomainName
        {
            get { return domainName; }
            set { domainName = value; }
        }

        [PoweredBy.Localization.Attributes.Localization("Configuration.Export_Exchange_Version_Name", "Configuration.Export_Exchange_Version_Desc")]
        [SettingsSection("Version")]
        public ExchangeVersion SelectedExchangeVersion
        {
            get { return selectedExchangeVersion; }
            set { selectedExchangeVersion = value; }
        }

        /// <summary>
        /// Not marked required, unlike the other account fields; a given value must look like an
        /// optional http, https or ftp scheme and "://", then a host ending in a dot and two or
        /// three letters, then an optional colon port and path.
        /// </summary>
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\\:\\/\\/)?[a-zA-Z0-9\\-\\.]+\\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*$")]
        [PoweredBy.Localization.Attributes.Localization("Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Name", "Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Desc")]
        [SettingsSection("AccountDetails")]
        public string AutoDiscoveryUrl
        {
            get { return autoDiscoveryUrl; }
            set { autoDiscoveryUrl = value; }
        }

        /// <summary>
        /// Has no validation or section attributes and stays null until assigned.
        /// </summary>
        public ExchangeImportAdvancedModel AdvancedSettings
        {
            get { return advancedSettings; }
            set { advancedSettings = value; }
        }
    }
}
