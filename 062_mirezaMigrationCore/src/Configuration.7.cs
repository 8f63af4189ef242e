/*
 * Holds one part of the migration configuration: storage-provider settings for Google Cloud
 * Storage and Amazon storage, each split into an Import (destination) and Export (source) side,
 * then deprovisioning and partial-migration flags, then general email, calendar, chat and
 * date-range options. Most members are plain values tagged with attributes that group them by
 * provider, place them in a report section with an ordering number, mark them as global, link them
 * to readiness types, or flag them for encryption, sanitizing or file persistence. The derived
 * flags read Deprovisioning, MaasSettings and PartialMigration, so their results depend on those
 * objects being assigned first.
 */
using mireza.Common;
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core.ConfigSection;
using mireza.Migration.Core.ConfigSection.PartialMigration;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Json;
using mireza.Migration.Core.MaaS.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using TYPE = mireza.Common.MigrationReadiness.Type;

namespace mireza.Migration.Core {
    public partial class Configuration {
        #region ininGeneral

        #region Google Cloud Storage (GCS)

        /// <summary>
        /// Destination bucket name for Google Cloud Storage, stored in a private backing field; the
        /// ReportingLayout arguments give its label, its report section and the number 88.
        /// </summary>
        [GoogleCloudStorageSettings]
        [ReportingLayout("Bucket Name", "Destination Platform Server Settings", 88)]
        public string GoogleCloudStorageBucketNameImport { get => _googleCloudStorageBucketNameImport; set => _googleCloudStorageBucketNameImport = value; }

        /// <summary>
        /// Maximum file size for destination uploads, held as a long in its own backing field; the
        /// unit is not set by this property.
        /// </summary>
        [GoogleCloudStorageSettings]
        [ReportingLayout("Max File Size", "Destination Platform Migration Settings", 89)]
        public long GoogleCloudStorageMaxFileSizeImport { get => _googleCloudStorageMaximumSizeImport; set => _googleCloudStorageMaximumSizeImport = value; }

        /// <summary>
        /// Defaults to false and, unlike its neighbours, carries no ReportingLayout attribute.
        /// </summary>
        [GoogleCloudStorageSettings()]
        public bool GoogleCloudStorageUseObjectCachingImport { get; set; } = false;

        [GoogleCloudStorageSettings]
        [ReportingLayout("Compress Objects", "Destination Platform Migration Settings", 91)]
        public bool GoogleCloudStorageCompressObjectsImport { get; set; }

        [GoogleCloudStorageSettings]
        [ReportingLayout("KMS Key Full Name", "Destination Platform Migration Settings", 92)]
        public string GoogleCloudStorageKMSKeyFullNameImport { get; set; }

        /// <summary>
        /// Sanitize = true and PersistedFile mark this key file path, the same pair used on every
        /// key path property in this file.
        /// </summary>
        [GoogleCloudStorageSettings(Sanitize = true)]
        [ReportingLayout("Encryption Key File Path", "Destination Platform Migration Settings", 93)]
        [PersistedFile]
        public string GoogleCloudStorageEncryptionKeyPathImport { get; set; }

        /// <summary>
        /// Export-side properties describe the source Google Cloud Storage account and appear under
        /// the Source Platform Server Settings section.
        /// </summary>
        [GoogleCloudStorageSettings]
        [ReportingLayout("Domain Name", "Source Platform Server Settings", 86)]
        public string GoogleCloudStorageDomainNameExport { get => _googleCloudStorageDomainNameExport; set => _googleCloudStorageDomainNameExport = value; }

        [GoogleCloudStorageSettings]
        [ReportingLayout("Service Account Email Address", "Source Platform Server Settings", 87)]
        public string GoogleCloudStorageServiceAccountEmailExport { get => _googleCloudStorageServiceAccountExport; set => _googleCloudStorageServiceAccountExport = value; }

