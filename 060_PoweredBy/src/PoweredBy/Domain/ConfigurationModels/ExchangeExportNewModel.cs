/*
 * Holds Exchange export connection settings: version, admin name and password, domain,
 * autodiscovery address and a nested advanced-settings object. Each accessor just reads or writes
 * a private backing field, so all checks live in the declared attributes. AdvancedSettings uses
 * the same class named in IConfigurationModel.
 */
using mireza.Common;
using System;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class ExchangeExportNewModel: BaseOfficeExchangeModel, IConfigurationModel<ExchangeExportAdvancedNewModel>
    {
        private ExchangeVersion _selectedExchangeVersion;
        private string _adminPassword;
        private string _autoDiscoveryUrl;
        private ExchangeExportAdvancedNewModel _advancedSettings;
        private string _domainName;
        private string _adminName;

        [Localization("Configuration.Export_Exchange_Version_Name", "Configuration.Export_Exchange_Version_Desc")]
        [SettingsSection("Version")]
        public ExchangeVersion SelectedExchangeVersion
        {
            get { return _selectedExchangeVersion; }
            set { _selectedExchangeVersion = value; }
        }

        /// <summary>
        /// Required but has no pattern. The string is kept exactly as given.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Export_OfficeExchange_AdminPassword_Name", "Configuration.Export_OfficeExchange_AdminPapssword_Desc")]
        [SettingsSection("AccountDetails")]
        public string AdminPassword
        {
            get
            {
                return _adminPassword;
            }
            set
            {
                _adminPassword = value;

            }
        }

        /// <summary>
        /// Allows an optional http, https or ftp scheme in any letter case and an optional ://,
        /// then needs a host ending in a dot and two or three letters. So
        /// mail.example.com/autodiscover matches, while mailserver with no dot fails.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Name", "Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Desc")]
        [LocalizedRegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\:\/\/)?[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
        [SettingsSection("AccountDetails")]
        public string AutoDiscoveryUrl
        {
            get
            {
                return _autoDiscoveryUrl;
            }
            set
            {
                _autoDiscoveryUrl = value;

            }
        }
        /// <summary>
        /// Has no attributes, unlike the other properties, and is null until assigned.
        /// </summary>
        public ExchangeExportAdvancedNewModel AdvancedSettings
        {
            get
            {
                return _advancedSettings;
            }
            set
            {
                _advancedSettings = value;
            }
        }

        /// <summary>
        /// Needs at least one dotted label before a final label of two or more characters, so
        /// corp.local matches and corp alone does not.
        /// </summary>
        [Localization("Configuration.Export_OfficeExchange_DomainName_Name", "Configuration.Export_OfficeExchange_DomainName_Desc")]
        [LocalizedRequired]
        [LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\\:\\/\\/)?(?:[w|W]{0,3}\\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
        [SettingsSection("AccountDetails")]
        public string DomainName
        {
            get { return _domainName; }
            set { _domainName = value; }
        }

        /// <summary>
        /// Required with no pattern, unlike DomainName and AutoDiscoveryUrl.
        /// </summary>
        [Localization("Configuration.Export_OfficeExchange_AdminName_Name", "Configuration.Export_OfficeOnPremExchange_AdminName_Desc")]
        [LocalizedRequired]
        [SettingsSection("AccountDetails")]
        public string AdminName
        {
            get { return _adminName; }
            set { _adminName = value; }
        }
    }
}
