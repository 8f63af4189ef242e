/*
 * Holds the advanced options of a Google import as a flat settings object. It inherits the
 * timeout, batch, retry and request options from GoogleVaultImportAdvancedModel and adds calendar,
 * contact, drive, mail and shared-drive options. Every property has a Localization attribute that
 * names a pair of resource keys, one for its label and one for its description. Each int property
 * also carries the same four attributes: required, integer-only, range and localization. The class
 * has no logic or state beyond auto-properties, so values pass in and out only through its getters
 * and setters. GoogleAppsImportModel exposes an instance of it as AdvancedSettings.
 */
using System.Collections.Generic;
using mireza.Migration.Core;
using PoweredBy.Localization.Attributes;


namespace PoweredBy.Web.Models.Configuration
{
    /// <summary>
    /// Because it derives from GoogleVaultImportAdvancedModel, an instance also carries Timeout,
    /// MaximumBatchCount, RetryCount and ModifyRequest. Those inherited values take part in any
    /// validation or binding that walks the full type.
    /// </summary>
    public class GoogleAppsImportAdvancedModel : GoogleVaultImportAdvancedModel
    {
        [Localization(name: "Configuration.Import_GoogleApps_ForceAppointmentAcceptance_Name", description: "Configuration.Import_GoogleApps_ForceAppointmentAcceptance_Description")]
        public bool ForceAppointmentAcceptance { get; set; }

        /// <summary>
        /// AppointmentPrivacy is an enum-like type that is not declared here. Left unset, it holds
        /// the type's default value, and no validation attribute restricts it.
        /// </summary>
        [Localization(name: "Configuration.Import_GoogleApps_AppointmentPrivacy_Name", description: "Configuration.Import_GoogleApps_AppointmentPrivacy_Description")]
        public AppointmentPrivacy AppointmentPrivacy { get; set; }

        /// <summary>
        /// The declared range runs from 1 to 1000. A freshly constructed instance holds 0 here,
        /// which is below the lower bound, so the value must be set before the model passes its
        /// range check.
        /// </summary>
        [LocalizedRequired]
        [IntegerOnly]
        [LocalizedRange(min: 1, max: 1000)]
        [Localization(name: "Configuration.Import_GoogleApps_MaximumAttendees_Name", description: "Configuration.Import_GoogleApps_MaximumAttendees_Description")]
        public int MaximumAttendees { get; set; }

