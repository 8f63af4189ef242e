/*
 * Holds the document, drive, chat and calendar options of the migration configuration as plain
 * properties. Each property is backed by a private field that its accessors read or write with no
 * check or side effect. Every property carries GlobalSetting and a ReportingLayout with a label, a
 * section string and a number. Some also carry a platform marker such as GoogleApps, FileSystem,
 * Box or Dropbox, and most carry a MigrationReadiness key. The key is a string literal, so
 * renaming a property leaves its key unchanged. State lives only in the fields: a value is
 * whatever was last assigned or the field's initializer, and no call order is needed.
 */
using System.Collections.Generic;
using MigrationReadiness = mireza.Common.MigrationReadiness;

namespace mireza.Migration.Core
{
    public partial class Configuration
    {
        #region Documents

        /// <summary>
        /// No initializer, so it starts false, as do the other two conversion flags below. All
        /// three share the Settings_Prefix_Document_Conversion prefix and differ only in key and
        /// layout number (218, 216, 215).
        /// </summary>
        bool _documentsConvertOcr;
        [MigrationReadiness.MigrationReadiness("Settings_DocumentsConvertOcr", settingPrefix: "Settings_Prefix_Document_Conversion")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Convert OCR", "Destination Platform Migration Settings", 218)]
        public bool DocumentsConvertOcr
        {
            // The accessors read and write the field directly, with no validation, change
            // notification or lazy default. Every property in this class follows this same
            // pattern, so a value set is exactly the value read back.
            get => _documentsConvertOcr;
            set => _documentsConvertOcr = value;
        }

        bool _documentsConvertPresentation;
        [MigrationReadiness.MigrationReadiness("Settings_DocumentsConvertPresentation", settingPrefix: "Settings_Prefix_Document_Conversion")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Convert Presentations", "Destination Platform Migration Settings", 216)]
        public bool DocumentsConvertPresentation
        {
            get => _documentsConvertPresentation;
            set => _documentsConvertPresentation = value;
        }

        bool _documentsConvertSpreadsheet;
        [MigrationReadiness.MigrationReadiness("Settings_DocumentsConvertSpreadsheet", settingPrefix: "Settings_Prefix_Document_Conversion")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Convert Spreadsheets", "Destination Platform Migration Settings", 215)]
        public bool DocumentsConvertSpreadsheet
        {
            get => _documentsConvertSpreadsheet;
            set => _documentsConvertSpreadsheet = value;
        }

        /// <summary>
        /// No initializer, so the list is null until assigned, and readers must handle null apart
        /// from an empty list. The setter stores the caller's reference and the getter returns that
        /// same instance, so adding to the returned list changes the setting in place.
        /// </summary>
        List<string> _documentsFolderExtensions;
        [MigrationReadiness.MigrationReadiness("Settings_DocumentsFolderExtensions", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [ReportingLayout("File Extensions/MimeType Include", "Document Options", 136)]
        public List<string> DocumentsFolderExtensions
        {
            get => _documentsFolderExtensions;
            set => _documentsFolderExtensions = value;
        }

        /// <summary>
        /// Also null by default. It sits at layout number 137, one above the include list's 136,
        /// and is stored independently of it.
        /// </summary>
        List<string> _documentsFolderExtensionsExclude;
        [MigrationReadiness.MigrationReadiness("Settings_DocumentsFolderExtensionsExclude", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [ReportingLayout("File Extensions/MimeType Exclude", "Document Options", 137)]
        public List<string> DocumentsFolderExtensionsExclude
        {
            get => _documentsFolderExtensionsExclude;
            set => _documentsFolderExtensionsExclude = value;
        }

        /// <summary>
        /// Layout numbers may be fractional: 137.5f falls between 137 and the exclude pattern
        /// list's 138.5f. The same attribute argument also takes int literals elsewhere in this
        /// class.
        /// </summary>
        List<string> _documentNameIncludePatterns;
        [MigrationReadiness.MigrationReadiness("Settings_DocumentNameIncludePatterns", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [ReportingLayout("File names include", "Document Options", 137.5f)]
        public List<string> DocumentNameIncludePatterns
        {
            get => _documentNameIncludePatterns;
            set => _documentNameIncludePatterns = value;
        }

        /// <summary>
        /// Null by default. Nothing in this class relates the include and exclude pattern lists;
        /// each is stored on its own.
        /// </summary>
        List<string> _documentNameExcludePatterns;
        [MigrationReadiness.MigrationReadiness("Settings_DocumentNameExcludePatterns", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [ReportingLayout("File names exclude", "Document Options", 138.5f)]
        public List<string> DocumentNameExcludePatterns
        {
            get => _documentNameExcludePatterns;
            set => _documentNameExcludePatterns = value;
        }

        /// <summary>
        /// Starts explicitly as ModificationDate, so a configuration that never assigns this
        /// property reports that value, whatever the enum's first member is.
        /// </summary>
        DocumentFilterDateType _documentFilterDate = DocumentFilterDateType.ModificationDate;
        [MigrationReadiness.MigrationReadiness("Settings_DocumentFilterDate", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [ReportingLayout("Filter Date Type", "Document Options", 650f)]
        public DocumentFilterDateType DocumentFilterDate
        {
            get => _documentFilterDate;
            set => _documentFilterDate = value;
        }

        /// <summary>
        /// Carries FileSystem rather than GoogleApps and has no MigrationReadiness attribute. Like
        /// the other lists, it is null until assigned. It shares layout number 182 and section with
        /// DocumentFileSystemSharingType.
        /// </summary>
        List<string> _documentsExcludedActiveDirectoryAccounts;
        [GlobalSetting]
        [ReportingLayout("Excluded Active Directory Accounts", "Source Platform Migration Settings", 182)]
        [FileSystem]
        public List<string> DocumentsExcludedActiveDirectoryAccounts
        {
            get => _documentsExcludedActiveDirectoryAccounts;
            set => _documentsExcludedActiveDirectoryAccounts = value;
        }

        /// <summary>
        /// The explicit false matches the default for bool, so the initializer changes nothing. The
        /// three FileSystem settings here are numbered 182, 181 and 180, descending in declaration
        /// order.
        /// </summary>
        bool _documentsSetMigratingUserAsOwner = false;
        [GlobalSetting]
        [ReportingLayout("Set Migrating User as Owner", "Source Platform Migration Settings", 181)]
        [FileSystem]
        public bool DocumentsSetMigratingUserAsOwner
        {
            get => _documentsSetMigratingUserAsOwner;
            set => _documentsSetMigratingUserAsOwner = value;
        }

        bool _documentsResolveAdEmailAddresses = false;
        [GlobalSetting]
        [ReportingLayout("Resolve Email Addresses", "Source Platform Migration Settings", 180)]
        [FileSystem]
        public bool DocumentsResolveAdEmailAddresses
        {
            get => _documentsResolveAdEmailAddresses;
            set => _documentsResolveAdEmailAddresses = value;
        }

        /// <summary>
        /// Has neither a readiness key nor a platform marker, only GlobalSetting and a layout entry
        /// at 651, next to the filter date type at 650.
        /// </summary>
        bool _documentsTopLevelFolder;
        [GlobalSetting]
        [ReportingLayout("Documents Top Level Folder", "Document Options", 651f)]
        public bool DocumentsTopLevelFolder
        {
            get => _documentsTopLevelFolder;
            set => _documentsTopLevelFolder = value;
        }

        /// <summary>
        /// This extension list belongs to the email-attachments section. It is null until assigned
        /// and is a separate field from the folder extension lists above, so filling those leaves
        /// this one null.
        /// </summary>
        List<string> _documentsEmailExtensions;
        [MigrationReadiness.MigrationReadiness("Settings_DocumentsEmailExtensions", settingPrefix: "Settings_Prefix_Email_Attachments_To_Drive")]
        [GlobalSetting]
        [ReportingLayout("File Extensions (Email Attachments)", "Document Options - Email Attachments", 118)]
        public List<string> DocumentsEmailExtensions
        {
            get => _documentsEmailExtensions;
            set => _documentsEmailExtensions = value;
        }

        /// <summary>
        /// Defaults to None. The collection name below starts null, and nothing in this class links
        /// the two values or requires a name once a type is chosen.
        /// </summary>
        DocumentCollectionType _documentsCollectionType = DocumentCollectionType.None;
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Collection Naming Scheme", "Destination Platform Migration Settings", 212)]
        public DocumentCollectionType DocumentsCollectionType
        {
            get => _documentsCollectionType;
            set => _documentsCollectionType = value;
        }

        string _documentsCollectionName = null;
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Collection Label", "Destination Platform Migration Settings", 213)]
        public string DocumentsCollectionName
        {
            get => _documentsCollectionName;
            set => _documentsCollectionName = value;
        }

        /// <summary>
        /// Three settings in the same section use layout number 213: the collection label, this
        /// flag and the post-processing flag below. Any ordering by that number therefore meets a
        /// tie.
        /// </summary>
        bool _useCachedItemMappings;
        [MigrationReadiness.MigrationReadiness("Settings_UseCachedItemMappings", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Used Cached Item Mappings", "Destination Platform Migration Settings", 213)]
        public bool UseCachedItemMappings
        {
            get => _useCachedItemMappings;
            set => _useCachedItemMappings = value;
        }

        /// <summary>
        /// Unlike the cached-mappings flag above, it has no MigrationReadiness key. Starts false.
        /// </summary>
        bool _skipPostProcessingOfExistingItems;
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Skip Post Processing of Existing Items", "Destination Platform Migration Settings", 213)]
        public bool SkipPostProcessingOfExistingItems
        {
            get => _skipPostProcessingOfExistingItems;
            set => _skipPostProcessingOfExistingItems = value;
        }

        /// <summary>
        /// Starts at None. This setting, the sharing type, the link flag and the drop flag take
        /// layout numbers 114 to 117, and the email extension list sits at 118.
        /// </summary>
        DocumentMigrationType _documentsMigrationType = DocumentMigrationType.None;
        [MigrationReadiness.MigrationReadiness("Settings_DocumentsMigrationType", settingPrefix: "Settings_Prefix_Email_Attachments_To_Drive")]
        [GlobalSetting]
        [ReportingLayout("Email Attachment Document Migration", "Document Options - Email Attachments", 114)]
        public DocumentMigrationType DocumentsMigrationType
        {
            get => _documentsMigrationType;
            set => _documentsMigrationType = value;
        }

        /// <summary>
        /// One of the few bool settings initialized to true, so it reads true until set to false.
        /// </summary>
        bool _documentsModifyMessages = true;
        [MigrationReadiness.MigrationReadiness("Settings_DocumentsModifyMessages", settingPrefix: "Settings_Prefix_Email_Attachments_To_Drive")]
        [GlobalSetting]
        [ReportingLayout("Add Document Links", "Document Options - Email Attachments", 116)]
        public bool DocumentsModifyMessages
        {
            get => _documentsModifyMessages;
            set => _documentsModifyMessages = value;
        }

        /// <summary>
        /// Also true by default. It is stored independently of DocumentsModifyMessages, so setting
        /// one leaves the other as it was.
        /// </summary>
        bool _documentsDropAttachments = true;
        [MigrationReadiness.MigrationReadiness("Settings_DocumentsDropAttachments", settingPrefix: "Settings_Prefix_Email_Attachments_To_Drive")]
        [GlobalSetting]
        [ReportingLayout("Drop Migrated Attachments", "Document Options - Email Attachments", 117)]
        public bool DocumentsDropAttachments
        {
            get => _documentsDropAttachments;
            set => _documentsDropAttachments = value;
        }

        /// <summary>
        /// DocumentEmailSharingType is reused for four settings with different defaults: this one
        /// starts as Owner, while the file-system, Box and Dropbox variants below start as Account.
        /// </summary>
        DocumentEmailSharingType _documentEmailSharingType = DocumentEmailSharingType.Owner;
        [MigrationReadiness.MigrationReadiness("Settings_DocumentEmailSharingType", settingPrefix: "Settings_Prefix_Email_Attachments_To_Drive")]
        [GlobalSetting]
        [ReportingLayout("Email Attachment Document Sharing", "Document Options - Email Attachments", 115)]
        public DocumentEmailSharingType DocumentEmailSharingType
        {
            get => _documentEmailSharingType;
            set => _documentEmailSharingType = value;
        }

        /// <summary>
        /// Has no readiness key and carries FileSystem. Its default, Account, differs from the
        /// email-attachment variant's Owner.
        /// </summary>
        DocumentEmailSharingType _documentFileSystemSharingType = DocumentEmailSharingType.Account;
        [GlobalSetting]
        [ReportingLayout("File System Document Sharing", "Source Platform Migration Settings", 182)]
        [FileSystem]
        public DocumentEmailSharingType DocumentFileSystemSharingType
        {
            get => _documentFileSystemSharingType;
            set => _documentFileSystemSharingType = value;
        }

        /// <summary>
        /// Numbered 185, while the Dropbox variant declared after it is 183, so the two reverse
        /// their declaration order when sorted by number.
        /// </summary>
        DocumentEmailSharingType _boxDocumentSharingType = DocumentEmailSharingType.Account;
        [MigrationReadiness.MigrationReadiness("Settings_BoxDocumentSharingType", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [ReportingLayout("Box Document Sharing", "Source Platform Migration Settings", 185)]
        [Box]
        public DocumentEmailSharingType BoxDocumentSharingType
        {
            get => _boxDocumentSharingType;
            set => _boxDocumentSharingType = value;
        }

        DocumentEmailSharingType _dropboxDocumentSharingType = DocumentEmailSharingType.Account;
        [MigrationReadiness.MigrationReadiness("Settings_DropboxDocumentSharingType", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [ReportingLayout("Dropbox Document Sharing", "Source Platform Migration Settings", 183)]
        [Dropbox]
        public DocumentEmailSharingType DropboxDocumentSharingType
        {
            get => _dropboxDocumentSharingType;
            set => _dropboxDocumentSharingType = value;
        }

        /// <summary>
        /// An int defaulting to 25. The setter accepts any int, zero and negative values included,
        /// with no range check.
        /// </summary>
        int _documentsAttachmentsOverSize = 25;
        [MigrationReadiness.MigrationReadiness("Settings_DocumentsAttachmentsOverSize", settingPrefix: "Settings_Prefix_Email_Attachments_To_Drive")]
        [GlobalSetting]
        [ReportingLayout("Documents Attachments OverSize", "Document Options - Email Attachments", 585f)]
        public int DocumentsAttachmentsOverSize
        {
            get => _documentsAttachmentsOverSize;
            set => _documentsAttachmentsOverSize = value;
        }

        /// <summary>
        /// Defaults to a bracketed literal string rather than null. It shares layout number 585f
        /// with the oversize setting above.
        /// </summary>
        string _oversizedAttachmentsFolder = "[Oversized Attachments Folder]";
        [MigrationReadiness.MigrationReadiness("Settings_OversizedAttachmentsFolder", settingPrefix: "Settings_Prefix_Email_Attachments_To_Drive")]
        [GlobalSetting]
        [ReportingLayout("Oversized Attachments Folder", "Document Options - Email Attachments", 585f)]
        public string OversizedAttachmentsFolder
        {
            get => _oversizedAttachmentsFolder;
            set => _oversizedAttachmentsFolder = value;
        }

        /// <summary>
        /// The export and import preserve-date flags are separate fields. They share label text but
        /// differ in section and number (586, 587), so each side is switched on its own.
        /// </summary>
        bool _exportGooglePreserveDocumentDate = false;
        [MigrationReadiness.MigrationReadiness("Settings_ExportGooglePreserveDocumentDate", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Google Preserve Document Date", "Source Platform Migration Settings", 586)]
        public bool ExportGooglePreserveDocumentDate
        {
            get => _exportGooglePreserveDocumentDate;
            set => _exportGooglePreserveDocumentDate = value;
        }

        bool _importGooglePreserveDocumentDate = false;
        [MigrationReadiness.MigrationReadiness("Settings_ImportGooglePreserveDocumentDate", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Google Preserve Document Date", "Destination Platform Migration Settings", 587)]
        public bool ImportGooglePreserveDocumentDate
        {
            get => _importGooglePreserveDocumentDate;
            set => _importGooglePreserveDocumentDate = value;
        }

        /// <summary>
        /// Its readiness attribute has no settingPrefix argument. The same holds for the
        /// alternate-user, forced-remigration, batch-permission and trash-duplicate settings.
        /// Defaults to true.
        /// </summary>
        bool _importGoogleAllowNonAccountSharing = true;
        [MigrationReadiness.MigrationReadiness("Settings_ImportGoogleAllowNonAccountSharing")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Allow Non-Google Sharing", "Destination Platform Migration Settings", 587.1f)]
        public bool ImportGoogleAllowNonAccountSharing
        {
            get => _importGoogleAllowNonAccountSharing;
            set => _importGoogleAllowNonAccountSharing = value;
        }

        /// <summary>
        /// The readiness key Setting_ImportAllowAlternateOwnership follows neither the property
        /// name nor the Settings_ form, so lookups must match it exactly as written. Defaults to
        /// true.
        /// </summary>
        bool _importGoogleAllowAlternateUser = true;
        [MigrationReadiness.MigrationReadiness("Setting_ImportAllowAlternateOwnership")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Allow Alternate Item Ownership", "Source Platform Migration Settings", 587.2f)]
        public bool ImportGoogleAllowAlternateUser
        {
            get => _importGoogleAllowAlternateUser;
            set => _importGoogleAllowAlternateUser = value;
        }

        /// <summary>
        /// Its key begins with Setting_, as do the listed-users and non-owned-folder keys below.
        /// The external-permissions flag shares its 588f number.
        /// </summary>
        bool _googleMigrateAllDriveItems;
        [MigrationReadiness.MigrationReadiness("Setting_GoogleMigrateAllDriveItems", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate All Drive Items", "Source Platform Migration Settings", 588f)]
        public bool GoogleMigrateAllDriveItems
        {
            get => _googleMigrateAllDriveItems;
            set => _googleMigrateAllDriveItems = value;
        }

        bool _googleExcludeExternalPermissions;
        [MigrationReadiness.MigrationReadiness("Settings_GoogleExcludeExternalPermissions", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Exclude External Permissions", "Source Platform Migration Settings", 588f)]
        public bool GoogleExcludeExternalPermissions
        {
            get => _googleExcludeExternalPermissions;
            set => _googleExcludeExternalPermissions = value;
        }

        /// <summary>
        /// A string list that is null until assigned, with the same shared-reference behavior as
        /// the other lists. Its number, 588.010f, sits between 588f and the domain-sharing check's
        /// 588.09f.
        /// </summary>
        List<string> _googleExcludeExplicitDomainPermissions;
        [MigrationReadiness.MigrationReadiness("Settings_GoogleExcludeExplicitDomainPermissions", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Exclude Explicit Domain Permissions", "Source Platform Migration Settings", 588.010f)]
        public List<string> GoogleExcludeExplicitDomainPermissions
        {
            get => _googleExcludeExplicitDomainPermissions;
            set => _googleExcludeExplicitDomainPermissions = value;
        }

        bool _googleCheckDomainSharing;
        [MigrationReadiness.MigrationReadiness("Settings_GoogleCheckDomainSharing", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Check External Drive Sharing", "Source Platform Migration Settings", 588.09f)]
        public bool GoogleCheckDomainSharing
        {
            get => _googleCheckDomainSharing;
            set => _googleCheckDomainSharing = value;
        }
        /// <summary>
        /// Shares 588.1f with the orphaned-folder, shared-drive ACL and export-path flags. The
        /// non-owned-folder flag between them is numbered 588.2f.
        /// </summary>
        bool _googleMigrateItemsFromListedUsers;
        [MigrationReadiness.MigrationReadiness("Setting_GoogleMigrateItemsFromListedUsers", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate Items Only From Listed Users", "Source Platform Migration Settings", 588.1f)]
        public bool GoogleMigrateItemsFromListedUsers
        {
            get => _googleMigrateItemsFromListedUsers;
            set => _googleMigrateItemsFromListedUsers = value;
        }

        /// <summary>
        /// Starts false. It is stored apart from the listed-users flag, so the two can be combined
        /// in any way.
        /// </summary>
        bool _googleMigrateNonOwnedFolderContents;
        [MigrationReadiness.MigrationReadiness("Setting_GoogleMigrateNonOwnedFolderContents", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate Non-Owned Folder Contents", "Source Platform Migration Settings", 588.2f)]
        public bool GoogleMigrateNonOwnedFolderContents
        {
            get => _googleMigrateNonOwnedFolderContents;
            set => _googleMigrateNonOwnedFolderContents = value;
        }

        bool _googleMigrateOrphanedFolders;
        [MigrationReadiness.MigrationReadiness("Settings_GoogleMigrateOrphanedFolders", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate Orphaned Folders", "Source Platform Migration Settings", 588.1f)]
        public bool GoogleMigrateOrphanedFolders
        {
            get => _googleMigrateOrphanedFolders;
            set => _googleMigrateOrphanedFolders = value;
        }

        bool _googleIgnoreSharedDriveFileAcls = false;
        [MigrationReadiness.MigrationReadiness("Settings_GoogleIgnoreSharedDriveFileAcls", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Ignore Shared Drive file ACLs", "Source Platform Migration Settings", 588.1f)]
        public bool GoogleIgnoreSharedDriveFileAcls
        {
            get => _googleIgnoreSharedDriveFileAcls;
            set => _googleIgnoreSharedDriveFileAcls = value;
        }

        /// <summary>
        /// The property ExportDocumentsPathFolder uses the field _exportDocumentsPath, so renaming
        /// one leaves the other unchanged. It has no readiness key.
        /// </summary>
        bool _exportDocumentsPath = false;
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Export Documents Path Folder", "Source Platform Migration Settings", 588.1f)]
        public bool ExportDocumentsPathFolder
        {
            get => _exportDocumentsPath;
            set => _exportDocumentsPath = value;
        }

        /// <summary>
        /// Starts false, with layout number 588.3f, the highest of the drive export settings in
        /// this section.
        /// </summary>
        bool _googleExportDriveMigrateSuspiciousFiles = false;
        [MigrationReadiness.MigrationReadiness("Settings_GoogleExportDriveMigrateSuspiciousFiles", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Allow Migration of Suspicious Files", "Source Platform Migration Settings", 588.3f)]
        public bool GoogleExportDriveMigrateSuspiciousFiles
        {
            get => _googleExportDriveMigrateSuspiciousFiles;
            set => _googleExportDriveMigrateSuspiciousFiles = value;
        }

        /// <summary>
        /// Starts false. It sits in Document Options at 137.5f, the same number as the name include
        /// patterns and the forced-remigration size.
        /// </summary>
        bool _documentsEnableDeltaDriveMigration = false;
        [MigrationReadiness.MigrationReadiness("Settings_DocumentsEnableDeltaDriveMigration", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [ReportingLayout("Enable Drive Delta Migrations", "Document Options", 137.5f)]
        public bool DocumentsEnableDeltaDriveMigration
        {
            get => _documentsEnableDeltaDriveMigration;
            set => _documentsEnableDeltaDriveMigration = value;
        }

        /// <summary>
        /// Stored as a long with default 52428800, which is 50 × 1024 × 1024. Using long lets
        /// values above int's limit of 2,147,483,647 fit.
        /// </summary>
        long _documentsForceRemigrationOver = 52428800;
        [MigrationReadiness.MigrationReadiness("Settings_DocumentsForceRemigrationOver")]
        [GlobalSetting]
        [ReportingLayout("Force Drive Remigrations Over Size", "Document Options", 137.5f)]
        public long DocumentsForceRemigrationOver
        {
            get => _documentsForceRemigrationOver;
            set => _documentsForceRemigrationOver = value;
        }

        #endregion Documents


        #region Chats

        /// <summary>
        /// Marked both GoogleApps and GoogleVaultArchive, as is the chats label in the Google Chat
        /// region; the two are independent fields.
        /// </summary>
        bool _googleExportMigrateChats;
        [MigrationReadiness.MigrationReadiness("Settings_GoogleExportMigrateChats", settingPrefix: "Settings_Prefix_Chat")]
        [GlobalSetting]
        [GoogleApps]
        [GoogleVaultArchive]
        [ReportingLayout("Google Migrate Chats", "Source Platform Migration Settings", 590)]
        public bool GoogleExportMigrateChats
        {
            get => _googleExportMigrateChats;
            set => _googleExportMigrateChats = value;
        }

        #endregion Chats


        #region Calendar & Tasks

        /// <summary>
        /// Uses the Settings_Prefix_Calendar prefix. Its number, 590.1f, follows the chats flag at
        /// 590.
        /// </summary>
        bool _googleExportMigrateHangoutLinks;
        [MigrationReadiness.MigrationReadiness("Settings_GoogleExportMigrateHangoutLinks", settingPrefix: "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Google Migrate Hangout Links", "Source Platform Migration Settings", 590.1f)]
        public bool GoogleExportMigrateHangoutLinks
        {
            get => _googleExportMigrateHangoutLinks;
            set => _googleExportMigrateHangoutLinks = value;
        }

        #endregion Calendar & Tasks


        #region Google Chat

        /// <summary>
        /// Starts null. Nothing here makes it depend on GoogleExportMigrateChats being true.
        /// </summary>
        string _googleExportChatsLabel = null;
        [MigrationReadiness.MigrationReadiness("Settings_GoogleExportChatsLabel", settingPrefix: "Settings_Prefix_Chat")]
        [GlobalSetting]
        [GoogleApps]
        [GoogleVaultArchive]
        [ReportingLayout("Google Chats Label", "Source Platform Migration Settings", 591)]
        public string GoogleExportChatsLabel
        {
            get => _googleExportChatsLabel;
            set => _googleExportChatsLabel = value;
        }

        #endregion Google Chat

        /// <summary>
        /// The field _exportDriveMaxItems differs from the property name and its key. It defaults
        /// to 100, against 25 for the import counterpart below, and both use the same label text in
        /// different sections.
        /// </summary>
        int _exportDriveMaxItems = 100;
        [MigrationReadiness.MigrationReadiness("Settings_ExportGoogleDriveMaxItems", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Maximum Results Per Request", "Source Platform Migration Settings", 592)]
        public int ExportGoogleDriveMaxItems
        {
            get => _exportDriveMaxItems;
            set => _exportDriveMaxItems = value;
        }

        int _importGoogleDriveMaxItems = 25;
        [MigrationReadiness.MigrationReadiness("Settings_ImportGoogleDriveMaxItems", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Maximum Results Per Request", "Destination Platform Migration Settings", 593)]
        public int ImportGoogleDriveMaxItems
        {
            get => _importGoogleDriveMaxItems;
            set => _importGoogleDriveMaxItems = value;
        }

        /// <summary>
        /// Starts false. The comment page size below, default 25, is a separate setting that keeps
        /// its value even while this flag is false.
        /// </summary>
        bool _googleExportDriveFileComments = false;
        [MigrationReadiness.MigrationReadiness("Settings_GoogleExportDriveFileComments", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Export Drive File Comments", "Source Platform Migration Settings", 592)]
        public bool GoogleExportDriveFileComments
        {
            get => _googleExportDriveFileComments;
            set => _googleExportDriveFileComments = value;
        }

        int _googleExportDriveCommentsMaxItems = 25;
        [MigrationReadiness.MigrationReadiness("Settings_GoogleExportDriveCommentsMaxItems", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Comments Maximum Results Per Request", "Source Platform Migration Settings", 592)]
        public int GoogleExportDriveCommentsMaxItems
        {
            get => _googleExportDriveCommentsMaxItems;
            set => _googleExportDriveCommentsMaxItems = value;
        }

        /// <summary>
        /// Its readiness attribute has no settingPrefix. Starts false.
        /// </summary>
        bool _importGoogleBatchPermissions = false;
        [MigrationReadiness.MigrationReadiness("Settings_ImportGoogleBatchPermissions")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Send Batch Permissions", "Destination Platform Migration Settings", 593.1f)]
        public bool ImportGoogleBatchPermissions
        {
            get => _importGoogleBatchPermissions;
            set => _importGoogleBatchPermissions = value;
        }

        /// <summary>
        /// Defaults to true, so it reads true unless cleared.
        /// </summary>
        bool _importGoogleDriveTrashDuplicateItems = true;
        [MigrationReadiness.MigrationReadiness("Settings_ImportGoogleDriveTrashDuplicateItems")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Trash Duplicate Items", "Destination Platform Migration Settings", 593.2f)]
        public bool ImportGoogleDriveTrashDuplicateItems
        {
            get => _importGoogleDriveTrashDuplicateItems;
            set => _importGoogleDriveTrashDuplicateItems = value;
        }

        /// <summary>
        /// Uses the calendar prefix although it is declared outside the Calendar &amp; Tasks
        /// region. Starts false.
        /// </summary>
        bool _googleColoredCategories;
        [MigrationReadiness.MigrationReadiness("Settings_GoogleColoredCategories", settingPrefix: "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Color Categorized Appointments", "Destination Platform Migration Settings", 594f)]
        public bool GoogleColoredCategories
        {
            get => _googleColoredCategories;
            set => _googleColoredCategories = value;
        }

        /// <summary>
        /// The property, field and key spell Apointment with one p, while the folder setting below
        /// spells Appointment, so each name must be used as declared.
        /// </summary>
        bool _migrateGoogleApointmentAttachments = false;
        [MigrationReadiness.MigrationReadiness("Settings_MigrateGoogleApointmentAttachments", settingPrefix: "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate Attachments", "Destination Platform Migration Settings", 594.1f)]
        public bool MigrateGoogleApointmentAttachments
        {
            get => _migrateGoogleApointmentAttachments;
            set => _migrateGoogleApointmentAttachments = value;
        }
        /// <summary>
        /// Starts null and has no readiness key. It is stored independently of the attachment flag
        /// above, so a folder may be set while that flag is false.
        /// </summary>
        string _migrateGoogleAppointmentAttachmentsFolder = null;
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate Attachments Folder", "Destination Platform Migration Settings", 594.1f)]
        public string MigrateGoogleAppointmentAttachmentsFolder
        {
            get => _migrateGoogleAppointmentAttachmentsFolder;
            set => _migrateGoogleAppointmentAttachmentsFolder = value;
        }

        /// <summary>
        /// Null by default. It is the only one of the three appointment-attachment settings without
        /// GoogleApps, though all three share layout number 594.1f.
        /// </summary>
        List<string> _excludeAppointmentAttachmentExtensions = null;
        [GlobalSetting]
        [ReportingLayout("Migrate Attachments extension filter", "Destination Platform Migration Settings", 594.1f)]
        public List<string> ExcludeAppointmentAttachmentExtensions
        {
            get => _excludeAppointmentAttachmentExtensions;
            set => _excludeAppointmentAttachmentExtensions = value;
        }

        /// <summary>
        /// Uses the Settings_Prefix_Migration prefix, unlike the document settings around it.
        /// Starts false.
        /// </summary>
        bool _googleExportStripTestDomain = false;
        [MigrationReadiness.MigrationReadiness("Settings_GoogleExportStripTestDomain", settingPrefix: "Settings_Prefix_Migration")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Google Export Strip Test Domain", "Source Platform Migration Settings", 594.2f)]
        public bool GoogleExportStripTestDomain
        {
            get => _googleExportStripTestDomain;
            set => _googleExportStripTestDomain = value;
        }

        /// <summary>
        /// Starts false and shares 594.2f with the strip-test-domain flag.
        /// </summary>
        bool _googleImportReplaceCommentMentionsWithDisplayName = false;
        [MigrationReadiness.MigrationReadiness("Settings_GoogleImportReplaceCommentMentionsWithDisplayName", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Replace Comment Mentions with Display Name", "Destination Platform Migration Settings", 594.2f)]
        public bool GoogleImportReplaceCommentMentionsWithDisplayName
        {
            get => _googleImportReplaceCommentMentionsWithDisplayName;
            set => _googleImportReplaceCommentMentionsWithDisplayName = value;
        }

        /// <summary>
        /// Starts false.
        /// </summary>
        bool _googleImportIgnoreFailedFolderMoves = false;
        [MigrationReadiness.MigrationReadiness("Settings_GoogleImportIgnoreFailedFolderMoves", settingPrefix: "Settings_Prefix_Document")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Ignore Failed Folder Moves", "Destination Platform Migration Settings", 594.3f)]
        public bool GoogleImportIgnoreFailedFolderMoves
        {
            get => _googleImportIgnoreFailedFolderMoves;
            set => _googleImportIgnoreFailedFolderMoves = value;
        }

        /// <summary>
        /// Has only GlobalSetting, GoogleApps and a layout entry at 594.3f, shared with the
        /// folder-move flag. It has no readiness key and starts false.
        /// </summary>
        bool _googleImportRehydrateSpaces = false;
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Rehydrate Google Spaces", "Destination Platform Migration Settings", 594.3f)]
        public bool GoogleImportRehydrateSpaces
        {
            get => _googleImportRehydrateSpaces;
            set => _googleImportRehydrateSpaces = value;
        }
    }
}
