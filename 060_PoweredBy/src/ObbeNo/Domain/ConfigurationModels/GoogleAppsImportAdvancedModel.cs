using System.Collections.Generic;

using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

using LocalizedRangeAttribute = PoweredBy.Localization.Attributes.LocalizedRangeAttribute;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// Each public property pairs a localization key pair with a settings section name. The section
    /// string decides which group the option is shown under, so renaming a section string moves the
    /// option or leaves it in a group of its own. The setters hold no logic, so every range,
    /// required or integer-only rule on a property is checked only where those attributes are read,
    /// never on assignment.
    /// </summary>
    public class GoogleAppsImportAdvancedModel : GoogleVaultImportAdvancedModel
    {
        private bool forceAppointmentAcceptance;
        private bool forceBusyStatus;
        private AppointmentPrivacy appointmentPrivacy;

        private int maximumAttendees;

        /// <summary>
        /// A null or empty timezone is accepted, because the property has no required attribute.
        /// The summary on the property describes it as a fallback for calendars with no timezone or
        /// a GMT one.
        /// </summary>
        private string defaultCalendarTimezone;

        private bool migrateToMyContacts;

        private DocumentCollectionType collectionNamingScheme;
        private string collectionLabel;
        private bool preserveModifiedDate;
        private bool allowNonAccountSharing;
        private bool importGoogleAllowAlternateUser;
        private int maximumResultsPerRequest;
        private bool googleBatchPermissions;
        private bool googleDriveTrashDuplicateItems;

        private bool convertText;

        private bool convertSpreadsheets;

        private bool convertPresentations;

        private bool convertDrawings;

        private bool convertOcr;

        private bool archiveInboxEmail;

        private bool applyInboxLabelToSubFolders;

        private bool modifySentAddress;

        private int maximumEmailBatchCount;

        private bool explodeMessageLabels;

        private bool createSubLabels;

        private bool documentsUserListLockUsers;

        private bool checkResourcesExist;

        private bool checkServicesEnabled;

        private bool createResourcesGroups;

        private bool changePasswordOnLogin;

        private bool useAlternateCalendarImport;

        private bool googleColoredCategories;

        private int googleEmailMigrationDelay;
        private int googleEmailImportThreadCount;

        private bool notifySharingLinkMembers;

        private GoogleSharedDriveFilePermissionsModel teamDriveFilePermissions;
        private GoogleSharedDriveFolderPermissionsModel teamDriveFolderPermissions;
        private GoogleSharedDriveDomainMigrationOperation teamDriveDomainMigrationOperation;
        /// <summary>
        /// This list has no initialiser, so it is null until something assigns it. Code that reads
        /// the organizers must handle null as well as an empty list, and it may also meet duplicate
        /// entries, since nothing here removes them.
        /// </summary>
        private List<string> teamDriveDefaultOrganizers;
        private bool removeTeamDriveDefaultOrganizers;
        private bool rePatchSharedDrivePermissions;
        private bool migrateGoogleApointmentAttachments;
        private string migrateGoogleAppointmentAttachmentsFolder;
        private bool googleApointmentAttachmentSharing;
        /// <summary>
        /// Both cached-mapping and post-processing flags are initialised to false explicitly. That
        /// matches the default a bool field would get anyway, so removing the initialisers changes
        /// nothing, but keeping them shows the intended off state.
        /// </summary>
        private bool useCachedItemMappings = false;
        private bool skipPostProcessingOfExistingItems = false;
        private bool migrateTeamDriveMembers;
        private bool migrateExternalSharedDriveMembers;
        /// <summary>
        /// Like the organizers list, this starts as null, not empty. A reader that iterates it
        /// without a null check will throw on a freshly built model.
        /// </summary>
        private List<string> excludeAppointmentAttachmentExtensions;
        private bool googleImportReplaceCommentMentionsWithDisplayName;
        private bool googleImportIgnoreFailedFolderMoves;
        private bool googleSpacesFinalizeImportModeMigration;
        private bool googleDomainWideTransferImport;

        /// <summary>
        /// This setting allows an import process to accept any invitation to a meeting even if a resource is meant to reject it due to scheduling conflict.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ForceAppointmentAcceptance_Name", "Configuration.Import_GoogleApps_ForceAppointmentAcceptance_Description")]
        [SettingsSection("CalendarOptions")]
        public bool ForceAppointmentAcceptance
        {
            get => forceAppointmentAcceptance;
            set => forceAppointmentAcceptance = value;
        }

        /// <summary>
        /// If appointment is recurring the import process will ensure that the resource is still able to accept the meeting even if it has an exchange busy status period from another meeting.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ForceBusyStatus_Name", "Configuration.Import_GoogleApps_ForceBusyStatus_Description")]
        [SettingsSection("CalendarOptions")]
        public bool ForceBusyStatus
        {
            get => forceBusyStatus;
            set => forceBusyStatus = value;
        }

        /// <summary>
        /// This setting controls the privacy of all imported appointments.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_AppointmentPrivacy_Name", "Configuration.Import_GoogleApps_AppointmentPrivacy_Description")]
        [SettingsSection("CalendarOptions")]
        public AppointmentPrivacy AppointmentPrivacy
        {
            // The enum field starts at its zero value when nothing is assigned. That value becomes
            // the privacy applied to imported appointments unless it is set on purpose.
            get => appointmentPrivacy;
            set => appointmentPrivacy = value;
        }

        /// <summary>
        /// This setting controls the maximum amount of attendees an appointment must have to be imported.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_MaximumAttendees_Name", "Configuration.Import_GoogleApps_MaximumAttendees_Description")]
        [LocalizedRange(1, 1000)]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection("CalendarOptions")]
        public int MaximumAttendees
        {
            // The LocalizedRange(1, 1000) attribute limits validated input to between 1 and 1000
            // inclusive, so zero or a negative count is rejected by validation. A model built in
            // code without that validation still keeps whatever int it was given, including 0, the
            // field default.
            get => maximumAttendees;
            set => maximumAttendees = value;
        }

        /// <summary>
        /// This setting lets you specify the calendar timezone for the calendars that have a none for their timezone or a gmt timezone.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_DefaultCalendarTimezone_Name", "Configuration.Import_GoogleApps_DefaultCalendarTimezone_Description")]
        [SettingsSection("CalendarOptions")]
        public string DefaultCalendarTimezone
        {
            get => defaultCalendarTimezone;
            set => defaultCalendarTimezone = value;
        }

        /// <summary>
        /// This setting instructs the migrator to migrate items that use a My Contacts category.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_MigrateToMyContacts_Name", "Configuration.Import_GoogleApps_MigrateToMyContacts_Description")]
        [SettingsSection("ContactsOptions")]
        public bool MigrateToMyContacts
        {
            get => migrateToMyContacts;
            set => migrateToMyContacts = value;
        }

        /// <summary>
        /// This setting controls how ObbeNo will create collections in Google Drive. 
        /// You can specify Owner or Mapping the document owner to a mapped user; Import or Creating a single collection.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_CollectionNamingScheme_Name", "Configuration.Import_GoogleApps_CollectionNamingScheme_Description")]
        [SettingsSection("DocumentOptions")]
        public DocumentCollectionType CollectionNamingScheme
        {
            get => collectionNamingScheme;
            set => collectionNamingScheme = value;
        }

        /// <summary>
        /// The label has no validation attributes, so null and empty are both valid stored values.
        /// Whether it is used may depend on CollectionNamingScheme, but the model does not enforce
        /// that link.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_CollectionLabel_Name", "Configuration.Import_GoogleApps_CollectionLabel_Description")]
        [SettingsSection("DocumentOptions")]
        public string CollectionLabel
        {
            get => collectionLabel;
            set => collectionLabel = value;
        }

        /// <summary>
        /// This setting controls if the last modified date for the item should be preserved when imported.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_PreserveModifiedDate_Name", "Configuration.Import_GoogleApps_PreserveModifiedDate_Description")]
        [SettingsSection("DocumentOptions")]
        public bool PreserveModifiedDate
        {
            get => preserveModifiedDate;
            set => preserveModifiedDate = value;
        }

        /// <summary>
        /// This setting controls if documents can be shared with external accounts, or should be permissions replaced to the document owner only.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_AllowNonAccountSharing_Name", "Configuration.Import_GoogleApps_AllowNonAccountSharing_Description")]
        [SettingsSection("DocumentOptions")]
        public bool AllowNonAccountSharing
        {
            get => allowNonAccountSharing;
            set => allowNonAccountSharing = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_ImportGoogleAllowAlternateUser_Name", "Configuration.Import_GoogleApps_ImportGoogleAllowAlternateUser_Description")]
        [SettingsSection("DocumentOptions")]
        public bool ImportGoogleAllowAlternateUser
        {
            get => importGoogleAllowAlternateUser;
            set => importGoogleAllowAlternateUser = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_MaximumResultsPerRequest_Name", "Configuration.Import_GoogleApps_MaximumResultsPerRequest_Description")]
        [LocalizedRange]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection("DocumentOptions")]
        public int MaximumResultsPerRequest
        {
            get => maximumResultsPerRequest;
            set => maximumResultsPerRequest = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_BatchPermissions_Name", "Configuration.Import_GoogleApps_BatchPermissions_Description")]
        [SettingsSection("DocumentOptions")]
        public bool GoogleBatchPermissions
        {
            get => googleBatchPermissions;
            set => googleBatchPermissions = value;
        }

        /// <summary>
        /// This setting will permanently delete duplicate items in the user's Google Drive, whereas by default they only get moved to the trash.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_DriveTrashDuplicateItems_Name", "Configuration.Import_GoogleApps_DriveTrashDuplicateItems_Description")]
        [SettingsSection("DocumentOptions")]
        public bool GoogleDriveTrashDuplicateItems
        {
            get => googleDriveTrashDuplicateItems;
            set => googleDriveTrashDuplicateItems = value;
        }

        /// <summary>
        /// This setting controls if .txt files should be converted to google format files (.docx) on import.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ConvertText_Name", "Configuration.Import_GoogleApps_ConvertText_Description")]
        [SettingsSection("DocumentOptionsFileAndAttachments")]
        public bool ConvertText
        {
            get => convertText;
            set => convertText = value;
        }

        /// <summary>
        /// This setting controls if Excel files should be converted to Google Sheets on import.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ConvertSpreadsheets_Name", "Configuration.Import_GoogleApps_ConvertSpreadsheets_Description")]
        [SettingsSection("DocumentOptionsFileAndAttachments")]
        public bool ConvertSpreadsheets
        {
            get => convertSpreadsheets;
            set => convertSpreadsheets = value;
        }

        /// <summary>
        /// This setting controls if powerpoint documents should be converted to google format files on import.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ConvertPresentations_Name", "Configuration.Import_GoogleApps_ConvertPresentations_Description")]
        [SettingsSection("DocumentOptionsFileAndAttachments")]
        public bool ConvertPresentations
        {
            get => convertPresentations;
            set => convertPresentations = value;
        }

        /// <summary>
        /// This setting controls if visio drawings should be converted to google format files on import.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ConvertDrawings_Name", "Configuration.Import_GoogleApps_ConvertDrawings_Description")]
        [SettingsSection("DocumentOptionsFileAndAttachments")]
        public bool ConvertDrawings
        {
            get => convertDrawings;
            set => convertDrawings = value;
        }

        /// <summary>
        /// This setting controls if ocr should be done to scans of pdf documents or tiff images during the import.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ConvertOcr_Name", "Configuration.Import_GoogleApps_ConvertOcr_Description")]
        [SettingsSection("DocumentOptionsFileAndAttachments")]
        public bool ConvertOcr
        {
            get => convertOcr;
            set => convertOcr = value;
        }

        /// <summary>
        /// This setting allows you to tell ObbeNo to archive all emails in the Inbox folder.
        /// Controls whether emails in the folder 'Inbox' should be archived during the import to Gmail.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ArchiveInboxEmail_Name", "Configuration.Import_GoogleApps_ArchiveInboxEmail_Description")]
        [SettingsSection("EmailOptions")]
        public bool ArchiveInboxEmail
        {
            // This is read together with ApplyInboxLabelToSubFolders, whose summary advises
            // leaving it false when that setting is true. Nothing here stops both from being true
            // at once.
            get => archiveInboxEmail;
            set => archiveInboxEmail = value;
        }

        /// <summary>
        /// This setting allows you to apply the Inbox label to any messages in folders of the Inbox folder,
        /// gmail automatically does this by default unless you have made it so that emails can only have
        /// a maximum of one label using gmail settings, it is recommended that if you leave the default:
        /// ArchiveInboxEmail set to false and you want this setting to be true.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ApplyInboxLabelToSubFolders_Name", "Configuration.Import_GoogleApps_ApplyInboxLabelToSubFolders_Description")]
        [SettingsSection("EmailOptions")]
        public bool ApplyInboxLabelToSubFolders
        {
            get => applyInboxLabelToSubFolders;
            set => applyInboxLabelToSubFolders = value;
        }

        /// <summary>
        /// This setting allows you to modify email sent to individuals outside the gmail account so that it appears to the user it was sent from when viewing it in Gmail.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ModifySentAddress_Name", "Configuration.Import_GoogleApps_ModifySentAddress_Description")]
        [SettingsSection("EmailOptions")]
        public bool ModifySentAddress
        {
            get => modifySentAddress;
            set => modifySentAddress = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_MaximumEmailBatchCount_Name", "Configuration.Import_GoogleApps_MaximumEmailBatchCount_Description")]
        [LocalizedRange]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection("EmailOptions")]
        public int MaximumEmailBatchCount
        {
            get => maximumEmailBatchCount;
            set => maximumEmailBatchCount = value;
        }

        /// <summary>
        /// This setting allows a message that has more than one label to be individually added to the messages sub-folders, for example, the tags 'Inbox' 'Family' 'Holidays' on a message for a holiday email from a family member would cause it to appear in the Inbox, Holidays, and Family folders in outlook.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_ExplodeMessageLabels_Name", "Configuration.Import_GoogleApps_ExplodeMessageLabels_Description")]
        [SettingsSection("LabelOptions")]
        public bool ExplodeMessageLabels
        {
            get => explodeMessageLabels;
            set => explodeMessageLabels = value;
        }

        /// <summary>
        /// This setting controls if sub-labels should be created based on the tags field of a message. For example, the tags 'Inbox' 'Family' 'Holidays' on a message for a holiday email from a family member would be created as labels like 'Inbox' and 'Inbox/Holidays', etc.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_CreateSubLabels_Name", "Configuration.Import_GoogleApps_CreateSubLabels_Description")]
        [SettingsSection("LabelOptions")]
        public bool CreateSubLabels
        {
            get => createSubLabels;
            set => createSubLabels = value;
        }

        /// <summary>
        /// This setting lets you lock users to prevent duplicate collection upon importing.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_DocumentsUserListLockUsers_Name", "Configuration.Import_GoogleApps_DocumentsUserListLockUsers_Description")]
        [SettingsSection("PerformanceOptions")]
        public bool DocumentsUserListLockUsers
        {
            get => documentsUserListLockUsers;
            set => documentsUserListLockUsers = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_CheckResourcesExist_Name", "Configuration.Import_GoogleApps_CheckResourcesExist_Description")]
        [SettingsSection("UserOptions")]
        public bool CheckResourcesExist
        {
            get => checkResourcesExist;
            set => checkResourcesExist = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_CheckServicesEnabled_Name", "Configuration.Import_GoogleApps_CheckServicesEnabled_Description")]
        [SettingsSection("UserOptions")]
        public bool CheckServicesEnabled
        {
            get => checkServicesEnabled;
            set => checkServicesEnabled = value;
        }

        /// <summary>
        /// When importing groups they will not be created and Domain Resources must exist to map
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_CreateResourcesGroups_Name", "Configuration.Import_GoogleApps_CreateResourcesGroups_Description")]
        [SettingsSection("UserOptions")]
        public bool CreateResourcesGroups
        {
            get => createResourcesGroups;
            set => createResourcesGroups = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_ChangePasswordOnLogin_Name", "Configuration.Import_GoogleApps_ChangePasswordOnLogin_Description")]
        [SettingsSection("UserOptions")]
        public bool ChangePasswordOnLogin
        {
            get => changePasswordOnLogin;
            set => changePasswordOnLogin = value;
        }

        /// <summary>
        /// Several calendar options are declared after the user options. The order in which they
        /// are shown comes from whatever reads the settings section attributes, not from their
        /// order in this file.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_UseAlternateCalendarImport_Name", "Configuration.Import_GoogleApps_UseAlternateCalendarImport_Description")]
        [SettingsSection("CalendarOptions")]
        public bool UseAlternateCalendarImport
        {
            get => useAlternateCalendarImport;
            set => useAlternateCalendarImport = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_GoogleColoredCategories_Name", "Configuration.Import_GoogleApps_GoogleColoredCategories_Description")]
        [SettingsSection("CalendarOptions")]
        public bool GoogleColoredCategories
        {
            get => googleColoredCategories;
            set => googleColoredCategories = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_GoogleEmailMigrationDelay_Name", "Configuration.Import_GoogleApps_GoogleEmailMigrationDelay_Description")]
        [LocalizedRange]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection("EmailOptions")]
        public int GoogleEmailMigrationDelay
        {
            get => googleEmailMigrationDelay;
            set => googleEmailMigrationDelay = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_GoogleEmailImportThreadCount_Name", "Configuration.Import_GoogleApps_GoogleEmailImportThreadCount_Description")]
        [LocalizedRange(1, 100)]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection("EmailOptions")]
        public int GoogleEmailImportThreadCount
        {
            // Validated input for the thread count is limited to between 1 and 100 inclusive. An
            // unvalidated model can still carry 0, the int default, so a caller that divides work
            // by this value or starts this many threads relies on validation having run.
            get => googleEmailImportThreadCount;
            set => googleEmailImportThreadCount = value;
        }

        /// <summary>
        /// Shared drive file and folder permissions are separate model objects with no initialiser,
        /// so each is null until assigned. Callers must check them independently, because one may
        /// be set while the other is not.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_SharedDriveFilePermissions_Name", "Configuration.Import_GoogleApps_SharedDriveFilePermissions_Description")]
        [SettingsSection("SharedDriveOptions")]
        public GoogleSharedDriveFilePermissionsModel TeamDriveFilePermissions
        {
            get => teamDriveFilePermissions;
            set => teamDriveFilePermissions = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_SharedDriveFolderPermissions_Name", "Configuration.Import_GoogleApps_SharedDriveFolderPermissions_Description")]
        [SettingsSection("SharedDriveOptions")]
        public GoogleSharedDriveFolderPermissionsModel TeamDriveFolderPermissions
        {
            get => teamDriveFolderPermissions;
            set => teamDriveFolderPermissions = value;
        }

        /// <summary>
        /// This enum field starts at the enum's zero value when nothing is assigned. That value is
        /// what an untouched model carries into a shared drive domain migration.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_SharedDriveDomainMigrationOperation_Name", "Configuration.Import_GoogleApps_SharedDriveDomainMigrationOperation_Description")]
        [SettingsSection("SharedDriveOptions")]
        public GoogleSharedDriveDomainMigrationOperation TeamDriveDomainMigrationOperation
        {
            get => teamDriveDomainMigrationOperation;
            set => teamDriveDomainMigrationOperation = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_SharedDriveDefaultOrganizers_Name", "Configuration.Import_GoogleApps_SharedDriveDefaultOrganizers_Description")]
        [SettingsSection("SharedDriveOptions")]
        public List<string> TeamDriveDefaultOrganizers
        {
            get => teamDriveDefaultOrganizers;
            set => teamDriveDefaultOrganizers = value;
        }

        /// <summary>
        /// This is read together with TeamDriveDefaultOrganizers, but the two are stored
        /// independently. Setting this flag while the organizers list is null or empty is allowed
        /// by the model.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_RemoveSharedDriveDefaultOrganizers_Name", "Configuration.Import_GoogleApps_RemoveSharedDriveDefaultOrganizers_Description")]
        [SettingsSection("SharedDriveOptions")]
        public bool RemoveTeamDriveDefaultOrganizers
        {
            get => removeTeamDriveDefaultOrganizers;
            set => removeTeamDriveDefaultOrganizers = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_RePatchSharedDrivePermissions_Name", "Configuration.Import_GoogleApps_RePatchSharedDrivePermissions_Description")]
        [SettingsSection("SharedDriveOptions")]
        public bool RePatchSharedDrivePermissions
        {
            get => rePatchSharedDrivePermissions;
            set => rePatchSharedDrivePermissions = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_NotifySharingLinkMembers_Name", "Configuration.Import_GoogleApps_NotifySharingLinkMembers_Description")]
        [SettingsSection("DocumentOptions")]
        public bool NotifySharingLinkMembers
        {
            get => notifySharingLinkMembers;
            set => notifySharingLinkMembers = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_MigrateGoogleApointmentAttachments_Name", "Configuration.Import_GoogleApps_MigrateGoogleApointmentAttachments_Description")]
        [SettingsSection("CalendarOptions")]
        public bool MigrateGoogleApointmentAttachments
        {
            get => migrateGoogleApointmentAttachments;
            set => migrateGoogleApointmentAttachments = value;
        }

        /// <summary>
        /// The folder name is a plain string with no required or range attribute, so it may be null
        /// or empty even when MigrateGoogleApointmentAttachments is true. The model does not tie
        /// the two together.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_MigrateGoogleAppointmentAttachmentsFolder_Name", "Configuration.Import_GoogleApps_MigrateGoogleAppointmentAttachmentsFolder_Description")]
        [SettingsSection("CalendarOptions")]
        public string MigrateGoogleAppointmentAttachmentsFolder
        {
            get => migrateGoogleAppointmentAttachmentsFolder;
            set => migrateGoogleAppointmentAttachmentsFolder = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_GoogleApointmentAttachmentSharing_Name", "Configuration.Import_GoogleApps_GoogleApointmentAttachmentSharing_Description")]
        [SettingsSection("CalendarOptions")]
        public bool GoogleApointmentAttachmentSharing
        {
            get => googleApointmentAttachmentSharing;
            set => googleApointmentAttachmentSharing = value;
        }

        /// <summary>
        /// The keys for this property and the next one leave out the GoogleApps segment that the
        /// other keys in this class use. Renaming them to match would point them at different
        /// resource entries.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_Use_Cached_Item_Mappings_Name", "Configuration.Import_Use_Cached_Item_Mappings_Description")]
        [SettingsSection("DocumentOptions")]
        public bool UseCachedItemMappings
        {
            get => useCachedItemMappings;
            set => useCachedItemMappings = value;
        }
        /// <summary>
        /// A blank line is missing before this property, but that has no effect. It is a separate
        /// setting in the same DocumentOptions section.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_SkipPostProcessingOfExistingItems_Name", "Configuration.Import_SkipPostProcessingOfExistingItems_Description")]
        [SettingsSection("DocumentOptions")]
        public bool SkipPostProcessingOfExistingItems
        {
            get => skipPostProcessingOfExistingItems;
            set => skipPostProcessingOfExistingItems = value;
        }

        /// <summary>
        /// The localization key says SharedDrive while the property says TeamDrive. The key string,
        /// not the property name, is what resource lookup uses.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleApps_SharedDriveMembers_Name", "Configuration.Import_GoogleApps_SharedDriveMembers_Description")]
        [SettingsSection("SharedDriveOptions")]
        public bool MigrateTeamDriveMembers
        {
            get => migrateTeamDriveMembers;
            set => migrateTeamDriveMembers = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_ExternalSharedDriveMembers_Name", "Configuration.Import_GoogleApps_ExternalSharedDriveMembers_Description")]
        [SettingsSection("SharedDriveOptions")]
        public bool MigrateExternalSharedDriveMembers
        {
            get => migrateExternalSharedDriveMembers;
            set => migrateExternalSharedDriveMembers = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleApps_ExcludeAppointmentAttachmentExtensions_Name", "Configuration.Import_GoogleApps_ExcludeAppointmentAttachmentExtensions_Description")]
        [SettingsSection("CalendarOptions")]
        public List<string> ExcludeAppointmentAttachmentExtensions
        {
            get => excludeAppointmentAttachmentExtensions;
            set => excludeAppointmentAttachmentExtensions = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleImportReplaceCommentMentionsWithDisplayName_Name", "Configuration.Import_GoogleImportReplaceCommentMentionsWithDisplayName_Description")]
        [SettingsSection("CommentOptions")]
        public bool GoogleImportReplaceCommentMentionsWithDisplayName
        {
            get => googleImportReplaceCommentMentionsWithDisplayName;
            set => googleImportReplaceCommentMentionsWithDisplayName = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleImportIgnoreFailedFolderMoves_Name", "Configuration.Import_GoogleImportIgnoreFailedFolderMoves_Description")]
        [SettingsSection("DocumentOptions")]
        public bool GoogleImportIgnoreFailedFolderMoves
        {
            get => googleImportIgnoreFailedFolderMoves;
            set => googleImportIgnoreFailedFolderMoves = value;
        }

        /// <summary>
        /// The localization keys for the chat options end in _Title and _Desc, not the _Name and
        /// _Description suffixes used everywhere else. Any lookup that builds keys from a fixed
        /// suffix will not find these two.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_GoogleSpacesFinalizeImportModeMigration_Title", "Configuration.Import_GoogleSpacesFinalizeImportModeMigration_Desc")]
        [SettingsSection("ChatOptions")]
        public bool GoogleSpacesFinalizeImportModeMigration
        {
            get => googleSpacesFinalizeImportModeMigration;
            set => googleSpacesFinalizeImportModeMigration = value;
        }

        [LocalizationAttribute("Configuration.Import_GoogleDomainWideTransferImport_Title", "Configuration.Import_GoogleDomainWideTransferImport_Desc")]
        [SettingsSection("ChatOptions")]
        public bool GoogleDomainWideTransferImport
        {
            get => googleDomainWideTransferImport;
            set => googleDomainWideTransferImport = value;
        }
    }
}
