namespace mireza.Migration.Core
{
    /// <summary>
    /// Keys, formats and texts that the connectors read from Constants (SharePoint, Teams, Exchange
    /// public folders, Google Drive and contacts, cloud storage). Formats take the arguments their
    /// callers pass; keys are the names under which the values are stored and read back.
    /// </summary>
    public static partial class Constants
    {
        public const string ACTIVITY_DISCOVER_MAIL_PF_NOT_EXPORTED = "Public folder mail discovery is skipped: public folders are not exported for this user.";
        public const string ASSISTANT_EMAIL = "AssistantEmail";
        public const string AscendingSortDirection = "asc"; // the data-table sort directions (SortingDirection)
        public const string DescendingSortDirection = "desc";
        public const string ATTACHMENTS_INTRO = "The attachments of this conversation were migrated to ";
        public const string ATTACHMENTS_PLACEHOLDER = "{ATTACHMENTS}";
        public const string Ampersand = "@";
        public const string BATCH_OP_CREATE = "Created";
        public const string BATCH_OP_DELETE = "Deleted";
        public const string BATCH_OP_NO_ACTION = "No action";
        public const string BATCH_OP_UPDATE = "Updated";
        public const string BatchSharedAddressbookName = "SharedAddressBook";
        public const string CHANNELNAME = "ChannelName";
        public const string CHANNEL_PRIVATE = "private";
        public const string CHANNEL_SHARED = "shared";
        public const string CHANNEL_STANDARD = "standard";
        public const string COHTSItem = "Item ";
        public const string EXCHANGEONLINE = "ExchangeOnline";
        public const string COLON = ":";
        public const char COLON_CHAR = ':';
        public const string COMMENT_CARRIAGE_RET = "\r\n";
        public const string COMMENT_GOOGLE_CARRIAGERET = "\n";
        public const string CONTACT_EMAILADDRESS_FORMAT = "{0}:{1}:{2}";
        public const string CONTACT_MASK_ALL = "names,nicknames,emailAddresses,phoneNumbers,addresses,organizations,biographies,birthdays,events,relations,urls,imClients,userDefined,memberships,clientData,externalIds,locations,occupations,photos,metadata";
        public const string CONTACT_TYPE = "CONTACT";
        public const string CONTACT_UNIQUE_FORMAT = "{0}_{1}";
        public const string CONVERSATION_MEMBERS_USERS = "#microsoft.graph.aadUserConversationMember";
        public const string CONVERSATION_MEMBERS_USERS_BIND = "https://graph.microsoft.com/v1.0/users('{0}')";
        public const string CacheAppendId = "_Cache";
        public const string CloudStorageOwnerId = "OwnerId";
        public const string CommaSpace = ", ";
        public const string CsvDelimiter = ";";
        public const string DRIVE_CORPORA_ALLDRIVES = "allDrives";
        public const string DataContainerName = "{0}-data";
        public const string DateFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";
        public const string DebugAddingMissingPermreissionOnFileOrFolder = "Adding missing permreission on file or folder: {0}, {1}, {2}";
        public const string DebugAlreadyMigratedDocument = "Already migrated document: {0}, {1}";
        public const string DebugApiAttemptToCreateFailedProperties = "Api attempt to create failed properties: {0}, {1}";
        public const string DebugCreatingClonedDocument = "Creating cloned document: {0}";
        public const string DebugDefaultOrgnizerListAfterCleanup = "Default orgnizer list after cleanup: {0}, {1}";
        public const string DebugDeletedRemovedPermissionOnFile = "Deleted removed permission on file: {0}, {1}, {2}";
        public const string DebugEnsuringPersistentOrganiazersIsnertedInSharedDrive = "Ensuring persistent organiazers isnerted in shared drive";
        public const string DebugItemExistsOnSource = "Item exists on source: {0}";
        public const string DebugItemIdNewFileHashNewFileSize = "Item id new file hash new file size: {0}, {1}, {2}";
        public const string DebugJsonExportId = "Json export id: {0}, {1}";
        public const string DebugMigratingDocument = "Migrating document: {0}, {1}";
        public const string DebugMigratingDocumentsForPersistentOrganzier = "Migrating documents for persistent organzier: {0}, {1}, {2}, {3}";
        public const string DebugNoPeristentOrganzierRemaingAfterCleanup = "No peristent organzier remaing after cleanup: {0}";
        public const string DebugNoSharedDriveMembers = "No shared drive members";
        public const string DebugOrganizerIsntAddedInScope = "Organizer isnt added in scope: {0}";
        public const string DebugOrganzierExistOnScope = "Organzier exist on scope: {0}";
        public const string DebugOrgnizerFromSharedDriveFolders = "Orgnizer from shared drive folders: {0}";
        public const string DebugOrgnizerIsExternalUser = "Orgnizer is external user: {0}";
        public const string DebugReadingOrgenizerFromGivenName = "Reading orgenizer from given name: {0}, {1}, {2}";
        public const string DebugRemovedPermissions = "Removed permissions: {0}";
        public const string DebugSkippingDocumentOwnerPermission = "Skipping document owner permission: {0}, {1}, {2}";
        public const string DebugStartingSharedDriveMembersMigration = "Starting shared drive members migration";
        public const string DebugStartingToRemovedOldOrganziers = "Starting to removed old organziers: {0}, {1}";
        public const string DebugUpdatePermreissionOnFileOrFolder = "Update permreission on file or folder: {0}, {1}, {2}, {3}, {4}";
        public const string DebugUpdatingItemModifiedDate = "Updating item modified date: {0}, {1}";
        public const string DebugUsingMigratedDocumentFromDatabase = "Using migrated document from database: {0}, {1}, {2}";
        public const string DebugWaitTillFreeThreadToExprot = "Wait till free thread to exprot: {0}, {1}";
        public const string DefaultMimeType = "application/octet-stream";
        public const string DocumentExporterGoogleUriFormat = "https://drive.google.com/open?id={0}";
        public const string DocumentIdCol = "DocumentId";
        public const string ERROR_VALUE = "Error";
        public const string EXPORT_TYPE_PUBLIC_FOLDER = "PublicFolder";
        public const string ErrorBackupMemberMigrationFailed = "Backup member migration failed";
        public const string ErrorDocumentMigrationFailed = "The document migration failed: ";
        public const string ErrorExportingDocument = "Exporting document: {0}, {1}, {2}";
        public const string ErrorGoogleDriveExportFailedHash = "Google drive export failed hash: {0}, {1}, {2}";
        public const string ErrorGoogleTeamDriveExportFailedHash = "Google team drive export failed hash: {0}, {1}, {2}";
        public const string ErrorGoogleUserNotFoundOnDirectory = "Google user not found on directory: {0}";
        public const string ErrorImportingGroupMemberId = "Error importing group member: {0}";
        public const string ErrorNoDefaultTeamDriveAdministrators = "No default team drive administrators";
        public const string ErrorOnItemImport = "On item import: {0}";
        public const string ErrorProcessingGroupMemberId = "Error processing group member {0}";
        public const string ErrorRefreshingHashAndFileSize = ": error refreshing the hash and file size. ";
        public const string ErrorRefreshingHashAndMigratingDocument = "Error refreshing the hash and migrating the document ";
        public const string ErrorRemoveDefaultSharedDriveOrganizerFailed = "Remove default shared drive organizer failed";
        public const string ErrorResponseBody = "Response body: {0}";
        public const string FIELD_CREATED = "Created";
        public const string FIELD_MODIFIED = "Modified";
        public const string FILE_FILTER_MINIMAL = "nextPageToken,files(id,name,mimeType,parents)";
        public const string FileType = "file";
        /// <summary>Fields of a Drive file request that reads back the uploaded file's checksum.</summary>
        public const string FieldGMail = "id,md5Checksum";
        public const string GDriveDefaultTargetFileExtension = "application/octet-stream";
        public const string GDriveFolderMimeType = "application/vnd.google-apps.folder";
        public const string GOOGLE_CONTACTS = "Google Contacts";
        public const string GoogleDriveFileHrefPrefix = "https://drive.google.com/open?id=";
        public const string GooglePublicVisibility = "PUBLIC";
        public const string GroupLogin = "{0}|{1}";
        public const string IM_GTALK = "GTALK";
        public const string INTERNAL_COLUMN_DOCUMENT_UNIQUE_ID = "UniqueId";
        public const string INT_NAME_ID = "id";
        public const string INT_NAME_KIND = "kind";
        public const string INT_NAME_NAME = "name";
        public const string ImportDateId = "ImportDate";
        public const string ImportMappingId = "ImportMappingId";
        public const string ImportedVersion = "ImportedVersion";
        public const string IsHiddenInUi = "IsHiddenInUI";
        public const string IsSiteAdmin = "IsSiteAdmin";
        public const string JsonContentType = "application/json";
        public const string LogOverridingPermissions = "Overriding permissions: {0}, {1}, {2}, {3}";
        public const string LoginClaims = "i:0#.f|membership|";
        public const string LoginName = "Name";
        public const string MAPPING_ID_OBJECT_ID = "GroupId";
        public const string MEMBERS_BIND = "members@odata.bind";
        public const string MIGRATION_TAG_PREFIX = "MigrationTag";
        public const string MembersProperty = "members";
        public const string MessageAddingOrganizerFromUserInSharedDrive = "Adding organizer from user in shared drive: {0}, {1}, {2}";
        public const string MessageDefaultAdministratorsFound = "Default administrators found: {0}";
        public const string MessageDefaultOrganizerListFromCOnfigurationStart = "Default organizer list from configuration start: {0}, {1}";
        public const string MessageDocumentsCountToProcess = "Documents count to process: {0}";
        public const string MessageGoogleUserIdentified = "Google user identified: {0}";
        public const string MessageOperationCancelCausedByACopyDocFailure = "Operation cancel caused by acopy doc failure";
        public const string MessageOperationCanceledByUser = "Operation canceled by user";
        public const string MessageOrgenizerAddedDefaultSharedDriveOrganizer = "Orgenizer added default shared drive organizer: {0}";
        public const string MessageOrgnizerPreviouslyAddedToTeamDrive = "Orgnizer previously added to team drive: {0}";
        public const string MessageRemovingPermissionsDefaultSharedDriveOrganizerAdministrator = "Removing permissions default shared drive organizer administrator: {0}";
        public const string MessageRemovingPermissionsDefaultSharedDriveOrganizerDefaultListed = "Removing permissions default shared drive organizer default listed: {0}";
        public const string MessageRemovingPermissionsForDefaultSharedDriveOrganizers = "Removing permissions for default shared drive organizers: {0}, {1}";
        public const string MessageSharedDriveMemberFound = "Shared drive member found: {0}";
        public const string MessageSharedDriveOriginalMember = "Shared drive original member: {0}, {1}";
        public const string MessageStartMigrateTeamDriveMembers = "Start migrate team drive members: {0}";
        public const string MessageStartingDefaultSharedDriveOrganizerSetupUserLabel = "Starting default shared drive organizer setup user label: {0}, {1}";
        public const string MessageTeamDriveMembersMigrationDisabled = "Team drive members migration disabled: {0}";
        public const string MessageTeamDriveOrganzierCleanupDisbaled = "Team drive organzier cleanup disbaled: {0}";
        public const string MetaDataKeyCRC = "crc32c";
        public const string MetaDataKeyIsCompressed = "iscompressed";
        public const string MetaDataKeyIsEncrypted = "isencrypted";
        public const string MetadataContainerName = "{0}-metadata";
        public const string MicrosoftGroup = "MicrosoftGroup";
        public const string MigrateTeamDriveMembers = "MigrateTeamDriveMembers";
        public const string MigratedStatus = "Migrated";
        public const string MigrationProcess_ProcessingStateStarted = "Started";
        public const string MigrationSourceIdProperty = "MigrationSourceId";
        public const string MigrationTracePoweredInfoMessage = "{0}: chat {1}, type {2}";
        public const string ModuleName = "MigrationApi";
        public const string MsTeams = "MsTeams";
        public const string NICKNAME_SEPARATOR = ";";
        public const string ONETHREADONETEAM = "OneThreadOneTeam";
        public const string ORIGINAL_SENDER_LIBRARY = "the OneDrive library of the original sender";
        public const string OTHER_CONTACT_TYPE = "OTHER_CONTACT";
        public const string OUTLOOK_ANNIVERSARY = "anniversary";
        public const string OUTLOOK_CUSTOM_EVENT = "other";
        public const string OUTLOOK_RELATION_ASSISTANT = "assistant";
        public const string OUTLOOK_RELATION_MANAGER = "manager";
        public const string OUTLOOK_RELATION_SPOUSE = "spouse";
        public const string Organizer = "organizer";
        public const string Owner = "owner";
        public const string OwnersProperty = "owners";
        public const string PAGING_QUERY_FORMAT = "Drive query: {0}";
        public const string PARENT_CONDITION_FORMAT = " and '{0}' in parents";
        public const string PROPERTY_KEY_PREFIX = "MigrationLock";
        public const string PUBLIC_FOLDER_SEPARATOR = "/";
        public const string PeoplePickersSqlFileName = "PeoplePickers.sqlite";
        public const string PrefixMicrosoftGroup = "c:0o.c|federateddirectoryclaimprovider|";
        public const string PrefixTeam = "c:0o.c|federateddirectoryclaimprovider|";
        public const string ProcessingGroupMemberId = "Processing group member {0}";
        public const string ProcessingThreadWasCancelled = "The processing thread was cancelled.";
        public const string QueryExistTeamDriveCopyWithProperties = "properties has {{ key='MigrationSourceId' and value='{0}' }} and trashed = false";
        public const string ROLE_TYPE_ORGANIZER = "organizer";
        public const string RemoveTeamDriveOrganizer = "RemoveTeamDriveOrganizer";
        public const string Root = "root";
        public const string SITEURL = "SiteUrl";
        public const string SYSTEM_ADDRESS_BOOK_NAME = "Global Address List";
        public const string SemiColon = ";";
        public const string SkippedDuplicate = "Skipped duplicate";
        public const string SourceDocumentErrorPrefix = "The source document ";
        public const string SourceErrorIsMissingOnSource = " is missing on the source.";
        public const string SourceUserRefCol = "SourceUserRef";
        public const string SpecialSeparator = "|";
        public const string Success = "Success";
        public const string TEAMNAME = "TeamName";
        public const string TEAMS_ODATA_TYPE = "#microsoft.graph.teamsTab";
        public const string TEAMS_ODATA_URL_PREFIX = "https://graph.microsoft.com/v1.0/appCatalogs/teamsApps/";
        public const string TEAMS_TAB_CUSTOM_ID = "com.microsoft.teamspace.tab.custom";
        public const string TEAMS_TAB_FILE_ID = "com.microsoft.teamspace.tab.files.sharepoint";
        public const string TEAMS_TAB_LIST_ID = "2a527703-1f6f-4559-a332-d8a7d288cd88";
        public const string TEAMS_TAB_WEBSITE_ID = "com.microsoft.teamspace.tab.web";
        public const string TEAMS_TAB_WIKI_ID = "com.microsoft.teamspace.tab.wiki";
        public const string TEXTSEPERATOR_SEPARATOR = ";";
        public const string TeamDriveShortcutGoogleMimeType = "application/vnd.google-apps.shortcut";
        public const string TeamDriveShortcutMimeType = "application/internet-shortcut";
        public const string TraceEnteredDocumentLoadOnQueue = "Entered document load on queue: {0}";
        public const string TraceFailedToRemovePermissionsForUser = "Failed to remove permissions for user: {0}";
        public const string TraceMigratingTeamDriveMember = "Migrating team drive member: {0}";
        public const string TraceRefreshingFileHashAndSource = "Refreshing file hash and source: {0}";
        public const string TraceSharedDriveRootContainerAdded = "Shared drive root container added: {0}";
        public const string TraceWaitTillAllDocumentsProcessingIsFinish = "Wait till all documents processing is finish: {0}";
        public const string UNKNOWN_MESSAGE = "unknown";
        public const string UserConfigurationTableName = "UserConfiguration";
        public const string UserGroupsSqlFileName = "UserGroups.sqlite";
        public const string UserId = "UserId";
        public const string UserIdPrefix = "i:0#.f|membership|";
        public const string UserProvider = "user";
        public const string WarnAppAttemptedFailedRetry = "App attempted failed retry: {0}, {1}, {2}";
        public const string WarnAttemtpToRemoveExistingFileOnRetryFailed = "Attemtp to remove existing file on retry failed: {0}";
        public const string WarnDestinationFolderDuplicateExcluded = "Destination folder duplicate excluded: {0}";
        public const string WarnDocumentNotExit = "Document not exit: {0}";
        public const string WarnFailedToRemovePermissionOnFile = "Failed to remove permission on file: {0}, {1}";
        public const string WarnNoDefaultSharedDriveAdministratorsFound = "No default shared drive administrators found";
        public const string WarnPermissionAddFailiure = "Permission add failiure: {0}, {1}, {2}, {3}";
        public const string WarnUnableToTouchItemToFixTimestamp = "Unable to touch item to fix timestamp: {0}, {1}";
        public const string WarnUnkownSharedDriveRoleType = "Unkown shared drive role type: {0}, {1}";
        public const string YOUR_ATTACHMENTS_ARE = ". Your attachments are: ";
        public const string YOUR_GROUP_SITE = "the document library of your group site";
        public const string YOUR_PERSONAL_LIBRARY = "your personal OneDrive library";
        public const string YOUR_SHARED_DRIVE_LIBRARY = "the document library of your shared drive";
        public const string YOUR_TEAM_SITE = "the document library of your team site";

