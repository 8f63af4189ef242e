/*
 * Extends the shared timeout, batch, retry and platform settings inherited from
 * GoogleImportAdvanced. It adds calendar, contacts, document, email, user and drive options for
 * the Google import. Most properties carry a ConfigurationMap key, often named differently from
 * the property. The two appointment-attachment properties and all the TeamDrive and sharing-link
 * properties carry none. Every member is an auto-property without an initializer, so bools start
 * false, ints 0, strings null, and the TeamDriveDefaultOrganizers list null until something
 * assigns it.
 */
using System.Collections.Generic;
using PoweredBy.Domain.Attributes;
using mireza.Migration.Core;

namespace PoweredBy.Domain.ConfigurationModels
{
    using PoweredBy.Domain.Attributes;

    public class GoogleAppsImportAdvanced : GoogleImportAdvanced
    {
        #region calendar
        //Import
        [ConfigurationMap("ForceAppointmentAcceptance")]
        public bool ForceAppointmentAcceptance { get; set; }

        /// <summary>
        /// The property and its type share the name AppointmentPrivacy. Inside this class the bare
        /// name resolves to the property or to the type depending on context, so renaming either
        /// one needs care.
        /// </summary>
        [ConfigurationMap("AppointmentPrivacy")]
        public AppointmentPrivacy AppointmentPrivacy { get; set; }

        /// <summary>
        /// The key is MaxAppointmentAttendees, and the value reads 0 when nothing is assigned.
        /// </summary>
        [ConfigurationMap("MaxAppointmentAttendees")]
        public int MaximumAttendees { get; set; }
        
        /// <summary>
        /// A timezone string that stays null until assigned.
        /// </summary>
        [ConfigurationMap("GoogleImportDefaultTimezone")]
        public string DefaultCalendarTimezone { get; set; }

        #endregion

        #region Contacts
        //Import
        [ConfigurationMap("UseMyContacts")]
        public bool MigrateToMyContacts { get; set; }

        #endregion

        #region Documents

        //Import
        [ConfigurationMap("DocumentsCollectionType")]
        public DocumentCollectionType CollectionNamingScheme { get; set; }

        /// <summary>
        /// The key is DocumentsCollectionName, and the value pairs with CollectionNamingScheme just
        /// above it.
        /// </summary>
        [ConfigurationMap("DocumentsCollectionName")]
        public string CollectionLabel { get; set; }

        [ConfigurationMap("ImportGooglePreserveDocumentDate")]
        public bool PreserveModifiedDate { get; set; }

        [ConfigurationMap("ImportGoogleAllowNonAccountSharing")]
        public bool AllowNonAccountSharing { get; set; }

        [ConfigurationMap("ImportGoogleAllowAlternateUser")]
        public bool ImportGoogleAllowAlternateUser { get; set; }

        /// <summary>
        /// The import-side page size reads the ImportGoogleDriveMaxItems key, separate from the
        /// export class's ExportGoogleDriveMaxItems.
        /// </summary>
        [ConfigurationMap("ImportGoogleDriveMaxItems")]
        public int MaximumResultsPerRequest { get; set; }

        [ConfigurationMap("ImportGoogleBatchPermissions")]
        public bool GoogleBatchPermissions { get; set; }

        [ConfigurationMap("DocumentsConvertText")]
        public bool ConvertText { get; set; }

        [ConfigurationMap("DocumentsConvertSpreadsheet")]
        public bool ConvertSpreadsheets { get; set; }
        
        [ConfigurationMap("DocumentsConvertPresentation")]
        public bool ConvertPresentations { get; set; }
        
        [ConfigurationMap("DocumentsConvertDrawing")]
        public bool ConvertDrawings { get; set; }

        [ConfigurationMap("DocumentsConvertOcr")]
        public bool ConvertOcr { get; set; }
        #endregion

        #region email
        //Import
        [ConfigurationMap("ArchiveInboxEmail")]
        public bool ArchiveInboxEmail { get; set; }

        [ConfigurationMap("InboxSubFolderLabels")]
        public bool ApplyInboxLabelToSubFolders { get; set; }

        [ConfigurationMap("ModifySentAddress")]
        public bool ModifySentAddress { get; set; }

        /// <summary>
        /// This setting is separate from the inherited MaximumBatchCount. This one reads
        /// EmailMaxBatchCount, while that one reads GMailMaxBatchCount, and both default to 0.
        /// </summary>
        [ConfigurationMap("EmailMaxBatchCount")]
        public int MaximumEmailBatchCount { get; set; }