        /// <summary>
        /// This string has no required attribute, so it stays null until something assigns it. Code
        /// that reads it must allow for null or empty.
        /// </summary>
        [Localization(name: "Configuration.Import_GoogleApps_DefaultCalendarTimezone_Name", description: "Configuration.Import_GoogleApps_DefaultCalendarTimezone_Description")]
        public string DefaultCalendarTimezone { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_MigrateToMyContacts_Name", description: "Configuration.Import_GoogleApps_MigrateToMyContacts_Description")]
        public bool MigrateToMyContacts { get; set; }

        /// <summary>
        /// CollectionNamingScheme and CollectionLabel sit side by side, but nothing in this class
        /// ties the label to the chosen scheme. Any dependency between them lives outside this
        /// class.
        /// </summary>
        [Localization(name: "Configuration.Import_GoogleApps_CollectionNamingScheme_Name", description: "Configuration.Import_GoogleApps_CollectionNamingScheme_Description")]
        public DocumentCollectionType CollectionNamingScheme { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_CollectionLabel_Name", description: "Configuration.Import_GoogleApps_CollectionLabel_Description")]
        public string CollectionLabel { get; set; }

        [Localization(
            name: "Configuration.Import_GoogleApps_PreserveModifiedDate_Name",
            description: "Configuration.Import_GoogleApps_PreserveModifiedDate_Description")]
        public bool PreserveModifiedDate { get; set; }

        [Localization(
            name: "Configuration.Import_GoogleApps_AllowNonAccountSharing_Name",
            description: "Configuration.Import_GoogleApps_AllowNonAccountSharing_Description")]
        public bool AllowNonAccountSharing { get; set; }

        [Localization(
            name: "Configuration.Import_GoogleApps_ImportGoogleAllowAlternateUser_Name",
            description: "Configuration.Import_GoogleApps_ImportGoogleAllowAlternateUser_Description")]
        public bool ImportGoogleAllowAlternateUser { get; set; }

        /// <summary>
        /// This LocalizedRange is given no arguments, so the bounds come from whatever defaults the
        /// attribute declares, unlike MaximumAttendees and GoogleEmailImportThreadCount, which pass
        /// explicit limits.
        /// </summary>
        [Localization(name: "Configuration.Import_GoogleApps_MaximumResultsPerRequest_Name", description: "Configuration.Import_GoogleApps_MaximumResultsPerRequest_Description")]
        [LocalizedRequired]
        [IntegerOnly]
        [LocalizedRange]
        public int MaximumResultsPerRequest { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_BatchPermissions_Name", description: "Configuration.Import_GoogleApps_BatchPermissions_Description")]
        public bool GoogleBatchPermissions { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_ConvertText_Name", description: "Configuration.Import_GoogleApps_ConvertText_Description")]
        public bool ConvertText { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_ConvertSpreadsheets_Name", description: "Configuration.Import_GoogleApps_ConvertSpreadsheets_Description")]
        public bool ConvertSpreadsheets { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_ConvertPresentations_Name", description: "Configuration.Import_GoogleApps_ConvertPresentations_Description")]
        public bool ConvertPresentations { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_ConvertDrawings_Name", description: "Configuration.Import_GoogleApps_ConvertDrawings_Description")]
        public bool ConvertDrawings { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_ConvertOcr_Name", description: "Configuration.Import_GoogleApps_ConvertOcr_Description")]
        public bool ConvertOcr { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_ArchiveInboxEmail_Name", description: "Configuration.Import_GoogleApps_ArchiveInboxEmail_Description")]
        public bool ArchiveInboxEmail { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_ApplyInboxLabelToSubFolders_Name", description: "Configuration.Import_GoogleApps_ApplyInboxLabelToSubFolders_Description")]
        public bool ApplyInboxLabelToSubFolders { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_ModifySentAddress_Name", description: "Configuration.Import_GoogleApps_ModifySentAddress_Description")]
        public bool ModifySentAddress { get; set; }

        /// <summary>
        /// The attribute order differs from the other int properties, but the set is the same:
        /// integer-only, required, localization and a range with default bounds.
        /// </summary>
        [IntegerOnly]
        [LocalizedRequired]
        [Localization(name: "Configuration.Import_GoogleApps_MaximumEmailBatchCount_Name", description: "Configuration.Import_GoogleApps_MaximumEmailBatchCount_Description")]
        [LocalizedRange]
        public int MaximumEmailBatchCount { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_ExplodeMessageLabels_Name", description: "Configuration.Import_GoogleApps_ExplodeMessageLabels_Description")]
        public bool ExplodeMessageLabels { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_CreateSubLabels_Name", description: "Configuration.Import_GoogleApps_CreateSubLabels_Description")]
        public bool CreateSubLabels { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_UseAlternateImportMethod_Name", description: "Configuration.Import_GoogleApps_UseAlternateImportMethod_Description")]
        public bool UseAlternateImportMethod { get; set; }

        /// <summary>
        /// The boolean switches below carry only a Localization attribute. They start false on a
        /// new instance and have no validation that would reject either value.
        /// </summary>
        [Localization(name: "Configuration.Import_GoogleApps_MultiServerDriveMigration_Name", description: "Configuration.Import_GoogleApps_MultiServerDriveMigration_Description")]
        public bool MultiServerDriveMigration { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_DocumentsUserListLockUsers_Name", description: "Configuration.Import_GoogleApps_DocumentsUserListLockUsers_Description")]
        public bool DocumentsUserListLockUsers { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_CheckResourcesExist_Name", description: "Configuration.Import_GoogleApps_CheckResourcesExist_Description")]
        public bool CheckResourcesExist { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_CheckServicesEnabled_Name", description: "Configuration.Import_GoogleApps_CheckServicesEnabled_Description")]
        public bool CheckServicesEnabled { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_CreateResourcesGroups_Name", description: "Configuration.Import_GoogleApps_CreateResourcesGroups_Description")]
        public bool CreateResourcesGroups { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_ChangePasswordOnLogin_Name", description: "Configuration.Import_GoogleApps_ChangePasswordOnLogin_Description")]
        public bool ChangePasswordOnLogin { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_UseAlternateCalendarImport_Name", description: "Configuration.Import_GoogleApps_UseAlternateCalendarImport_Description")]
        public bool UseAlternateCalendarImport { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_GoogleColoredCategories_Name", description: "Configuration.Import_GoogleApps_GoogleColoredCategories_Description")]
        public bool GoogleColoredCategories { get; set; }

        /// <summary>
        /// The range has no explicit bounds, so the attribute's defaults decide what delay values
        /// are accepted. The unit of the delay is not stated here.
        /// </summary>
        [Localization(name: "Configuration.Import_GoogleApps_GoogleEmailMigrationDelay_Name", description: "Configuration.Import_GoogleApps_GoogleEmailMigrationDelay_Description")]
        [LocalizedRange]
        [IntegerOnly]
        [LocalizedRequired]
        public int GoogleEmailMigrationDelay { get; set; }

        /// <summary>
        /// The thread count is limited to 1 through 100 by the declared range. As with
        /// MaximumAttendees, the int default of 0 falls outside it until a value is assigned.
        /// </summary>
        [LocalizedRange(min: 1, max: 100)]
        [LocalizedRequired]
        [Localization(name: "Configuration.Import_GoogleApps_GoogleEmailImportThreadCount_Name", description: "Configuration.Import_GoogleApps_GoogleEmailImportThreadCount_Description")]
        [IntegerOnly]
        public int GoogleEmailImportThreadCount { get; set; }

        /// <summary>
        /// The properties from here on are named TeamDrive, but their resource keys use the
        /// SharedDrive wording. Searching for one name will not find the other.
        /// </summary>
        [Localization(name: "Configuration.Import_GoogleApps_SharedDriveFilePermissions_Name", description: "Configuration.Import_GoogleApps_SharedDriveFilePermissions_Description")]
        public GoogleSharedDriveFilePermissionsModel TeamDriveFilePermissions { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_SharedDriveFolderPermissions_Name", description: "Configuration.Import_GoogleApps_SharedDriveFolderPermissions_Description")]
        public GoogleSharedDriveFolderPermissionsModel TeamDriveFolderPermissions { get; set; }

        /// <summary>
        /// GoogleSharedDriveDomainMigrationOperation is not declared here. It is held as a single
        /// value with no validation attribute.
        /// </summary>
        [Localization(name: "Configuration.Import_GoogleApps_SharedDriveDomainMigrationOperation_Name", description: "Configuration.Import_GoogleApps_SharedDriveDomainMigrationOperation_Description")]
        public GoogleSharedDriveDomainMigrationOperation TeamDriveDomainMigrationOperation { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_SharedDriveWritePermissionsCsv_Name", description: "Configuration.Import_GoogleApps_SharedDriveWritePermissionsCsv_Description")]
        public bool TeamDriveWritePermissionsCsv { get; set; }

        /// <summary>
        /// There is no initializer, so this list is null on a new instance until a binder or caller
        /// assigns one. Code that enumerates it must handle null as well as an empty list.
        /// </summary>
        [Localization(name: "Configuration.Import_GoogleApps_SharedDriveDefaultOrganizers_Name", description: "Configuration.Import_GoogleApps_SharedDriveDefaultOrganizers_Description")]
        public List<string> TeamDriveDefaultOrganizers { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_RemoveSharedDriveDefaultOrganizers_Name", description: "Configuration.Import_GoogleApps_RemoveSharedDriveDefaultOrganizers_Description")]
        public bool RemoveTeamDriveDefaultOrganizers { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_NotifySharingLinkMembers_Name", description: "Configuration.Import_GoogleApps_NotifySharingLinkMembers_Description")]
        public bool NotifySharingLinkMembers { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_MigrateGoogleApointmentAttachments_Name", description: "Configuration.Import_GoogleApps_MigrateGoogleApointmentAttachments_Description")]
        public bool MigrateGoogleApointmentAttachments { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_GoogleApointmentAttachmentSharing_Name", description: "Configuration.Import_GoogleApps_GoogleApointmentAttachmentSharing_Description")]
        public bool GoogleApointmentAttachmentSharing { get; set; }

        /// <summary>
        /// Unlike its neighbours, this key has the shorter Configuration.Import_ prefix without
        /// GoogleApps, so it may share its label and description text with other import settings.
        /// </summary>
        [Localization(name: "Configuration.Import_Use_Cached_Item_Mappings_Name", description: "Configuration.Import_Use_Cached_Item_Mappings_Description")]
        public bool UseCachedItemMappings { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_SharedDriveMembers_Name", description: "Configuration.Import_GoogleApps_SharedDriveMembers_Description")]
        public bool MigrateTeamDriveMembers { get; set; }

        /// <summary>
        /// This redeclares GoogleMailLimitedScopes from the base class without override, so it
        /// hides the base property. Code typed as GoogleVaultImportAdvancedModel reads and writes
        /// the base value, code typed as this class uses this one, and the two can hold different
        /// values on the same object. The description key here ends in Import_Desc, while the base
        /// uses Export_Desc.
        /// </summary>
        [Localization(name: "Configuration.Google_Use_Limited_Scopes_Name", description: "Configuration.Google_Use_Limited_Scopes_Import_Desc")]
        public bool GoogleMailLimitedScopes { get; set; }
    }
}
