#nullable enable
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using mireza.Migration.Core;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    /// <summary>
    /// Advanced import options layered on top of GoogleImportAdvanced. Every option is nullable, so
    /// null means "not set" and is distinct from false, zero or an empty list. Code reading these
    /// values has to handle null on its own, because nothing here supplies a default.
    /// </summary>
    public class GoogleAppsImportAdvanced : GoogleImportAdvanced
    {
        private bool? _forceBusyStatus;
        private bool? _forceAppointmentAcceptance;
        private AppointmentPrivacy? _appointmentPrivacy;
        /// <summary>
        /// Null means no attendee limit was given. When a value is set, the Range attribute allows
        /// 1 to 1000, so 0 fails validation.
        /// </summary>
        private int? _maximumAttendees;
        private string? _defaultCalendarTimezone;
        private bool? _migrateToMyContacts;
        private DocumentCollectionType? _collectionNamingScheme;
        private string? _collectionLabel;
        private bool? _preserveModifiedDate;
        private bool? _allowNonAccountSharing;
        private bool? _importGoogleAllowAlternateUser;
        /// <summary>
        /// The Range attribute allows 0 up to int.MaxValue and rejects negative numbers.
        /// RangeAttribute treats null as valid, so an unset value passes validation.
        /// </summary>
        private int? _maximumResultsPerRequest;
        private bool? _googleBatchPermissions;
        private bool? _googleDriveTrashDuplicateItems;
        private bool? _convertText;
        private bool? _convertSpreadsheets;
        private bool? _convertPresentations;
        private bool? _convertDrawings;
        private bool? _convertOcr;
        private bool? _archiveInboxEmail;
        private bool? _applyInboxLabelToSubFolders;
        private bool? _modifySentAddress;
        /// <summary>
        /// The Range attribute allows 0 to int.MaxValue. Null is not checked and passes validation.
        /// </summary>
        private int? _maximumEmailBatchCount;
        private bool? _explodeMessageLabels;
        private bool? _createSubLabels;
        private bool? _documentsUserListLockUsers;
        private bool? _checkResourcesExist;
        private bool? _checkServicesEnabled;
        private bool? _createResourcesGroups;
        private bool? _changePasswordOnLogin;
        private bool? _useAlternateCalendarImport;
        private bool? _googleColoredCategories;
        /// <summary>
        /// The Range attribute allows 0 to int.MaxValue, so no negative delay can pass validation.
        /// Null skips the check.
        /// </summary>
        private int? _googleEmailMigrationDelay;
        private bool? _migrateGoogleApointmentAttachments;
        private string? _migrateGoogleAppointmentAttachmentsFolder;
        private bool? _googleApointmentAttachmentSharing;
        /// <summary>
        /// The Range attribute limits this to 0 through 100. A value such as 101 fails validation,
        /// while null passes.
        /// </summary>
        private int? _googleEmailImportThreadCount;
        private bool? _useCachedItemMappings;
        private bool? _skipPostProcessingOfExistingItems;
        private GoogleSharedDriveFilePermissionsModel? _teamDriveFilePermissions;
        private GoogleSharedDriveFolderPermissionsModel? _teamDriveFolderPermissions;
        /// <summary>
        /// The getter returns the stored list instance itself. Changes a caller makes to that list
        /// show up here without going through the setter. A null list and an empty list are two
        /// different states.
        /// </summary>
        private List<string>? _teamDriveDefaultOrganizers;
        private bool? _removeTeamDriveDefaultOrganizers;
        private bool? _rePatchSharedDrivePermissions;
        private bool? _migrateLibraryPermissionsToSharedDriveRoot;
        private bool? _notifySharingLinkMembers;
        private GoogleSharedDriveDomainMigrationOperation? _teamDriveDomainMigrationOperation;
        private bool? _migrateTeamDriveMembers;
        private bool? _migrateExternalSharedDriveMembers;
        /// <summary>
        /// This list is exposed by reference, the same way as TeamDriveDefaultOrganizers. Null
        /// means "not set", which is not the same as an empty exclusion list.
        /// </summary>
        private List<string>? _excludeAppointmentAttachmentExtensions;
        private bool? _googleImportReplaceCommentMentionsWithDisplayName;
        private bool? _googleImportIgnoreFailedFolderMoves;
        private bool? _googleImportRehydrateSpaces;
        private bool? _googleSpacesInitializeImportModeMigration;
        private bool? _googleSpacesFinalizeImportModeMigration;
        private bool? _googleDomainWideTransferImport;

        /// <summary>
        /// Chains to the base constructor so that any setup in GoogleImportAdvanced runs first.
        /// This class adds no defaults of its own, so every field starts as null.
        /// </summary>
        public GoogleAppsImportAdvanced() : base()
        {

        }

        /// <summary>
        /// Busy status for created appointments
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ForceBusyStatus_Name", "Configuration.Import_GoogleApps_ForceBusyStatus_Description")]
        [ConfigurationMap("ForceBusyStatus")]
        [SettingsSection("CalendarOptions")]
        public bool? ForceBusyStatus
        {
            get => this._forceBusyStatus;
            set => _forceBusyStatus = value;
        }

        /// <summary>
        /// Forces meetings to appear as accepted on the target account
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ForceAppointmentAcceptance_Name", "Configuration.Import_GoogleApps_ForceAppointmentAcceptance_Description")]
        [ConfigurationMap("ForceAppointmentAcceptance")]
        [SettingsSection("CalendarOptions")]
        public bool? ForceAppointmentAcceptance
        {
            get => this._forceAppointmentAcceptance;
            set => _forceAppointmentAcceptance = value;
        }

        /// <summary>
        /// Privacy settings for created appointments
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_AppointmentPrivacy_Name", "Configuration.Import_GoogleApps_AppointmentPrivacy_Description")]
        [ConfigurationMap("AppointmentPrivacy")]
        [SettingsSection("CalendarOptions")]
        public AppointmentPrivacy? AppointmentPrivacy
        {
            get => this._appointmentPrivacy;
            set => _appointmentPrivacy = value;
        }

        /// <summary>
        /// Omits CC attendees if total number of attendees is greater than set limit
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_MaximumAttendees_Name", "Configuration.Import_GoogleApps_MaximumAttendees_Description")]
        [Range(1, 1000)]
        [ConfigurationMap("MaxAppointmentAttendees")]
        [SettingsSection("CalendarOptions")]
        public int? MaximumAttendees
        {
            get => this._maximumAttendees;
            set => _maximumAttendees = value;
        }

        /// <summary>
        /// Overrides script calendar owner timezone value
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_DefaultCalendarTimezone_Name", "Configuration.Import_GoogleApps_DefaultCalendarTimezone_Description")]
        [ConfigurationMap("GoogleImportDefaultTimezone")]
        [SettingsSection("CalendarOptions")]
        public string? DefaultCalendarTimezone
        {
            get => this._defaultCalendarTimezone;
            set => _defaultCalendarTimezone = value;
        }

        /// <summary>
        /// Migrates all contacts to "MyContacts" folder on Exchange online instead of root
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_MigrateToMyContacts_Name", "Configuration.Import_GoogleApps_MigrateToMyContacts_Description")]
        [ConfigurationMap("UseMyContacts")]
        [SettingsSection("ContactsOptions")]
        public bool? MigrateToMyContacts
        {
            get => this._migrateToMyContacts;
            set => _migrateToMyContacts = value;
        }

        /// <summary>
        /// Choose how to organize the migrated folders
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_CollectionNamingScheme_Name", "Configuration.Import_GoogleApps_CollectionNamingScheme_Description")]
        [ConfigurationMap("DocumentsCollectionType")]
        [SettingsSection("DocumentOptions")]
        public DocumentCollectionType? CollectionNamingScheme
        {
            get => this._collectionNamingScheme;
            set => _collectionNamingScheme = value;
        }

        /// <summary>
        /// Select a name to identify as the import destination directory
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_CollectionLabel_Name", "Configuration.Import_GoogleApps_CollectionLabel_Description")]
        [ConfigurationMap("DocumentsCollectionName")]
        [SettingsSection("DocumentOptions")]
        public string? CollectionLabel
        {
            get => this._collectionLabel;
            set => _collectionLabel = value;
        }

        /// <summary>
        /// Preserves the last modified date of the documents being moved
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_PreserveModifiedDate_Name", "Configuration.Import_GoogleApps_PreserveModifiedDate_Description")]
        [ConfigurationMap("ImportGooglePreserveDocumentDate")]
        [SettingsSection("DocumentOptions")]
        public bool? PreserveModifiedDate
        {
            get => this._preserveModifiedDate;
            set => _preserveModifiedDate = value;
        }

        /// <summary>
        /// Allow sharing document files to users outside of specified Google account
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_AllowNonAccountSharing_Name", "Configuration.Import_GoogleApps_AllowNonAccountSharing_Description")]
        [ConfigurationMap("ImportGoogleAllowNonAccountSharing")]
        [SettingsSection("DocumentOptions")]
        public bool? AllowNonAccountSharing
        {
            get => this._allowNonAccountSharing;
            set => _allowNonAccountSharing = value;
        }

        /// <summary>
        /// Attempts to find alternate users to claim account assets that do not exist on target system
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ImportGoogleAllowAlternateUser_Name", "Configuration.Import_GoogleApps_ImportGoogleAllowAlternateUser_Description")]
        [ConfigurationMap("ImportGoogleAllowAlternateUser")]
        [SettingsSection("DocumentOptions")]
        public bool? ImportGoogleAllowAlternateUser
        {
            get => this._importGoogleAllowAlternateUser;
            set => _importGoogleAllowAlternateUser = value;
        }

        /// <summary>
        /// The maximum amount of results returned by Google API to list item in team drive call.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_MaximumResultsPerRequest_Name", "Configuration.Import_GoogleApps_MaximumResultsPerRequest_Description")]
        [Range(0, int.MaxValue)]
        [ConfigurationMap("ImportGoogleDriveMaxItems")]
        [SettingsSection("DocumentOptions")]
        public int? MaximumResultsPerRequest
        {
            get => this._maximumResultsPerRequest;
            set => _maximumResultsPerRequest = value;
        }

        /// <summary>
        /// Batch Permissions changes during import to help circumvent API rate limiting issues.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_BatchPermissions_Name", "Configuration.Import_GoogleApps_BatchPermissions_Description")]
        [ConfigurationMap("ImportGoogleBatchPermissions")]
        [SettingsSection("DocumentOptions")]
        public bool? GoogleBatchPermissions
        {
            get => this._googleBatchPermissions;
            set => _googleBatchPermissions = value;
        }

        /// <summary>
        /// Trash google team drive items with duplicate file names
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_DriveTrashDuplicateItems_Name", "Configuration.Import_GoogleApps_DriveTrashDuplicateItems_Description")]
        [ConfigurationMap("ImportGoogleDriveTrashDuplicateItems")]
        [SettingsSection("DocumentOptions")]
        public bool? GoogleDriveTrashDuplicateItems
        {
            get => this._googleDriveTrashDuplicateItems;
            set => _googleDriveTrashDuplicateItems = value;
        }

        /// <summary>
        /// Convert Google Text Documents to Microsoft Word Format
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ConvertText_Name", "Configuration.Import_GoogleApps_ConvertText_Description")]
        [ConfigurationMap("DocumentsConvertText")]
        [SettingsSection("DocumentOptionsFileAndAttachments")]
        public bool? ConvertText
        {
            get => this._convertText;
            set => _convertText = value;
        }

        /// <summary>
        /// Convert Google Spreadsheet Documents to Microsoft Spreadsheet Format
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ConvertSpreadsheets_Name", "Configuration.Import_GoogleApps_ConvertSpreadsheets_Description")]
        [ConfigurationMap("DocumentsConvertSpreadsheet")]
        [SettingsSection("DocumentOptionsFileAndAttachments")]
        public bool? ConvertSpreadsheets
        {
            get => this._convertSpreadsheets;
            set => _convertSpreadsheets = value;
        }

        /// <summary>
        /// Convert Google Presentation Documents to Microsoft Presentation Format
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ConvertPresentations_Name", "Configuration.Import_GoogleApps_ConvertPresentations_Description")]
        [ConfigurationMap("DocumentsConvertPresentation")]
        [SettingsSection("DocumentOptionsFileAndAttachments")]
        public bool? ConvertPresentations
        {
            get => this._convertPresentations;
            set => _convertPresentations = value;
        }

        /// <summary>
        /// Convert Google Drawing Documents to image format
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ConvertDrawings_Name", "Configuration.Import_GoogleApps_ConvertDrawings_Description")]
        [ConfigurationMap("DocumentsConvertDrawing")]
        [SettingsSection("DocumentOptionsFileAndAttachments")]
        public bool? ConvertDrawings
        {
            get => this._convertDrawings;
            set => _convertDrawings = value;
        }

        /// <summary>
        /// Runs optical character recognition against images in the document store.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ConvertOcr_Name", "Configuration.Import_GoogleApps_ConvertOcr_Description")]
        [ConfigurationMap("DocumentsConvertOcr")]
        [SettingsSection("DocumentOptionsFileAndAttachments")]
        public bool? ConvertOcr
        {
            get => this._convertOcr;
            set => _convertOcr = value;
        }

        /// <summary>
        /// Archive a Google inbox email and remove the inbox label.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ArchiveInboxEmail_Name", "Configuration.Import_GoogleApps_ArchiveInboxEmail_Description")]
        [ConfigurationMap("ArchiveInboxEmail")]
        [SettingsSection("EmailOptions")]
        public bool? ArchiveInboxEmail
        {
            get => this._archiveInboxEmail;
            set => _archiveInboxEmail = value;
        }

        /// <summary>
        /// Maintain folder structure for labels when using advanced migration.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ApplyInboxLabelToSubFolders_Name", "Configuration.Import_GoogleApps_ApplyInboxLabelToSubFolders_Description")]
        [ConfigurationMap("InboxSubFolderLabels")]
        [SettingsSection("EmailOptions")]
        public bool? ApplyInboxLabelToSubFolders
        {
            get => this._applyInboxLabelToSubFolders;
            set => _applyInboxLabelToSubFolders = value;
        }

        /// <summary>
        /// Position the actual message sent in the sender mailbox.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ModifySentAddress_Name", "Configuration.Import_GoogleApps_ModifySentAddress_Description")]
        [ConfigurationMap("ModifySentAddress")]
        [SettingsSection("EmailOptions")]
        public bool? ModifySentAddress
        {
            get => this._modifySentAddress;
            set => _modifySentAddress = value;
        }

        /// <summary>
        /// Gets or sets the configured value for 'EmailMaxBatchCount'.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_MaximumEmailBatchCount_Name", "Configuration.Import_GoogleApps_MaximumEmailBatchCount_Description")]
        [Range(0, int.MaxValue)]
        [ConfigurationMap("EmailMaxBatchCount")]
        [SettingsSection("EmailOptions")]
        public int? MaximumEmailBatchCount
        {
            get => this._maximumEmailBatchCount;
            set => _maximumEmailBatchCount = value;
        }

        /// <summary>
        /// Explode messages with multiple labels into duplicate messages in all labels.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ExplodeMessageLabels_Name", "Configuration.Import_GoogleApps_ExplodeMessageLabels_Description")]
        [ConfigurationMap("ExplodeLabels")]
        [SettingsSection("EmailOptions")]
        public bool? ExplodeMessageLabels
        {
            get => this._explodeMessageLabels;
            set => _explodeMessageLabels = value;
        }

        /// <summary>
        /// Create a unique email label for all subfolders even if there is no child content.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_CreateSubLabels_Name", "Configuration.Import_GoogleApps_CreateSubLabels_Description")]
        [ConfigurationMap("CreateAllFolderLabels")]
        [SettingsSection("EmailOptions")]
        public bool? CreateSubLabels
        {
            get => this._createSubLabels;
            set => _createSubLabels = value;
        }

        /// <summary>
        /// Marks imported document user profiles inactive to prevent logins.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_DocumentsUserListLockUsers_Name", "Configuration.Import_GoogleApps_DocumentsUserListLockUsers_Description")]
        [ConfigurationMap("DocumentsUserListLockUsers")]
        [SettingsSection("TransferSettings")]
        public bool? DocumentsUserListLockUsers
        {
            get => this._documentsUserListLockUsers;
            set => _documentsUserListLockUsers = value;
        }

        /// <summary>
        /// Checks if target resources already exist.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_CheckResourcesExist_Name", "Configuration.Import_GoogleApps_CheckResourcesExist_Description")]
        [ConfigurationMap("CheckUsersExist")]
        [SettingsSection("UserOptions")]
        public bool? CheckResourcesExist
        {
            get => this._checkResourcesExist;
            set => _checkResourcesExist = value;
        }

        /// <summary>
        /// Checks if target resources services are enabled.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_CheckServicesEnabled_Name", "Configuration.Import_GoogleApps_CheckServicesEnabled_Description")]
        [ConfigurationMap("CheckServicesEnabled")]
        [SettingsSection("UserOptions")]
        public bool? CheckServicesEnabled
        {
            get => this._checkServicesEnabled;
            set => _checkServicesEnabled = value;
        }

        /// <summary>
        /// Creates a target resources if they do not exist.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_CreateResourcesGroups_Name", "Configuration.Import_GoogleApps_CreateResourcesGroups_Description")]
        [ConfigurationMap("CreateUsers")]
        [SettingsSection("UserOptions")]
        public bool? CreateResourcesGroups
        {
            get => this._createResourcesGroups;
            set => _createResourcesGroups = value;
        }

        /// <summary>
        /// Forces target resources to change password on login.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ChangePasswordOnLogin_Name", "Configuration.Import_GoogleApps_ChangePasswordOnLogin_Description")]
        [ConfigurationMap("ChangePasswordFirstLogin")]
        [SettingsSection("UserOptions")]
        public bool? ChangePasswordOnLogin
        {
            get => this._changePasswordOnLogin;
            set => _changePasswordOnLogin = value;
        }

        /// <summary>
        /// Uses alternate calendar appointment import process
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_UseAlternateCalendarImport_Name", "Configuration.Import_GoogleApps_UseAlternateCalendarImport_Description")]
        [ConfigurationMap("UseAlternateCalendarImport")]
        [SettingsSection("CalendarOptions")]
        public bool? UseAlternateCalendarImport
        {
            get => this._useAlternateCalendarImport;
            set => _useAlternateCalendarImport = value;
        }

        /// <summary>
        /// Label imported events with category names that match color names
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_GoogleColoredCategories_Name", "Configuration.Import_GoogleApps_GoogleColoredCategories_Description")]
        [ConfigurationMap("GoogleColoredCategories")]
        [SettingsSection("CalendarOptions")]
        public bool? GoogleColoredCategories
        {
            get => this._googleColoredCategories;
            set => _googleColoredCategories = value;
        }

        /// <summary>
        /// Define any artificial delays you may need to try to reduce move limits
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_GoogleEmailMigrationDelay_Name", "Configuration.Import_GoogleApps_GoogleEmailMigrationDelay_Description")]
        [Range(0, int.MaxValue)]
        [ConfigurationMap("GoogleEmailMigrationDelay")]
        [SettingsSection("EmailOptions")]
        public int? GoogleEmailMigrationDelay
        {
            get => this._googleEmailMigrationDelay;
            set => _googleEmailMigrationDelay = value;
        }

        /// <summary>
        /// Will attempt to resolve calendar appointment attachments and store them as "Documents" in the appointment.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_MigrateGoogleApointmentAttachments_Name", "Configuration.Import_GoogleApps_MigrateGoogleApointmentAttachments_Description")]
        [SettingsSection("CalendarOptions")]
        public bool? MigrateGoogleApointmentAttachments
        {
            get => this._migrateGoogleApointmentAttachments;
            set => _migrateGoogleApointmentAttachments = value;
        }

        /// <summary>
        /// Defines the target storage repository for calendar appointment attachments.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_MigrateGoogleAppointmentAttachmentsFolder_Name", "Configuration.Import_GoogleApps_MigrateGoogleAppointmentAttachmentsFolder_Description")]
        [SettingsSection("CalendarOptions")]
        public string? MigrateGoogleAppointmentAttachmentsFolder
        {
            get => this._migrateGoogleAppointmentAttachmentsFolder;
            set => _migrateGoogleAppointmentAttachmentsFolder = value;
        }

        /// <summary>
        /// Will attempt to resolve calendar appointment attachments and ensure they are shareable with attendees
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_GoogleApointmentAttachmentSharing_Name", "Configuration.Import_GoogleApps_GoogleApointmentAttachmentSharing_Description")]
        [SettingsSection("CalendarOptions")]
        public bool? GoogleApointmentAttachmentSharing
        {
            get => this._googleApointmentAttachmentSharing;
            set => _googleApointmentAttachmentSharing = value;
        }

        /// <summary>
        /// Sets the number of threads to use when performing direct migration via Gmail thread API
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_GoogleEmailImportThreadCount_Name", "Configuration.Import_GoogleApps_GoogleEmailImportThreadCount_Description")]
        [Range(0, 100)]
        [ConfigurationMap("GoogleEmailImportThreadCount")]
        [SettingsSection("EmailOptions")]
        public int? GoogleEmailImportThreadCount
        {
            get => this._googleEmailImportThreadCount;
            set => _googleEmailImportThreadCount = value;
        }

        /// <summary>
        /// Skips document exports and uploads, and instead utilizes post processing to copy ACL and properties from one file to the next.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_Use_Cached_Item_Mappings_Name", "Configuration.Import_Use_Cached_Item_Mappings_Description")]
        [ConfigurationMap("UseCachedItemMappings")]
        [SettingsSection("DocumentOptions")]
        public bool? UseCachedItemMappings
        {
            get => this._useCachedItemMappings;
            set => _useCachedItemMappings = value;
        }

        /// <summary>
        /// Outright skip post processing when using UseCachedItemMappings option.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_SkipPostProcessingOfExistingItems_Name", "Configuration.Import_SkipPostProcessingOfExistingItems_Description")]
        [ConfigurationMap("SkipPostProcessingOfExistingItems")]
        [SettingsSection("DocumentOptions")]
        public bool? SkipPostProcessingOfExistingItems
        {
            get => this._skipPostProcessingOfExistingItems;
            set => _skipPostProcessingOfExistingItems = value;
        }

        /// <summary>
        /// Controls whether to grant file ACL to share drive managers
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_SharedDriveFilePermissions_Name", "Configuration.Import_GoogleApps_SharedDriveFilePermissions_Description")]
        [SettingsSection("SharedDriveOptions")]
        public GoogleSharedDriveFilePermissionsModel? TeamDriveFilePermissions
        {
            get => this._teamDriveFilePermissions;
            set => this._teamDriveFilePermissions = value;
        }

        /// <summary>
        /// Controls whether to grant folder ACL to share drive managers
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_SharedDriveFolderPermissions_Name", "Configuration.Import_GoogleApps_SharedDriveFolderPermissions_Description")]
        [SettingsSection("SharedDriveOptions")]
        public GoogleSharedDriveFolderPermissionsModel? TeamDriveFolderPermissions
        {
            get => this._teamDriveFolderPermissions;
            set => this._teamDriveFolderPermissions = value;
        }

        /// <summary>
        /// List of emails to identify as share drive owners
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_SharedDriveDefaultOrganizers_Name", "Configuration.Import_GoogleApps_SharedDriveDefaultOrganizers_Description")]
        [SettingsSection("SharedDriveOptions")]
        public List<string>? TeamDriveDefaultOrganizers
        {
            get => this._teamDriveDefaultOrganizers;
            set => this._teamDriveDefaultOrganizers = value;
        }

        /// <summary>
        /// Removes and default imported organizers from share drive
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_RemoveSharedDriveDefaultOrganizers_Name", "Configuration.Import_GoogleApps_RemoveSharedDriveDefaultOrganizers_Description")]
        [SettingsSection("SharedDriveOptions")]
        public bool? RemoveTeamDriveDefaultOrganizers
        {
            get => this._removeTeamDriveDefaultOrganizers;
            set => this._removeTeamDriveDefaultOrganizers = value;
        }

        /// <summary>
        /// Republishes ACL changes to shared drive files and folders
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_RePatchSharedDrivePermissions_Name", "Configuration.Import_GoogleApps_RePatchSharedDrivePermissions_Description")]
        [SettingsSection("SharedDriveOptions")]
        public bool? RePatchSharedDrivePermissions
        {
            get => this._rePatchSharedDrivePermissions;
            set => this._rePatchSharedDrivePermissions = value;
        }

        /// <summary>
        /// Force migration of document library permission settings along with root work area permissions.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_MigrateLibraryPermissionsToSharedDriveRoot_Name", "Configuration.Import_GoogleApps_MigrateLibraryPermissionsToSharedDriveRoot_Description")]
        [SettingsSection("SharedDriveOptions")]
        public bool? MigrateLibraryPermissionsToSharedDriveRoot
        {
            get => this._migrateLibraryPermissionsToSharedDriveRoot;
            set => this._migrateLibraryPermissionsToSharedDriveRoot = value;
        }

        /// <summary>
        /// Notifies users on domain newly granted on documents wherein the sharing option was 'share link -> anyone at [domain]'
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_NotifySharingLinkMembers_Name", "Configuration.Import_GoogleApps_NotifySharingLinkMembers_Description")]
        [SettingsSection("DocumentOptions")]
        public bool? NotifySharingLinkMembers
        {
            get => this._notifySharingLinkMembers;
            set => this._notifySharingLinkMembers = value;
        }

        /// <summary>
        /// <para>How to modify the permissions as they are imported;</para>
        /// <para>AddAndReplace - Replace all permissions in Google Drive. Add a permission for the target email.</para>
        /// <para>ReplaceRemovedDomains - Replace all permissions in Google Drive that match the source email. Add permissions for new target emails.</para>
        /// <para>ReplaceRemovedDomainsKeepDrivePermissions - Replaces pre-existing shared drive permissions during import.</para>
        /// <para>None - No modification needed in the permissions. </para>
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_SharedDriveDomainMigrationOperation_Name", "Configuration.Import_GoogleApps_SharedDriveDomainMigrationOperation_Description")]
        [SettingsSection("SharedDriveOptions")]
        public GoogleSharedDriveDomainMigrationOperation? TeamDriveDomainMigrationOperation
        {
            get => this._teamDriveDomainMigrationOperation;
            set => this._teamDriveDomainMigrationOperation = value;
        }

        /// <summary>
        /// Pre-load members into the Google Drive Membership based on the ACL of the domain storage. 
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_SharedDriveMembers_Name", "Configuration.Import_GoogleApps_SharedDriveMembers_Description")]
        [SettingsSection("SharedDriveOptions")]
        public bool? MigrateTeamDriveMembers
        {
            get => this._migrateTeamDriveMembers;
            set => this._migrateTeamDriveMembers = value;
        }

        /// <summary>
        /// Allows the tool to add users outside the target domain to the Shared Drive Membership level as well. 
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ExternalSharedDriveMembers_Name", "Configuration.Import_GoogleApps_ExternalSharedDriveMembers_Description")]
        [SettingsSection("SharedDriveOptions")]
        public bool? MigrateExternalSharedDriveMembers
        {
            get => this._migrateExternalSharedDriveMembers;
            set => this._migrateExternalSharedDriveMembers = value;
        }

        /// <summary>
        /// Appointment attachment extensions to exclude
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ExcludeAppointmentAttachmentExtensions_Name", "Configuration.Import_GoogleApps_ExcludeAppointmentAttachmentExtensions_Description")]
        [ConfigurationMap("ExcludeAppointmentAttachmentExtensions")]
        [SettingsSection("CalendarOptions")]
        public List<string>? ExcludeAppointmentAttachmentExtensions
        {
            get => this._excludeAppointmentAttachmentExtensions;
            set => this._excludeAppointmentAttachmentExtensions = value;
        }

        /// <summary>
        /// The document commenting transfer tool has the ability to convert links to users in documents for commenting to use their display names instead of bot id.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleImportReplaceCommentMentionsWithDisplayName_Name", "Configuration.Import_GoogleImportReplaceCommentMentionsWithDisplayName_Description")]
        [ConfigurationMap("GoogleImportReplaceCommentMentionsWithDisplayName")]
        [SettingsSection("DocumentOptions")]
        public bool? GoogleImportReplaceCommentMentionsWithDisplayName
        {
            get => this._googleImportReplaceCommentMentionsWithDisplayName;
            set => this._googleImportReplaceCommentMentionsWithDisplayName = value;
        }

        /// <summary>
        /// Continues the document import when moving a folder fails.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleImportIgnoreFailedFolderMoves_Name", "Configuration.Import_GoogleImportIgnoreFailedFolderMoves_Description")]
        [ConfigurationMap("GoogleImportIgnoreFailedFolderMoves")]
        [SettingsSection("DocumentOptions")]
        public bool? GoogleImportIgnoreFailedFolderMoves
        {
            get => this._googleImportIgnoreFailedFolderMoves;
            set => this._googleImportIgnoreFailedFolderMoves = value;
        }


        /// <summary>
        /// This property has a configuration key but no localization or settings section attribute.
        /// Anything that builds UI from those attributes has no name, description or section for
        /// it.
        /// </summary>
        [ConfigurationMap("GoogleImportRehydrateSpaces")]
        public bool? GoogleImportRehydrateSpaces
        {
            get => this._googleImportRehydrateSpaces;
            set => this._googleImportRehydrateSpaces = value;
        }

        /// <summary>
        /// Like GoogleImportRehydrateSpaces, this has only a configuration key, with no
        /// localization or SettingsSection attribute.
        /// </summary>
        [ConfigurationMap("GoogleSpacesInitializeImportModeMigration")]
        public bool? GoogleSpacesInitializeImportModeMigration
        {
            get => this._googleSpacesInitializeImportModeMigration;
            set => this._googleSpacesInitializeImportModeMigration = value;
        }

        /// <summary>
        /// These localization keys end in _Title and _Desc instead of _Name and _Description. The
        /// resource entries must use these exact suffixes.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleSpacesFinalizeImportModeMigration_Title", "Configuration.Import_GoogleSpacesFinalizeImportModeMigration_Desc")]
        [ConfigurationMap("GoogleSpacesFinalizeImportModeMigration")]
        [SettingsSection("ChatOptions")]
        public bool? GoogleSpacesFinalizeImportModeMigration
        {
            get => this._googleSpacesFinalizeImportModeMigration;
            set => this._googleSpacesFinalizeImportModeMigration = value;
        }

        /// <summary>
        /// This option belongs to the ChatOptions section and uses the _Title and _Desc
        /// localization key suffixes, the same as GoogleSpacesFinalizeImportModeMigration.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleDomainWideTransferImport_Title", "Configuration.Import_GoogleDomainWideTransferImport_Desc")]
        [ConfigurationMap("GoogleDomainWideTransferImport")]
        [SettingsSection("ChatOptions")]
        public bool? GoogleDomainWideTransferImport
        {
            get => this._googleDomainWideTransferImport;
            set => this._googleDomainWideTransferImport = value;
        }
    }
}