        /// <summary>
        /// The private key path and the JSON key path share the number 88 with the authentication
        /// method in the same section.
        /// </summary>
        [GoogleCloudStorageSettings(Sanitize = true)]
        [ReportingLayout("Private Key Path", "Source Platform Server Settings", 88)]
        [PersistedFile]
        public string GoogleCloudStoragePrivateKeyPathExport { get; set; }

        [GoogleCloudStorageSettings(Sanitize = true)]
        [ReportingLayout("JSON Key Path", "Source Platform Server Settings", 88)]
        [PersistedFile]
        public string GoogleCloudStorageJsonKeyPathExport { get; set; }

        /// <summary>
        /// Defaults to GoogleAuthenticationMethod.PrivateKey when nothing assigns another value.
        /// </summary>
        [GoogleCloudStorageSettings]
        [ReportingLayout("Google Authentication Method", "Source Platform Server Settings", 88)]
        public GoogleAuthenticationMethod GoogleCloudStorageAuthenticationMethodExport { get; set; } = GoogleAuthenticationMethod.PrivateKey;
        [GoogleCloudStorageSettings]
        [ReportingLayout("Bucket Name", "Source Platform Server Settings", 89)]
        public string GoogleCloudStorageBucketNameExport { get => _googleCloudStorageBucketNameExport; set => _googleCloudStorageBucketNameExport = value; }

        /// <summary>
        /// Defaults to 500 when no value is assigned.
        /// </summary>
        [GoogleCloudStorageSettings]
        [ReportingLayout("List Objects Page Size", "Source Platform Migration Settings", 90)]
        public int GoogleCloudStorageExportPageSize { get; set; } = 500;

        [GoogleCloudStorageSettings(Sanitize = true)]
        [ReportingLayout("Decryption Key File Path", "Source Platform Migration Settings", 91)]
        [PersistedFile]
        public string GoogleCloudStorageDecryptionKeyPathExport { get; set; }

        /// <summary>
        /// The two Takeout settings use GoogleTakeoutSettings rather than
        /// GoogleCloudStorageSettings, although they sit in the Google Cloud Storage region.
        /// </summary>
        [GoogleTakeoutSettings]
        [ReportingLayout("Takeout Bucket Prefix Export", "Source Platform Migration Settings", 92)]
        public string GoogleTakeoutBucketPrefixExport { get; set; }
        [GoogleTakeoutSettings]
        [ReportingLayout("Takeout Temporary Local Storage Export", "Source Platform Migration Settings", 93)]
        public string GoogleTakeoutTemporaryLocalStorageExport { get; set; }

        #endregion Google Cloud Storage (GCS)

        #region Amazon Web Services (AWS)

        /// <summary>
        /// Amazon destination settings mirror the Google import group: domain, credentials, bucket,
        /// region, size limit, caching, compression and encryption key.
        /// </summary>
        [AmazonStorageSettings]
        [ReportingLayout("Domain Name", "Destination Platform Server Settings", 86)]
        public string AmazonStorageDomainNameImport { get => _amazonStorageDomainNameImport; set => _amazonStorageDomainNameImport = value; }

        /// <summary>
        /// Access and secret keys carry Encrypt = true and Sanitize = true and have no
        /// ReportingLayout, so no report label is attached to them here.
        /// </summary>
        [AmazonStorageSettings(Encrypt = true, Sanitize = true)]
        public string AmazonStorageAccessKeyImport { get => _amazonStorageAccessKeyImport; set => _amazonStorageAccessKeyImport = value; }

        [AmazonStorageSettings(Encrypt = true, Sanitize = true)]
        public string AmazonStorageSecretKeyImport { get => _amazonStorageSecretKeyImport; set => _amazonStorageSecretKeyImport = value; }

        [AmazonStorageSettings]
        [ReportingLayout("Bucket Name", "Destination Platform Server Settings", 87)]
        public string AmazonStorageBucketNameImport { get => _amazonStorageBucketNameImport; set => _amazonStorageBucketNameImport = value; }

