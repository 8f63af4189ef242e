/*
 * Holds the optional advanced settings for exporting from Google, and validates the two numeric
 * ones that carry bounds. Each property has three attributes: a Localization name and description
 * key pair, a SettingsSection that puts it in document, migration, user, email or calendar
 * options, and a ConfigurationMap key string. Every property can stay unset, because it is
 * nullable or a reference type. The validator class checks MaximumResultsPerRequest and
 * GoogleExportDriveCommentsMaxItems only when they hold a value. It uses an inclusive-between
 * rule, and those two are the only properties here with a Range attribute.
 */
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Domain.Extensions;
using mireza.Migration.Core;
using FluentValidation;
using PoweredBy.Localization.Attributes;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Domain.ConfigurationModels.Domain
{
	/// <summary>
	/// Nothing in this class assigns a default, so a new instance starts with every setting null.
	/// </summary>
	public class GoogleAppsExportAdvanced
	{
		/// <summary>
		/// Every property below follows the same order: Localization gives a name key and a
		/// description key, SettingsSection names the group, and ConfigurationMap gives a separate
		/// key string.
		/// </summary>
		[Localization("Configuration.Export_GoogleApps_MigrateAllDriveItems_Name", "Configuration.Export_GoogleApps_MigrateAllDriveItems_Description")]
		[SettingsSection("DocumentOptions")]
		[ConfigurationMap("GoogleMigrateAllDriveItems")]
		public bool? MigrateAllDriveItems { get; set; }

		[Localization("Configuration.Export_GoogleApps_ExcludeExternalPermissions_Name", "Configuration.Export_GoogleApps_ExcludeExternalPermissions_Description")]
		[SettingsSection("DocumentOptions")]
		[ConfigurationMap("GoogleExcludeExternalPermissions")]
		public bool? ExcludeExternalPermissions { get; set; }

		/// <summary>
		/// This is the only list-valued setting in the class, and it can be null as well as empty;
		/// nothing here tells those two states apart.
		/// </summary>
		[Localization("Configuration.Export_GoogleApps_ExcludeExplicitDomainPermissions_Name", "Configuration.Export_GoogleApps_ExcludeExplicitDomainPermissions_Description")]
		[SettingsSection("DocumentOptions")]
		[ConfigurationMap("GoogleExcludeExplicitDomainPermissions")]
		public List<string> ExcludeExplicitDomainPermissions { get; set; }

		[Localization("Configuration.Export_GoogleApps_CheckDomainSharing_Name", "Configuration.Export_GoogleApps_CheckDomainSharing_Description")]
		[SettingsSection("DocumentOptions")]
		[ConfigurationMap("GoogleCheckDomainSharing")]
		public bool? CheckDomainSharing { get; set; }

		[Localization("Configuration.Export_GoogleApps_MigrateItemsFromListedUsers_Name", "Configuration.Export_GoogleApps_MigrateItemsFromListedUsers_Description")]
		[SettingsSection("DocumentOptions")]
		[ConfigurationMap("GoogleMigrateItemsFromListedUsers")]
		public bool? MigrateItemsFromListedUsers { get; set; }

		/// <summary>
		/// The property name and its ConfigurationMap key differ entirely here, so trace this
		/// setting by the key string, not by the property name.
		/// </summary>
		[Localization("Configuration.Export_GoogleApps_PerserveModifiedDate_Name", "Configuration.Export_GoogleApps_PerserveModifiedDate_Description")]
		[SettingsSection("DocumentOptions")]
		[ConfigurationMap("ExportGooglePreserveDocumentDate")]
		public bool? PerserveModifiedDate { get; set; }

		/// <summary>
		/// The validator below applies its inclusive range rule only when a value is set, so null
		/// skips the check, and 1 and 1000 are the inclusive ends.
		/// </summary>
		[Localization("Configuration.Export_GoogleApps_MaximumResultsPerRequest_Name", "Configuration.Export_GoogleApps_MaximumResultsPerRequest_Description")]
		[Range(1, 1000)]
		[SettingsSection("DocumentOptions")]
		[ConfigurationMap("ExportGoogleDriveMaxItems")]
		public int? MaximumResultsPerRequest { get; set; }

		/// <summary>
		/// This is one of two settings filed under MigrationOptions; the other is
		/// GoogleExportStripTestDomain further down.
		/// </summary>
		[Localization("Configuration.Export_GoogleApps_AllowMissingSpecialFolders_Name", "Configuration.Export_GoogleApps_AllowMissingSpecialFolders_Description")]
		[SettingsSection("MigrationOptions")]
		[ConfigurationMap("AllowMissingSpecialFolders")]
		public bool? AllowMissingSpecialFolders { get; set; }

		/// <summary>
		/// The seven settings from here through OutOfOffice all share the UserOptions section.
		/// </summary>
		[Localization("Configuration.Export_GoogleApps_MigrateAccountDelegates_Name", "Configuration.Export_GoogleApps_MigrateAccountDelegates_Description")]
		[SettingsSection("UserOptions")]
		[ConfigurationMap("GoogleDelegates")]
		public bool? MigrateAccountDelegates { get; set; }

		[Localization("Configuration.Export_GoogleApps_MigrateSignature_Name", "Configuration.Export_GoogleApps_MigrateSignature_Description")]
		[SettingsSection("UserOptions")]
		[ConfigurationMap("GoogleSignatures")]
		public bool? MigrateSignature { get; set; }

		[Localization("Configuration.Export_GoogleApps_MigrateForwardingSettings_Name", "Configuration.Export_GoogleApps_MigrateForwardingSettings_Description")]
		[SettingsSection("UserOptions")]
		[ConfigurationMap("GoogleForwarding")]
		public bool? MigrateForwardingSettings { get; set; }

		[Localization("Configuration.Export_GoogleApps_MigratePopSettings_Name", "Configuration.Export_GoogleApps_MigratePopSettings_Description")]
		[SettingsSection("UserOptions")]
		[ConfigurationMap("GooglePopSettings")]
		public bool? MigratePopSettings { get; set; }

		[Localization("Configuration.Export_GoogleApps_MigrateImapSettings_Name", "Configuration.Export_GoogleApps_MigrateImapSettings_Description")]
		[SettingsSection("UserOptions")]
		[ConfigurationMap("GoogleImapSettings")]
		public bool? MigrateImapSettings { get; set; }

		[Localization("Configuration.Export_GoogleApps_MigrateNicknames_Name", "Configuration.Export_GoogleApps_MigrateNicknames_Description")]
		[SettingsSection("UserOptions")]
		[ConfigurationMap("GoogleNicknames")]
		public bool? MigrateNicknames { get; set; }

		[Localization("Configuration.Export_GoogleApps_OutOfOffice_Name", "Configuration.Export_GoogleApps_OutOfOffice_Description")]
		[SettingsSection("UserOptions")]
		[ConfigurationMap("GoogleOutOfOffice")]
		public bool? OutOfOffice { get; set; }

		/// <summary>
		/// This free-form string has no validation rule, so both null and empty pass the validator
		/// below.
		/// </summary>
		[Localization("Configuration.Export_GoogleApps_GmailApiFilter_Name", "Configuration.Export_GoogleApps_GmailApiFilter_Description")]
		[SettingsSection("EmailOptions")]
		[ConfigurationMap("GoogleExportGmailApiFilter")]
		public string GmailApiFilter { get; set; }

		/// <summary>
		/// These Localization keys drop the GoogleApps segment used above, so copy the key strings
		/// exactly rather than rebuilding them from a pattern.
		/// </summary>
		[Localization("Configuration.Export_Google_Migrate_Hangout_Links", "Configuration.Export_Google_Migrate_Hangout_Links_Description")]
		[SettingsSection("CalendarOptions")]
		[ConfigurationMap("GoogleExportMigrateHangoutLinks")]
		public bool? GoogleExportMigrateHangoutLinks { get; set; }

		[Localization("Configuration.Export_GoogleMigrateNonOwnedFolderContents_Name", "Configuration.Export_GoogleMigrateNonOwnedFolderContents_Description")]
		[SettingsSection("DocumentOptions")]
		[ConfigurationMap("GoogleMigrateNonOwnedFolderContents")]
		public bool? GoogleMigrateNonOwnedFolderContents { get; set; }

		[Localization("Configuration.Export_GoogleMigrateOrphanedFolders_Name", "Configuration.Export_GoogleMigrateOrphanedFolders_Description")]
		[SettingsSection("DocumentOptions")]
		[ConfigurationMap("GoogleMigrateOrphanedFolders")]
		public bool? GoogleMigrateOrphanedFolders { get; set; }

		[Localization("Configuration.Export_GoogleExportSuspiciousFiles_Name", "Configuration.Export_GoogleExportSuspiciousFiles_Description")]
		[SettingsSection("DocumentOptions")]
		[ConfigurationMap("GoogleExportDriveMigrateSuspiciousFiles")]
		public bool? GoogleExportDriveMigrateSuspiciousFiles { get; set; }

		[Localization("Configuration.Export_GoogleExportDriveFileComment_Name", "Configuration.Export_GoogleExportDriveFileComment_Description")]
		[SettingsSection("DocumentOptions")]
		[ConfigurationMap("GoogleExportDriveFileComments")]
		public bool? GoogleExportDriveFileComments { get; set; }

		/// <summary>
		/// This is the second range-checked value, bounded 1 to 100, and like
		/// MaximumResultsPerRequest it is checked only when set.
		/// </summary>
		[Localization("Configuration.Export_GoogleExportDriveCommentsMaxItems_Name", "Configuration.Export_GoogleExportDriveCommentsMaxItems_Description")]
		[Range(1, 100)]
		[SettingsSection("DocumentOptions")]
		[ConfigurationMap("GoogleExportDriveCommentsMaxItems")]
		public int? GoogleExportDriveCommentsMaxItems { get; set; }

		/// <summary>
		/// This description key ends in _Desc rather than _Description, as do the five after it, so
		/// the suffix is not uniform across the class.
		/// </summary>
		[Localization("Configuration.Export_GoogleStripTestDomain_Name", "Configuration.Export_GoogleStripTestDomain_Desc")]
		[SettingsSection("MigrationOptions")]
		[ConfigurationMap("GoogleExportStripTestDomain")]
		public bool? GoogleExportStripTestDomain { get; set; }

		[Localization("Configuration.Export_IgnoreGoogleSharedDriveAcls_Name", "Configuration.Export_IgnoreGoogleSharedDriveAcls_Desc")]
		[SettingsSection("DocumentOptions")]
		[ConfigurationMap("GoogleIgnoreSharedDriveFileAcls")]
		public bool? GoogleIgnoreSharedDriveFileAcls { get; set; }

		[Localization("Configuration.Export_ExportDocumentsPathFolder_Name", "Configuration.Export_ExportDocumentsPathFolder_Desc")]
		[SettingsSection("DocumentOptions")]
		[ConfigurationMap("ExportDocumentsPathFolder")]
		public bool? ExportDocumentsPathFolder { get; set; }

		/// <summary>
		/// The flag and the two limits that follow are separate nullable settings. The validator
		/// puts no rule on either limit, so any int value, including zero or a negative, passes it.
		/// </summary>
		[Localization("Configuration.GmailDiscoveryThrottleEnabled_Name", "Configuration.GmailDiscoveryThrottleEnabled_Desc")]
		[SettingsSection("EmailOptions")]
		[ConfigurationMap("GmailDiscoveryThrottleEnabled")]
		public bool? GmailDiscoveryThrottleEnabled { get; set; }

		[Localization("Configuration.GmailDiscoveryRequestPerSecondLimit_Name", "Configuration.GmailDiscoveryRequestPerSecondLimit_Desc")]
		[SettingsSection("EmailOptions")]
		[ConfigurationMap("GmailDiscoveryRequestPerSecondLimit")]
		public int? GmailDiscoveryRequestPerSecondLimit { get; set; }

		[Localization("Configuration.GmailDiscoveryRequestPerHundredSecondsLimit_Name", "Configuration.GmailDiscoveryRequestPerHundredSecondsLimit_Desc")]
		[SettingsSection("EmailOptions")]
		[ConfigurationMap("GmailDiscoveryRequestPerHundredSecondsLimit")]
		public int? GmailDiscoveryRequestPerHundredSecondsLimit { get; set; }

		/// <summary>
		/// The enum is nullable, so the unset state is distinct from every member of
		/// DocumentEmailSharingType.
		/// </summary>
		[Localization("Configuration.Export_Google_Advanced_SharingType_Name", "Configuration.Export_Google_Advanced_SharingType_Description")]
		[SettingsSection("DocumentOptions")]
		[ConfigurationMap("GoogleDocumentSharingType")]
		public DocumentEmailSharingType? SharingType { get; set; }
	}

	/// <summary>
	/// This FluentValidation validator covers only the two int settings that carry Range attributes
	/// and leaves every other property unchecked.
	/// </summary>
	public class GoogleAppsExportAdvancedValidator : AbstractValidator<GoogleAppsExportAdvanced>
	{
		public GoogleAppsExportAdvancedValidator()
		{
			// When guards the rule, so a null MaximumResultsPerRequest never reaches the range
			// check. For example, null passes untouched, while 500 is checked and falls inside 1
			// to 1000.
			When(x => x.MaximumResultsPerRequest.HasValue, () => RuleFor(x => x.MaximumResultsPerRequest).InclusiveBetweenRangeFromAttribute());
			// The same guard applies to the comment limit, whose Range is 1 to 100; a value of 100
			// sits on the inclusive upper end.
			When(x => x.GoogleExportDriveCommentsMaxItems.HasValue, () => RuleFor(x => x.GoogleExportDriveCommentsMaxItems).InclusiveBetweenRangeFromAttribute());
		}
	}
}
