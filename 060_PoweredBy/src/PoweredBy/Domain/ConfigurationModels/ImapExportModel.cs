using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// IMAP export page settings: server, port and admin account; the rest is in AdvancedSettings.
    /// The address may carry a ":port" suffix, which the mapping to ImapExport cuts off.
    /// </summary>
    public class ImapExportModel : IConfigurationModel<ImapExportAdvancedModel>
    {
        [LocalizedRequired]
        [Localization("Configuration.Export_Imap_ServerAddress_Name", "Configuration.Export_Imap_ServerAddress_Description")]
        public string ServerAddress { get; set; }

        [LocalizedRequired]
        [Localization("Configuration.Export_Imap_Port_Name", "Configuration.Export_Imap_Port_Description")]
        public int Port { get; set; }

        [LocalizedRequired]
        [Localization("Configuration.Export_Imap_AdminName_Name", "Configuration.Export_Imap_AdminName_Description")]
        public string AdminName { get; set; }

        [LocalizedRequired]
        [Localization("Configuration.Export_Imap_AdminPassword_Name", "Configuration.Export_Imap_AdminPassword_Description")]
        public string AdminPassword { get; set; }

        public ImapExportAdvancedModel AdvancedSettings { get; set; }
    }
}