        /// <summary>
        /// Named BucketRegion but backed by a field named only for the region.
        /// </summary>
        [AmazonStorageSettings]
        [ReportingLayout("Bucket Region", "Destination Platform Server Settings", 88)]
        public string AmazonStorageBucketRegionImport { get => _amazonStorageRegionImport; set => _amazonStorageRegionImport = value; }

        [AmazonStorageSettings]
        [ReportingLayout("Max File Size", "Destination Platform Migration Settings", 89)]
        public long AmazonStorageMaxFileSizeImport { get => _amazonStorageMaximumSizeImport; set => _amazonStorageMaximumSizeImport = value; }

        /// <summary>
        /// Defaults to false and has no ReportingLayout, matching the Google caching flag.
        /// </summary>
        [AmazonStorageSettings()]
        public bool AmazonStorageUseObjectCachingImport { get; set; } = false;

        [AmazonStorageSettings]
        [ReportingLayout("Compress Objects", "Destination Platform Migration Settings", 91)]
        public bool AmazonStorageCompressObjectsImport { get; set; }

        /// <summary>
        /// Marked Sanitize only, without the Encrypt flag the access and secret keys carry.
        /// </summary>
        [AmazonStorageSettings(Sanitize = true)]
        public string AmazonStorageEncryptionKeyImport { get; set; }

        [AmazonStorageSettings]
        [ReportingLayout("Domain Name", "Source Platform Server Settings", 86)]
        public string AmazonStorageDomainNameExport { get => _amazonStorageDomainNameExport; set => _amazonStorageDomainNameExport = value; }

        [AmazonStorageSettings(Encrypt = true, Sanitize = true)]
        public string AmazonStorageAccessKeyExport { get => _amazonStorageAccessKeyExport; set => _amazonStorageAccessKeyExport = value; }

        [AmazonStorageSettings(Encrypt = true, Sanitize = true)]
        public string AmazonStorageSecretKeyExport { get => _amazonStorageSecretKeyExport; set => _amazonStorageSecretKeyExport = value; }

        [AmazonStorageSettings]
        [ReportingLayout("Bucket Name", "Source Platform Server Settings", 87)]
        public string AmazonStorageBucketNameExport { get => _amazonStorageBucketNameExport; set => _amazonStorageBucketNameExport = value; }
        [AmazonStorageSettings]
        [ReportingLayout("Bucket Region", "Source Platform Server Settings", 88)]
        public string AmazonStorageBucketRegionExport { get => _amazonStorageRegionExport; set => _amazonStorageRegionExport = value; }

        /// <summary>
        /// Defaults to 500; its report section is Source Platform Server Settings, whereas the
        /// Google page size sits under Source Platform Migration Settings.
        /// </summary>
        [AmazonStorageSettings]
        [ReportingLayout("List Objects Page Size", "Source Platform Server Settings", 89)]
        public int AmazonStorageExportPageSize { get; set; } = 500;

        [AmazonStorageSettings(Sanitize = true)]
        public string AmazonStorageEncryptionKeyExport { get; set; }

        #endregion Amazon Web Services (AWS)

        #region Deprovisioning

        /// <summary>
        /// May be null; every deprovisioning flag below treats a null value as deprovisioning
        /// switched off.
        /// </summary>
        public Deprovisioning Deprovisioning { get => _deprovisioning; set => _deprovisioning = value; }

        // Property to see if Deprovisioning Mode is enabled.
        public bool IsDeprovisioningMode {
            get {
                // Null Deprovisioning yields false; otherwise the result is its Enabled value.
                return (Deprovisioning == null) ? false : Deprovisioning.Enabled;
            }
        }
        /// <summary>
        /// True only in deprovisioning mode and when the MaaS job type is Archive, ArchiveVault or
        /// InitialBackup; for example Enabled with JobType Restore gives false.
        /// </summary>
        public bool IsDeprovisioningArchive {
            get {
                if (IsDeprovisioningMode) {
                    // With MaasSettings null, each ?. comparison yields false, so the whole
                    // property returns false.
                    return (MaasSettings?.JobType == MigrationJobType.Archive ||
                    MaasSettings?.JobType == MigrationJobType.ArchiveVault ||
                    MaasSettings?.JobType == MigrationJobType.InitialBackup
                    );
                }
                // Reached whenever deprovisioning mode is off, regardless of the job type.
                return false;
            }
        }



