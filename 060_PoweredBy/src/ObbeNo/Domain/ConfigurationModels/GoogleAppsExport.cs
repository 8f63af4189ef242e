/*
 * Holds the settings for a Google export as two plain models: a main model that needs a domain
 * name and an advanced model of optional switches and limits. Each property pairs two localization
 * keys with a settings section name. Some properties also carry validation attributes for required
 * values, whole-number input and numeric ranges. The main model holds the advanced model in
 * AdvancedSettings and names that type as the generic argument of IConfigurationModel, which ties
 * the two types together.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// Has no logic, only get/set auto-properties. Until a caller assigns them, every bool starts
    /// false, every int starts zero, and the list and the filter string start null.
    /// </summary>
    public class GoogleAppsExportAdvancedModel
    {

		/// <summary>
		/// On each property, the first attribute gives a name key and then a description key, and
		/// the SettingsSection attribute puts the property in a group such as DocumentOptions,
		/// EmailOptions or OtherOptions.
		/// </summary>
		[LocalizationAttribute("Configuration.Export_GoogleApps_MigrateAllDriveItems_Name", "Configuration.Export_GoogleApps_MigrateAllDriveItems_Description")]
		[SettingsSection("DocumentOptions")]
		public bool MigrateAllDriveItems { get; set; }

		[LocalizationAttribute("Configuration.Export_GoogleApps_ExcludeExternalPermissions_Name", "Configuration.Export_GoogleApps_ExcludeExternalPermissions_Description")]
		[SettingsSection("DocumentOptions")]
		public bool ExcludeExternalPermissions { get; set; }

		/// <summary>
		/// This list has no initializer, so it is null, not empty, until assigned. Code that reads
		/// it cannot assume an empty list.
		/// </summary>
		[LocalizationAttribute("Configuration.Export_GoogleApps_ExcludeExplicitDomainPermissions_Name", "Configuration.Export_GoogleApps_ExcludeExplicitDomainPermissions_Description")]
		[SettingsSection("DocumentOptions")]
		public List<string> ExcludeExplicitDomainPermissions { get; set; }

		[LocalizationAttribute("Configuration.Export_GoogleApps_CheckDomainSharing_Name", "Configuration.Export_GoogleApps_CheckDomainSharing_Description")]
		[SettingsSection("DocumentOptions")]
		public bool CheckDomainSharing { get; set; }

		[LocalizationAttribute("Configuration.Export_GoogleApps_MigrateItemsFromListedUsers_Name", "Configuration.Export_GoogleApps_MigrateItemsFromListedUsers_Description")]
		[SettingsSection("DocumentOptions")]
		public bool MigrateItemsFromListedUsers { get; set; }

		[LocalizationAttribute("Configuration.Export_GoogleApps_PerserveModifiedDate_Name", "Configuration.Export_GoogleApps_PerserveModifiedDate_Description")]
		[SettingsSection("DocumentOptions")]
		public bool PerserveModifiedDate { get; set; }

		/// <summary>
		/// The value is required and must be a whole number from 1 to 1000 inclusive. For example,
		/// 0 and 1001 fail the range check and 50 passes.
		/// </summary>
		[LocalizationAttribute("Configuration.Export_GoogleApps_MaximumResultsPerRequest_Name", "Configuration.Export_GoogleApps_MaximumResultsPerRequest_Description")]
		[LocalizedRange(1, 1000), LocalizedRequired, IntegerOnly]
		[SettingsSection("DocumentOptions")]
		public int MaximumResultsPerRequest { get; set; }

		/// <summary>
		/// One of the few options placed in MigrationOptions rather than DocumentOptions. The
		/// section name only decides grouping, not behaviour.
		/// </summary>
		[LocalizationAttribute("Configuration.Export_GoogleApps_AllowMissingSpecialFolders_Name", "Configuration.Export_GoogleApps_AllowMissingSpecialFolders_Description")]
		[SettingsSection("MigrationOptions")]
		public bool AllowMissingSpecialFolders { get; set; }

		[LocalizationAttribute("Configuration.Export_GoogleApps_MigrateAccountDelegates_Name", "Configuration.Export_GoogleApps_MigrateAccountDelegates_Description")]
		[SettingsSection("OtherOptions")]
		public bool MigrateAccountDelegates { get; set; }

		[LocalizationAttribute("Configuration.Export_GoogleApps_MigrateSignature_Name", "Configuration.Export_GoogleApps_MigrateSignature_Description")]
		[SettingsSection("OtherOptions")]
		public bool MigrateSignature { get; set; }

		[LocalizationAttribute("Configuration.Export_GoogleApps_MigrateForwardingSettings_Name", "Configuration.Export_GoogleApps_MigrateForwardingSettings_Description")]
		[SettingsSection("OtherOptions")]
		public bool MigrateForwardingSettings { get; set; }

		[LocalizationAttribute("Configuration.Export_GoogleApps_MigratePopSettings_Name", "Configuration.Export_GoogleApps_MigratePopSettings_Description")]
		[SettingsSection("OtherOptions")]
		public bool MigratePopSettings { get; set; }

		[LocalizationAttribute("Configuration.Export_GoogleApps_MigrateImapSettings_Name", "Configuration.Export_GoogleApps_MigrateImapSettings_Description")]
		[SettingsSection("OtherOptions")]
		public bool MigrateImapSettings { get; set; }

		[LocalizationAttribute("Configuration.Export_GoogleApps_MigrateNicknames_Name", "Configuration.Export_GoogleApps_MigrateNicknames_Description")]
		[SettingsSection("OtherOptions")]
		public bool MigrateNicknames { get; set; }

		[LocalizationAttribute("Configuration.Export_GoogleApps_OutOfOffice_Name", "Configuration.Export_GoogleApps_OutOfOffice_Description")]
		[SettingsSection("OtherOptions")]
		public bool OutOfOffice { get; set; }

		/// <summary>
		/// This string has no validation attribute, so any text passes the annotations, and it
		/// stays null when never set.
		/// </summary>
		[LocalizationAttribute("Configuration.Export_GoogleApps_GmailApiFilter_Name", "Configuration.Export_GoogleApps_GmailApiFilter_Description")]
		[SettingsSection("EmailOptions")]
		public string GmailApiFilter { get; set; }

		[LocalizationAttribute("Configuration.Export_Google_Migrate_Hangout_Links", "Configuration.Export_Google_Migrate_Hangout_Links_Description")]
		[SettingsSection("AppointmentOptions")]
		public bool GoogleExportMigrateHangoutLinks { get; set; }

		[LocalizationAttribute("Configuration.Export_GoogleMigrateOrphanedFolders_Name", "Configuration.Export_GoogleMigrateOrphanedFolders_Description")]
		[SettingsSection("DocumentOptions")]
		public bool GoogleMigrateOrphanedFolders { get; set; }

		[LocalizationAttribute("Configuration.Export_GoogleMigrateNonOwnedFolderContents_Name", "Configuration.Export_GoogleMigrateNonOwnedFolderContents_Description")]
		[SettingsSection("DocumentOptions")]
		public bool GoogleMigrateNonOwnedFolderContents { get; set; }

		[LocalizationAttribute("Configuration.Export_GoogleExportDriveFileComment_Name", "Configuration.Export_GoogleExportDriveFileComment_Description")]
		[SettingsSection("CommentOptions")]
		public bool GoogleExportDriveFileComments { get; set; }

		/// <summary>
		/// Uses the same required and integer-only checks as MaximumResultsPerRequest, with a
		/// tighter range of 1 to 100. For example, 100 passes and 101 fails.
		/// </summary>
		[LocalizationAttribute("Configuration.Export_GoogleExportDriveCommentsMaxItems_Name", "Configuration.Export_GoogleExportDriveCommentsMaxItems_Description")]
		[LocalizedRange(1, 100), LocalizedRequired, IntegerOnly]
		[SettingsSection("CommentOptions")]
		public int GoogleExportDriveCommentsMaxItems { get; set; }

		[LocalizationAttribute("Configuration.Export_GoogleStripTestDomain_Name", "Configuration.Export_GoogleStripTestDomain_Desc")]
		[SettingsSection("MigrationOptions")]
		public bool GoogleExportStripTestDomain { get; set; }

		[LocalizationAttribute("Configuration.Export_IgnoreGoogleSharedDriveAcls_Name", "Configuration.Export_IgnoreGoogleSharedDriveAcls_Desc")]
		[SettingsSection("DocumentOptions")]
		public bool GoogleIgnoreSharedDriveFileAcls { get; set; }

		[LocalizationAttribute("Configuration.Export_ExportDocumentsPathFolder_Name", "Configuration.Export_ExportDocumentsPathFolder_Desc")]
		[SettingsSection("DocumentOptions")]
		public bool ExportDocumentsPathFolder { get; set; }

		[LocalizationAttribute("Configuration.Export_GoogleExportSuspiciousFiles_Name", "Configuration.Export_GoogleExportSuspiciousFiles_Description")]
		[SettingsSection("DocumentOptions")]
		public bool GoogleExportDriveMigrateSuspiciousFiles { get; set; }

		/// <summary>
		/// The two numeric limits that follow carry no range, required or integer-only attribute,
		/// unlike the other ints here. So zero or negative values are not rejected by annotations
		/// on this model.
		/// </summary>
		[LocalizationAttribute("Configuration.GmailDiscoveryThrottleEnabled_Name", "Configuration.GmailDiscoveryThrottleEnabled_Desc")]
		[SettingsSection("EmailOptions")]
		public bool GmailDiscoveryThrottleEnabled { get; set; }

		[LocalizationAttribute("Configuration.GmailDiscoveryRequestPerSecondLimit_Name", "Configuration.GmailDiscoveryRequestPerSecondLimit_Desc")]
		[SettingsSection("EmailOptions")]
		public int GmailDiscoveryRequestPerSecondLimit { get; set; }

		[LocalizationAttribute("Configuration.GmailDiscoveryRequestPerHundredSecondsLimit_Name", "Configuration.GmailDiscoveryRequestPerHundredSecondsLimit_Desc")]
		[SettingsSection("EmailOptions")]
		public int GmailDiscoveryRequestPerHundredSecondsLimit { get; set; }

        /// <summary>
        /// The only enum-typed option. When it is never set, it holds the enum's zero value.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Google_Advanced_SharingType_Name", "Configuration.Export_Google_Advanced_SharingType_Description")]
        [SettingsSection("DocumentOptions")]
        public DocumentEmailSharingType SharingType { get; set; }
    }

    /// <summary>
    /// Adds the required domain name and the advanced options to whatever GoogleSettingsModel
    /// supplies. The interface's type argument ties this model to GoogleAppsExportAdvancedModel.
    /// </summary>
    public class GoogleAppsExportModel : GoogleSettingsModel, IConfigurationModel<GoogleAppsExportAdvancedModel>
    {

		[LocalizedRequired]
		[LocalizationAttribute("Configuration.Export_GoogleApps_DomainName_Name", "Configuration.Export_GoogleApps_DomainName_Description")]
		[LocalizedRegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\\:\\/\\/)?(?:[w|W]{0,3}\\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
		[SettingsSection("AccountDetails")]
		public string DomainName { get; set; }

		/// <summary>
		/// This has no initializer, so it stays null until assigned. Code that reads the advanced
		/// options through the main model must therefore check for null first.
		/// </summary>
		public GoogleAppsExportAdvancedModel AdvancedSettings { get; set; }
	}
}