        [ConfigurationMap("ExplodeLabels")]
        public bool ExplodeMessageLabels { get; set; }

        [ConfigurationMap("CreateAllFolderLabels")]
        public bool CreateSubLabels { get; set; }
        #endregion

        #region users
        //Migrate
        [ConfigurationMap("UseAlternateContactImport")]
        public bool UseAlternateImportMethod { get; set; }

        #endregion

        #region drive
        [ConfigurationMap("DocumentsAllowMultiServer")]
        public bool MultiServerDriveMigration { get; set; }

        [ConfigurationMap("DocumentsUserListLockUsers")]
        public bool DocumentsUserListLockUsers { get; set; }

        /// <summary>
        /// The property name says Resources, while the key is CheckUsersExist, so look it up by the
        /// key string.
        /// </summary>
        [ConfigurationMap("CheckUsersExist")]
        public bool CheckResourcesExist { get; set; }

        [ConfigurationMap("CheckServicesEnabled")]
        public bool CheckServicesEnabled { get; set; }

        /// <summary>
        /// The property name says ResourcesGroups, while the key is CreateUsers.
        /// </summary>
        [ConfigurationMap("CreateUsers")]
        public bool CreateResourcesGroups { get; set; }

        [ConfigurationMap("ChangePasswordFirstLogin")]
        public bool ChangePasswordOnLogin { get; set; }

        [ConfigurationMap("UseAlternateCalendarImport")]
        public bool UseAlternateCalendarImport { get; set; }

        [ConfigurationMap("GoogleColoredCategories")]
        public bool GoogleColoredCategories { get; set; }

        /// <summary>
        /// An integer that reads 0 until assigned.
        /// </summary>
        [ConfigurationMap("GoogleEmailMigrationDelay")]
        public int GoogleEmailMigrationDelay { get; set; }

        /// <summary>
        /// Carries no ConfigurationMap key, unlike the keyed properties above it. The same holds
        /// for the next property and the TeamDrive and sharing-link properties that follow.
        /// </summary>
        public bool MigrateGoogleApointmentAttachments { get; set; }
        
        public bool GoogleApointmentAttachmentSharing { get; set; }

        /// <summary>
        /// Gets or sets the google email import thread count.
        /// </summary>
        [ConfigurationMap("GoogleEmailImportThreadCount")]
        public int GoogleEmailImportThreadCount { get; set; }

        /// <summary>
        /// Gets or sets the UseCachedItemMappings.
        /// </summary>
        [ConfigurationMap("UseCachedItemMappings")]
        public bool UseCachedItemMappings { get; set; }

        /// <summary>
        /// Gets or sets the file permissions model for TeamDrives.
        /// </summary>
        public GoogleSharedDriveFilePermissionsModel TeamDriveFilePermissions { get; set; }

        /// <summary>
        /// Gets or sets the folder permissions model for TeamDrives.
        /// </summary>
        public GoogleSharedDriveFolderPermissionsModel TeamDriveFolderPermissions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to write 
        /// Google permission list to a CSV file.
        /// </summary>
        public bool TeamDriveWritePermissionsCsv { get; set; }

        /// <summary>
        /// Gets or sets the default organizers to add 
        /// when creating new Google TeamDrives.
        /// </summary>
        public List<string> TeamDriveDefaultOrganizers { get; set; }

        /// <summary>
        /// Has no ConfigurationMap key and no summary, and reads false until assigned.
        /// </summary>
        public bool RemoveTeamDriveDefaultOrganizers { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether sharing link members are notified.
        /// </summary>
        public bool NotifySharingLinkMembers { get; set; }

        /// <summary>
        /// Gets or sets the TeamDrive domain migration operation.
        /// </summary>
        public GoogleSharedDriveDomainMigrationOperation TeamDriveDomainMigrationOperation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether migrate members of TeamDrives
        /// </summary>
        public bool MigrateTeamDriveMembers { get; set; }

        /// <summary>
        /// The import counterpart of GoogleAppsExportAdvanced.GoogleMailLimitedScopes, read from
        /// the separate key GoogleImportMailLimitedScopes.
        /// </summary>
        [ConfigurationMap("GoogleImportMailLimitedScopes")]
        public bool GoogleMailLimitedScopes { get; set; }

        #endregion
    }
}