        // Property to see if Deprovisioning Mode: Initial Backup is enabled.
        public bool IsInitialBackup {
            get {
                // InitialBackup jobs count here and also as archive jobs in
                // IsDeprovisioningArchive.
                return (IsDeprovisioningMode && MaasSettings?.JobType == MigrationJobType.InitialBackup);
            }
        }

        // Property to see if Deprovisioning Mode: Restore is enabled.
        public bool IsDeprovisioningRestore
        {
            get
            {
                // Needs deprovisioning mode and a Restore job; a null MaasSettings gives false.
                return (IsDeprovisioningMode && MaasSettings?.JobType == MigrationJobType.Restore);
            }
        }

        // Property to see if Deprovisioning Mode: Restore backup is enabled.
        public bool IsDeprovisioningRestoreBackup
        {
            get
            {
                // Same test as IsDeprovisioningRestore but for the RestoreBackup job type.
                return (IsDeprovisioningMode && MaasSettings?.JobType == MigrationJobType.RestoreBackup);
            }
        }

        // Property to see if Deprovisioning Mode: Apply Permissions is enabled.
        public bool IsApplyPermissions {
            get {
                // The && chain checks IsDeprovisioningMode first, so Deprovisioning is known to be
                // non-null before ApplyPermissions is read; for example Enabled, ApplyPermissions
                // true and JobType Archive still gives false because the job is neither restore
                // type.
                return (IsDeprovisioningMode && Deprovisioning.ApplyPermissions &&
                       (IsDeprovisioningRestore || IsDeprovisioningRestoreBackup));
            }
        }
        #endregion Deprovisioning

        #region MaaS

        /// <summary>
        /// Read by every deprovisioning job-type flag above.
        /// </summary>
        public MaasSettings MaasSettings { get => _maasSettings; set => _maasSettings = value; }

        #endregion MaaS

        #region BackupRestore

        public BackupRestoreSettings BackupRestoreSettings { get => _backupRestoreSettings; set => _backupRestoreSettings = value; }

        #endregion BackupRestore

        #region PartialMigration

        /// <summary>
        /// Must be non-null before any of the derived partial-migration properties below are read,
        /// since they dereference it directly.
        /// </summary>
        public PartialMigration PartialMigration { get => _partialMigration; set => _partialMigration = value; }

        public List<string> PartialMigrationDocumentIds {
            get {
                // Select with an identity projection followed by ToList builds a new list, so
                // callers can change the result without altering PartialMigration.Documents; a
                // null Documents makes Select throw.
                return PartialMigration.Documents.Select(o => o).ToList();
            }
        }

        public List<string> PartialMigrationMailIds {
            get {
                // Each mail ID is passed through PartialMigrationIdConvertor.MailIDToChecksum, so
                // the list holds converted values rather than the stored mail IDs.
                return PartialMigration.Mails.Select(PartialMigrationIdConvertor.MailIDToChecksum).ToList();
            }
        }

        public List<string> PartialMigrationChatIds {
            get {
                // Returns a fresh copy of the chat IDs, built the same way as the document list.
                return PartialMigration.Chats.Select(o => o).ToList();
            }
        }

        public bool IsPartialMigration {
            get {
                // Requires Enabled and at least one non-empty list; a null list makes its ?.Count
                // comparison false instead of throwing, so Enabled with Documents empty, Mails
                // null and Chats holding one ID returns true.
                return (PartialMigration.Enabled &&
                     (PartialMigration.Documents?.Count > 0
                      || PartialMigration.Mails?.Count > 0
                      || PartialMigration.Chats?.Count > 0));
            }
        }

        #endregion PartialMigration




