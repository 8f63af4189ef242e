using mireza.Migration.Core;
using PoweredBy.Common.Enums;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// The settings needed for the Lotus Notes export.
    /// </summary>
    public class LotusNotesSettingsExportModel : IConfigurationModel<LotusNotesSettingsExportAdvancedModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LotusNotesSettingsExportModel"/> class.
        /// </summary>
        public LotusNotesSettingsExportModel()
        {
        }

        /// <summary>
        /// Gets or sets the Lotus Notes server.
        /// </summary>
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.Export_LotusNotes_ServerAddress_Name",
            "Configuration.Export_LotusNotes_ServerAddress_Description")]
        [LocalizedRegularExpression(@"^([a-zA-Z0-9& .\-:\/_]*)$")]
        [SettingsSection("ServerDetails")]
        public string ServerAddress { get; set; }

        /// <summary>
        /// Gets or sets the Notes ID file.
        /// </summary>
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.Export_LotusNotes_IdFile_Name",
            "Configuration.Export_LotusNotes_IdFile_Description")]
        [SettingsSection("ServerDetails")]
        [File("NotesIdPath",
            SettingsType.Job,
            "Configuration.Export_LotusNotes_IdFile_Description_API",
            false)]
        public string IdFile { get; set; }

        /// <summary>
        /// Gets or sets the Notes Admin name.
        /// </summary>
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.Export_LotusNotes_AdminName_Name",
            "Configuration.Export_LotusNotes_AdminName_Description")]
        [SettingsSection("ClientAuthorizationSettings")]
        public string LotusAdminName { get; set; }

        /// <summary>
        /// Gets or sets the Notes Admin password.
        /// </summary>
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.Export_LotusNotes_AdminPassword_Name",
            "Configuration.Export_LotusNotes_AdminPassword_Description")]
        [SettingsSection("ClientAuthorizationSettings")]
        public string LotusAdminPassword { get; set; }

        /// <summary>
        /// Gets or sets the Lotus Notes Windows Username.
        /// </summary>
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.Export_LotusNotes_WindowsUsername_Name",
            "Configuration.Export_LotusNotes_WindowsUsername_Description")]
        [SettingsSection("WindowsAuthorizationSettings")]
        public string LotusWindowsUserName { get; set; }

        /// <summary>
        /// Gets or sets the Lotus Notes Windows Password.
        /// </summary>
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.Export_LotusNotes_WindowsPassword_Name",
            "Configuration.Export_LotusNotes_WindowsPassword_Description")]
        [SettingsSection("WindowsAuthorizationSettings")]
        public string LotusWindowsPassword { get; set; }

        /// <summary>
        /// Gets or sets the type of mechanism to use for authenticating
        /// </summary>
        [LocalizedRequired]
        [LocalizationAttribute("Configuration.Export_LotusNotes_LogonType_Name",
            "Configuration.Export_LotusNotes_LogonType_Description")]
        [SettingsSection("WindowsAuthorizationSettings")]
        public LogonType LotusNotesLogonType { get; set; }

        /// <summary>
        /// Gets or sets the advanced settings
        /// </summary>
        public LotusNotesSettingsExportAdvancedModel AdvancedSettings { get; set; }
    }
}