        /// <summary>Logger names of the SharePoint Migration API host.</summary>
        public static class ApplicationInsightLogName
        {
            public const string LoggingHttpMiddleware = "LoggingHttpMiddleware";
        }

        /// <summary>Status texts an import reports while reading the labels or the stored documents.</summary>
        public static class MigrationStatus
        {
            public const string RetrievingLabels = "Retrieving labels";
            public const string RetrievingLabelsDone = "Labels retrieved";
            public const string Queryingdocuments = "Querying documents";
        }

        /// <summary>Teams app ids of the channel tabs that the Teams migration exports.</summary>
        public static class TabConfigurations
        {
            public const string TabIdConversations = "com.microsoft.teamspace.tab.conversations";
            public const string TabIdFiles = "com.microsoft.teamspace.tab.files.sharepoint";
            public const string TabIdPlanner = "com.microsoft.teamspace.tab.planner";
            public const string TabIdWiki = "com.microsoft.teamspace.tab.wiki";
            public const string TabIdOneNote = "0d820ecd-def2-4297-adad-78056cde7c78";
        }

        /// <summary>The object types an e-mail archive export handles (compared with UserConfiguration.ObjectType).</summary>
        public static class ObjectType
        {
            public const UserType USER = UserType.User;
            public const UserType GROUP_USER = UserType.Group;
        }
    }
}