        /// <summary>
        /// nameof keeps the readiness attribute strings tied to the TYPE member names, so renaming
        /// a member updates the attribute with it.
        /// </summary>
        [MigrationReadiness(nameof(TYPE.Settings_IsMultipleSourceAllowed), nameof(TYPE.Settings_Prefix_System))]
        [ReportingLayout("Allow Multiple Sources", "General Settings", 0)]
        [GlobalSetting()]
        public bool IsMultipleSourceAllowed { get; set; }

        /// <summary>
        /// Getter-only and always PassThrough; the order 2.5f places it after the destination
        /// platform (2) in General Settings.
        /// </summary>
        [ReportingLayout("Migration Method", "General Settings", 2.5f)]
        public MigrationMethod MigrationMethod {
            get {
                return MigrationMethod.PassThrough;
            }
        }

        [GlobalSetting]
        public bool IsBoxCMGoApplication { get; set; }

        /// <summary>
        /// Reports MultiServerMigration, and the setter discards any assigned value, so setting
        /// this property never changes it.
        /// </summary>
        [GlobalSetting()]
        public bool UseHybridDb {
            get {
                return MultiServerMigration;
            }
            set {
                // no-op
            }
        }

        [GlobalSetting()]
        public int LimitSimultaneousMigrationsForConfig { get; set; }

        /// <summary>
        /// Appears in the Database report section with order 500.
        /// </summary>
        [GlobalSetting()]
        [ReportingLayout("Retain Local Data", "Database", 500)]
        public bool RetainLocalData { get; set; }

        /// <summary>
        /// Carries Encrypt = true and Sanitize = true like the storage credentials.
        /// </summary>
        [GlobalSetting(Encrypt = true, Sanitize = true)]
        public string SqlConnectionString { get; set; }

        /// <summary>
        /// GoogleApps marks this as one of the settings tied to the Google Apps destination,
        /// alongside the other Google Apps flags in this file.
        /// </summary>
        [MigrationReadiness(nameof(TYPE.Settings_CreateAllFolderLabels), nameof(TYPE.Settings_Prefix_Email))]
        [ReportingLayout("Create Sub-Labels", "Destination Platform Migration Settings", 206)]
        [GlobalSetting()]
        [GoogleApps()]
        public bool CreateAllFolderLabels { get; set; }

        [MigrationReadiness(nameof(TYPE.Settings_MigrateAllCalendars), nameof(TYPE.Settings_Prefix_Calendar))]
        [ReportingLayout("All Calendars", "Calendar Options", 101)]
        [GlobalSetting()]
        public bool MigrateAllCalendars { get; set; }

        [MigrationReadiness(nameof(TYPE.Settings_MessageLabels), nameof(TYPE.Settings_Prefix_Email))]
        [ReportingLayout("Message Labels", "Email Options", 134)]
        [GlobalSetting()]
        public string MessageLabels { get; set; }

        [MigrationReadiness(nameof(TYPE.Settings_ModifyMessages), nameof(TYPE.Settings_Prefix_Email))]
        [ReportingLayout("Modify Invalid Messages", "Email Options", 133)]
        [GlobalSetting()]
        public bool ModifyMessages { get; set; }

        [MigrationReadiness(nameof(TYPE.Settings_MigrateCalendarACLs), nameof(TYPE.Settings_Prefix_Calendar))]
        [ReportingLayout("Shared Calendar Information", "Calendar Options", 102)]
        [GlobalSetting()]
        public bool MigrateCalendarACLs { get; set; }

        [MigrationReadiness(nameof(TYPE.Settings_AppointmentSubjectTag), nameof(TYPE.Settings_Prefix_Calendar))]
        [ReportingLayout("Appointment Subject Tag", "Calendar Options", 103)]
        [GlobalSetting()]
        public string AppointmentSubjectTag { get; set; }

        /// <summary>
        /// The boolean turns the common ID prefix on; the text to prefix is held in
        /// AppointmentCommonUidPrefixValue below.
        /// </summary>
        [MigrationReadiness(nameof(TYPE.Settings_PrefixCommonId), nameof(TYPE.Settings_Prefix_Calendar))]
        [GlobalSetting()]
        [ReportingLayout("Prefix Common ID", "Calendar Options", 104)]
        public bool AppointmentCommonUidPrefix { get; set; }

