/*
 * Defines the settings a Google Apps export takes: a main model and an advanced model. The main
 * model extends the shared Google settings model with a required domain name. The advanced model
 * holds feature switches, limits and free-text options and is attached through AdvancedSettings,
 * and the generic interface ties the main model to that advanced type. Every property carries a
 * pair of localization keys, one for its display name and one for its description, and a few also
 * carry required, range and integer-only attributes. Both constructors are empty, so a new
 * instance holds default values until binding or a caller fills it.
 */
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Web.Models.Configuration
{
    /// <summary>
    /// The constructor sets nothing, so every switch here starts false, both strings start null and
    /// both integer limits start at 0.
    /// </summary>
    public class GoogleAppsExportAdvancedModel
    {
        public GoogleAppsExportAdvancedModel()
        {
            
        }

        /// <summary>
        /// This switch and the other booleans carry only localization keys and no validation
        /// attributes.
        /// </summary>
        [Localization("Configuration.Export_GoogleApps_MigrateAllDriveItems_Name",
            "Configuration.Export_GoogleApps_MigrateAllDriveItems_Description")]
        public bool MigrateAllDriveItems { get; set; }

        [Localization("Configuration.Export_GoogleApps_CheckDomainSharing_Name",
            "Configuration.Export_GoogleApps_CheckDomainSharing_Description")]
        public bool CheckDomainSharing { get; set; }

        [Localization("Configuration.Export_GoogleApps_MigrateItemsFromListedUsers_Name",
            "Configuration.Export_GoogleApps_MigrateItemsFromListedUsers_Description")]
        public bool MigrateItemsFromListedUsers { get; set; }

        [Localization("Configuration.Export_GoogleApps_PerserveModifiedDate_Name",
            "Configuration.Export_GoogleApps_PerserveModifiedDate_Description")]
        public bool PerserveModifiedDate { get; set; }

        /// <summary>
        /// The attributes mark this value as required and integer-only, with bounds of 1 and 1000;
        /// the default of 0 lies below the lower bound, so a fresh instance needs an explicit
        /// value.
        /// </summary>
        [Localization(
            "Configuration.Export_GoogleApps_MaximumResultsPerRequest_Name",
            "Configuration.Export_GoogleApps_MaximumResultsPerRequest_Description")]
        [LocalizedRequired]
        [LocalizedRange(1, 1000)]
        [IntegerOnly]
        public int MaximumResultsPerRequest { get; set; }

        [Localization("Configuration.Export_GoogleApps_AllowMissingSpecialFolders_Name",
            "Configuration.Export_GoogleApps_AllowMissingSpecialFolders_Description")]
        public bool AllowMissingSpecialFolders { get; set; }

        [Localization("Configuration.Export_GoogleApps_MigrateAccountDelegates_Name",
             "Configuration.Export_GoogleApps_MigrateAccountDelegates_Description")]
        public bool MigrateAccountDelegates { get; set; }

        [Localization("Configuration.Export_GoogleApps_MigrateSignature_Name",
             "Configuration.Export_GoogleApps_MigrateSignature_Description")]
        public bool MigrateSignature { get; set; }

        [Localization("Configuration.Export_GoogleApps_MigrateForwardingSettings_Name",
            "Configuration.Export_GoogleApps_MigrateForwardingSettings_Description")]
        public bool MigrateForwardingSettings { get; set; }

        [Localization("Configuration.Export_GoogleApps_MigratePopSettings_Name",
          "Configuration.Export_GoogleApps_MigratePopSettings_Description")]
        public bool MigratePopSettings { get; set; }

        [Localization("Configuration.Export_GoogleApps_MigrateImapSettings_Name",
          "Configuration.Export_GoogleApps_MigrateImapSettings_Description")]
        public bool MigrateImapSettings { get; set; }

        [Localization("Configuration.Export_GoogleApps_MigrateNicknames_Name",
          "Configuration.Export_GoogleApps_MigrateNicknames_Description")]
        public bool MigrateNicknames { get; set; }

        [Localization("Configuration.Export_GoogleApps_OutOfOffice_Name",
          "Configuration.Export_GoogleApps_OutOfOffice_Description")]
        public bool OutOfOffice { get; set; }

        [Localization("Configuration.Export_GoogleApps_MigrateChats_Name",
          "Configuration.Export_GoogleApps_MigrateChats_Description")]
        public bool MigrateChats { get; set; }

        /// <summary>
        /// Neither this string nor GmailApiFilter is marked required, so both may stay null, and
        /// code that reads them has to handle that case.
        /// </summary>
        [Localization("Configuration.Export_GoogleApps_ChatsLabel_Name",
          "Configuration.Export_GoogleApps_ChatsLabel_Description")]
        public string ChatsLabel { get; set; }

        [Localization("Configuration.Export_GoogleApps_GmailApiFilter_Name",
          "Configuration.Export_GoogleApps_GmailApiFilter_Description")]
        public string GmailApiFilter { get; set; }

        [Localization("Configuration.Export_Google_Migrate_Hangout_Links",
          "Configuration.Export_Google_Migrate_Hangout_Links_Description")]
        public bool GoogleExportMigrateHangoutLinks { get; set; }

        [Localization("Configuration.Export_GoogleMigrateOrphanedFolders_Name",
          "Configuration.Export_GoogleMigrateOrphanedFolders_Description")]
        public bool GoogleMigrateOrphanedFolders { get; set; }

        [Localization("Configuration.Export_GoogleMigrateNonOwnedFolderContents_Name",
          "Configuration.Export_GoogleMigrateNonOwnedFolderContents_Description")]
        public bool GoogleMigrateNonOwnedFolderContents { get; set; }

        [Localization("Configuration.Export_GoogleExportDriveFileComment_Name",
            "Configuration.Export_GoogleExportDriveFileComment_Description")]
        public bool GoogleExportDriveFileComments { get; set; }

        /// <summary>
        /// This has the same attribute set as MaximumResultsPerRequest but with bounds of 1 and
        /// 100, and again its default of 0 falls below the lower bound.
        /// </summary>
        [Localization("Configuration.Export_GoogleExportDriveCommentsMaxItems_Name",
            "Configuration.Export_GoogleExportDriveCommentsMaxItems_Description")]
        [LocalizedRequired]
        [LocalizedRange(1, 100)]
        [IntegerOnly]
        public int GoogleExportDriveCommentsMaxItems { get; set; }

        /// <summary>
        /// The name key lacks the Export prefix that the other keys use, while the description key
        /// ends in an export-specific suffix.
        /// </summary>
        [Localization("Configuration.Google_Use_Limited_Scopes_Name",
            "Configuration.Google_Use_Limited_Scopes_Export_Desc")]
        public bool GoogleMailLimitedScopes { get; set; }

        [Localization("Configuration.Export_GoogleStripTestDomain_Name",
            "Configuration.Export_GoogleStripTestDomain_Desc")]
        public bool GoogleExportStripTestDomain { get; set; }

        [Localization("Configuration.Export_IgnoreGoogleSharedDriveAcls_Name",
            "Configuration.Export_IgnoreGoogleSharedDriveAcls_Desc")]
        public bool GoogleIgnoreSharedDriveFileAcls { get; set; }
    }

    /// <summary>
    /// Inherits the shared Google settings from the base model and adds only the domain name and
    /// the advanced settings; implementing the interface with GoogleAppsExportAdvancedModel fixes
    /// the type of AdvancedSettings.
    /// </summary>
    public class GoogleAppsExportModel : PoweredBy.Domain.ConfigurationModels.GoogleSettingsModel, IConfigurationModel<GoogleAppsExportAdvancedModel>
    {
        public GoogleAppsExportModel()
        {
            
        }

        /// <summary>
        /// DomainName is the only member declared here that is marked required; AdvancedSettings
        /// has no attributes and stays null unless a caller assigns it.
        /// </summary>
        [Localization("Configuration.Export_GoogleApps_DomainName_Name", "Configuration.Export_GoogleApps_DomainName_Description")]
        [LocalizedRequired]
        public string DomainName { get; set; }

        public GoogleAppsExportAdvancedModel AdvancedSettings { get; set; }
    }
}
