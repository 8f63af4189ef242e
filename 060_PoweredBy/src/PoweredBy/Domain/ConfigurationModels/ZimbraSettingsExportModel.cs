/*
 * Declares the main Zimbra export settings: server address and ports, admin and test account
 * credentials, domain, and the protocol used for REST and for SOAP. Each value carries a
 * localization key pair, a SettingsSection tag and, where needed, required, range or
 * regular-expression rules. The class implements IConfigurationModel with
 * ZimbraSettingsExportAdvancedModel as its type argument, and it holds those advanced options in
 * AdvancedSettings.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class ZimbraSettingsExportModel : IConfigurationModel<ZimbraSettingsExportAdvancedModel>
    {
        [LocalizationAttribute("Configuration.Export_Zimbra_ServerAddress_Name", "Configuration.Export_Zimbra_ServerAddress_Description")]
        [LocalizedRegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?((([a-zA-Z0-9]([a-zA-Z0-9-]*[a-zA-Z0-9])?)\.)+)[a-zA-Z]{2,}$|^\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}$")]
        [LocalizedRequired]
        [SettingsSection("ServerDetails")]
        public string ServerAddress { get; set; }

        [LocalizationAttribute("Configuration.Export_Zimbra_RestPort_Name", "Configuration.Export_Zimbra_RestPort_Description")]
        [LocalizedRange(0, int.MaxValue)]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection("ServerDetails")]
        public int RestPort { get; set; }

        [LocalizationAttribute("Configuration.Export_Zimbra_SoapPort_Name", "Configuration.Export_Zimbra_SoapPort_Description")]
        [LocalizedRequired]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        [SettingsSection("ServerDetails")]
        public int SoapPort { get; set; }

        [LocalizationAttribute("Configuration.Export_Zimbra_AdminName_Name", "Configuration.Export_Zimbra_AdminName_Description")]
        [LocalizedRegularExpression(@"(^[a-zA-Z0-9!#$%&'*+\/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+\/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$)|((^[a-zA-Z0-9!#\/$%&'*+=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#\/$%&'*+=?^_`{|}~-]+)*)$)")]
        [LocalizedRequired]
        [SettingsSection("AdminSettings")]
        public string AdminName { get; set; }

        [LocalizationAttribute("Configuration.Export_Zimbra_AdminPassword_Name", "Configuration.Export_Zimbra_AdminPassword_Description")]
        [LocalizedRequired]
        [SettingsSection("AdminSettings")]
        public string AdminPassword { get; set; }

        [LocalizationAttribute("Configuration.Export_Zimbra_TestUserName_Name", "Configuration.Export_Zimbra_TestUserName_Description")]
        [LocalizedRequired]
        [LocalizedRegularExpression(@"^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [SettingsSection("AdminSettings")]
        public string TestUserName { get; set; }

        [LocalizationAttribute("Configuration.Export_Zimbra_Domain_Name", "Configuration.Export_Zimbra_Domain_Description")]
        [LocalizedRegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?(?:[w|W]{0,3}\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
        [SettingsSection("DomainSettings")]
        public string Domain { get; set; }
        
        [LocalizationAttribute("Configuration.Export_Zimbra_REST_Connection_ProtocolConnection_Name",
            "Configuration.Export_REST_Connection_ProtocolConnection_Description")]
        [SettingsSection("ServerDetails")]
        public ConnectionProtocol ZimbraConnectionProtocol { get; set; }
        
        [LocalizationAttribute("Configuration.Export_Zimbra_Soap_Connection_ProtocolConnection_Name",
            "Configuration.Export_Soap_Connection_ProtocolConnection_Description")]
        [SettingsSection("ServerDetails")]
        public ConnectionProtocol ZimbraSoapConnectionProtocol { get; set; }
        
        /// <summary>
        /// Carries no attributes. It holds the advanced options, which have their own section and
        /// validation tags.
        /// </summary>
        public ZimbraSettingsExportAdvancedModel AdvancedSettings { get; set; }
    }
}