        [MigrationReadiness(nameof(TYPE.Settings_AppointmentCommonUidPrefixValue), nameof(TYPE.Settings_Prefix_Calendar))]
        [GlobalSetting()]
        [ReportingLayout("Common ID Prefix Value", "Calendar Options", 105)]
        public string AppointmentCommonUidPrefixValue { get; set; }

        [MigrationReadiness(nameof(TYPE.Settings_SendCalendarSharingNotifications), nameof(TYPE.Settings_Prefix_Calendar))]
        [ReportingLayout("Send Calendar Sharing Notifications", "Calendar Options", 106)]
        [GlobalSetting()]
        public bool SendCalendarSharingNotifications { get; set; }

        [ReportingLayout("Source Migration Platform", "General Settings", 1)]
        [GlobalSetting()]
        public MigrationPlatformExport MigrationPlatform { get => _migrationPlatform; set => _migrationPlatform = value; }

        /// <summary>
        /// Newtonsoft.Json uses MigrationPlatformImportConvertor instead of default enum handling
        /// whenever this property is serialized or deserialized.
        /// </summary>
        [JsonConverter(typeof(MigrationPlatformImportConvertor))]
        [ReportingLayout("Destination Migration Platform", "General Settings", 2)]
        [GlobalSetting()]
        public MigrationPlatformImport MigrationPlatformImport { get; set; }

        /// <summary>
        /// Always SqlServer, with no setter and no GlobalSetting attribute.
        /// </summary>
        public DatabasePlatform DatabasePlatform {
            get {
                return DatabasePlatform.SqlServer;
            }
        }

        [ReportingLayout("Archive Type", "Source Platform Migration Settings", 187)]
        [MailArchive()]
        [GlobalSetting()]
        public FileSystemArchiveFormatType FileSystemArchiveFormatType { get; set; }

        /// <summary>
        /// Order 132.5f places it between Excluded Attachment Extensions (132) and Modify Invalid
        /// Messages (133) in Email Options.
        /// </summary>
        [MigrationReadiness(nameof(TYPE.Settings_MigrationFolders), nameof(TYPE.Settings_Prefix_Email))]
        [ReportingLayout("Migration Folders", "Email Options", 132.5f)]
        [GlobalSetting()]
        public MigrationFolders MigrationFolders { get; set; }

        [MigrationReadiness(nameof(TYPE.Settings_UseAlternateCalendarImport), nameof(TYPE.Settings_Prefix_Calendar))]
        [ReportingLayout("Send Individual Events", "Destination Platform Migration Settings", 201)]
        [GlobalSetting()]
        [GoogleApps()]
        public bool UseAlternateCalendarImport { get; set; }

        /// <summary>
        /// Defaults to false when nothing assigns it.
        /// </summary>
        [MigrationReadiness(nameof(TYPE.Settings_ChangePasswordFirstLogin), nameof(TYPE.Settings_Prefix_User))]
        [ReportingLayout("Change Password On Login", "Destination Platform Migration Settings", 204)]
        [GlobalSetting()]
        [GoogleApps()]
        public bool ChangePasswordFirstLogin { get; set; } = false;

        [MigrationReadiness(nameof(TYPE.Settings_MigrateAttachments), nameof(TYPE.Settings_Prefix_Email))]
        [ReportingLayout("Migrate Attachments", "Email Options", 131)]
        [GlobalSetting()]
        public bool MigrateAttachments { get; set; }

        [MigrationReadiness(nameof(TYPE.Settings_ExcludedAttachmentExtensions), nameof(TYPE.Settings_Prefix_Email))]
        [ReportingLayout("Excluded Attachment Extensions", "Email Options", 132)]
        [GlobalSetting()]
        public List<string> ExcludedAttachmentExtensions { get; set; }

        [GlobalSetting()]
        public OwnedAppointmentsOnlyMigration OwnedAppointmentsOnlyMigration { get; set; }

        /// <summary>
        /// Always reads false, and the empty setter ignores assigned values, so a stored true never
        /// takes effect.
        /// </summary>
        [GlobalSetting()]
        public bool LegacySyncEventOptions {
            get {
                return false;
            }
            set {
            }
        }

        [GlobalSetting()]
        public List<string> InternalAppointmentDomains { get; set; }

        /// <summary>
        /// Date ranges come in From/To pairs ordered 107/109 for email, 110/111 for appointments,
        /// 112/113 for files and 114/115 for chats; the email, appointment and file dates use
        /// backing fields, while the chat dates are auto-properties.
        /// </summary>
        [MigrationReadiness(nameof(TYPE.Settings_MigrateEmailsFrom), nameof(TYPE.Settings_General_DateRange))]
        [ReportingLayout("Migrate Email From", "Date Ranges", 107)]
        [GlobalSetting]
        public DateTime EmailFromDate { get => _mailFromDate; set => _mailFromDate = value; }

        [MigrationReadiness(nameof(TYPE.Settings_MigrateChatsFrom), nameof(TYPE.Settings_General_DateRange))]
        [ReportingLayout("Migrate Chat Messages From", "Date Ranges", 114)]
        [GlobalSetting]
        public DateTime ChatMessagesFromDate { get; set; }

        [MigrationReadiness(nameof(TYPE.Settings_MigrateAppointmentsFrom), nameof(TYPE.Settings_General_DateRange))]
        [ReportingLayout("Migrate Appointments/Tasks From", "Date Ranges", 110)]
        [GlobalSetting]
        public DateTime AppointmentsFromDate { get => _calendarFromDate; set => _calendarFromDate = value; }

        [MigrationReadiness(nameof(TYPE.Settings_MigrateFilesFrom), nameof(TYPE.Settings_General_DateRange))]
        [ReportingLayout("Migrate Files From", "Date Ranges", 112)]
        [GlobalSetting]
        public DateTime DocumentsFromDate { get => _documentFromDate; set => _documentFromDate = value; }

        [MigrationReadiness(nameof(TYPE.Settings_MigrateEmailsTo), nameof(TYPE.Settings_General_DateRange))]
        [ReportingLayout("Migrate Email To", "Date Ranges", 109)]
        [GlobalSetting]
        public DateTime EmailToDate { get => _mailToDate; set => _mailToDate = value; }

        [MigrationReadiness(nameof(TYPE.Settings_MigrateChatsTo), nameof(TYPE.Settings_General_DateRange))]
        [ReportingLayout("Migrate Chat Messages To", "Date Ranges", 115)]
        [GlobalSetting]
        public DateTime ChatMessagesToDate { get; set; }

        [MigrationReadiness(nameof(TYPE.Settings_MigrateAppointmentsTo), nameof(TYPE.Settings_General_DateRange))]
        [ReportingLayout("Migrate Appointments/Tasks To", "Date Ranges", 111)]
        [GlobalSetting]
        public DateTime AppointmentsToDate { get => _calendarToDate; set => _calendarToDate = value; }

        [MigrationReadiness(nameof(TYPE.Settings_MigrateFilesTo), nameof(TYPE.Settings_General_DateRange))]
        [ReportingLayout("Migrate Files To", "Date Ranges", 113)]
        [GlobalSetting]
        public DateTime DocumentsToDate { get => _documentToDate; set => _documentToDate = value; }
        #endregion

        #region ReSyncAdditional

        /// <summary>
        /// Google Apps destination option, reported with order 208 under Destination Platform
        /// Migration Settings.
        /// </summary>
        [MigrationReadiness(nameof(TYPE.Settings_ExplodeLabels), nameof(TYPE.Settings_Prefix_Email))]
        [ReportingLayout("Explode Message Labels", "Destination Platform Migration Settings", 208)]
        [GlobalSetting()]
        [GoogleApps()]
        public bool ExplodeLabels { get; set; }
        #endregion

    }
}
