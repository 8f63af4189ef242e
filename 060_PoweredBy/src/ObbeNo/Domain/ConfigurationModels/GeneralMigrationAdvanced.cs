/*
 * Two configuration models that hold advanced migration settings and export account settings as
 * plain auto-properties, with no logic of their own. Most properties carry a ConfigurationMap
 * attribute whose string names a stored key, and that string often differs from the property name,
 * so the key, not the property name, ties a value to storage. Neither constructor sets anything,
 * so every property starts at its C# default: null for strings and lists, zero for numbers, false
 * for bools, and the zero member of each enum. Several settings come as a bool switch paired with
 * a sibling that holds its value.
 */
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// Groups proxy, storage, tracing, threading, calendar, contact, domain replacement, folder,
    /// attachment, reporting and document settings in one flat class. Renaming a property leaves
    /// its key unchanged; editing an attribute string changes which stored key feeds it.
    /// </summary>
    public class GeneralMigrationAdvanced
    {
        public GeneralMigrationAdvanced()
        {
        }

        /// <summary>
        /// The key and property names differ here: DefaultProxy feeds ProxyType.
        /// </summary>
        [ConfigurationMap("DefaultProxy")]
        public ProxyType ProxyType { get; set; }

        /// <summary>
        /// Address, Username and Password map to keys carrying a Proxy prefix that the property
        /// names drop.
        /// </summary>
        [ConfigurationMap("ProxyAddress")]
        public string Address { get; set; }

        [ConfigurationMap("ProxyUserName")]
        public string Username { get; set; }

        [ConfigurationMap("ProxyPassword")]
        public string Password { get; set; }

        /// <summary>
        /// StorageLocation and StorageLocationFolder are kept separately; nothing here checks that
        /// a folder is set when the location needs one.
        /// </summary>
        [ConfigurationMap("StorageLocation")]
        public StorageLocation StorageLocation { get; set; }

        [ConfigurationMap("StorageLocationFolder")]
        public string StorageLocationFolder { get; set; }

        [ConfigurationMap("AutoCancelPeriod")]
        public TimePeriod AutoCancelPeriod { get; set; }

        [ConfigurationMap("TraceLevel")]
        public DebugLevel TraceLevel { get; set; }

        /// <summary>
        /// Key MaxUserThreads; no range is enforced, so zero or a negative value is stored as
        /// given.
        /// </summary>
        [ConfigurationMap("MaxUserThreads")]
        public int MaximumUserThreads { get; set; }

        [ConfigurationMap("MemoryUsageCheck")]
        public bool MemoryUsageCheck { get; set; }

        /// <summary>
        /// The value is a whole number of megabytes by its name, so 512 means 512 MB, not bytes.
        /// </summary>
        [ConfigurationMap("MemoryUsageMinimumAvailableMemoryInMBytes")]
        public int MemoryUsageMinimumAvailableMemoryInMBytes { get; set; }

        [ConfigurationMap("ValidateSSLCertificates")]
        public bool ValidateSslCertificates { get; set; }

        [ConfigurationMap("MigrateAllCalendars")]
        public bool AllCalendars { get; set; }

        [ConfigurationMap("AppointmentSubjectTag")]
        public string AppointmentSubjectTag { get; set; }

        /// <summary>
        /// A switch paired with CommonIdPrefixValue below; both keys share the
        /// AppointmentCommonUidPrefix stem, and the value string is held whether or not the switch
        /// is on.
        /// </summary>
        [ConfigurationMap("AppointmentCommonUidPrefix")]
        public bool PrefixCommonId { get; set; }

        [ConfigurationMap("AppointmentCommonUidPrefixValue")]
        public string CommonIdPrefixValue { get; set; }

        [ConfigurationMap("CreateAddressBookGroups")]
        public bool AddressBookGroups { get; set; }

        [ConfigurationMap("SkipQmmContacts")]
        public bool SkipQmmContacts { get; set; }

        /// <summary>
        /// Key DomainReplacements; the list is null until assigned because the constructor does not
        /// create it.
        /// </summary>
        [ConfigurationMap("DomainReplacements")]
        public List<NameValueStringPair> AddressDomainReplacements { get; set; }

        [ConfigurationMap("NonMatchedAddressReplacementBehaviour")]
        public NonMatchedAddressReplacementBehaviour NonMatchedAddressReplacementBehaviour { get; set; }
        
        /// <summary>
        /// Key DomainReplacementsFile lands on a property named AddressReplacements; it is a single
        /// string, unlike the pair list above.
        /// </summary>
        [ConfigurationMap("DomainReplacementsFile")]
        public string AddressReplacements { get; set; }

        /// <summary>
        /// The DomainReplacement keys land on short property names (Email, Appointments, Contacts,
        /// Users, Tasks, Sites), so search for the key string when tracing one of them.
        /// </summary>
        [ConfigurationMap("DomainReplacementEmail")]
        public bool Email { get; set; }

        [ConfigurationMap("DomainReplacementAppointment")]
        public bool Appointments { get; set; }

        [ConfigurationMap("DomainReplacementContact")]
        public bool Contacts { get; set; }

        /// <summary>
        /// Sits among the domain replacement flags but maps MigrateCalendarACLs, an unrelated key.
        /// </summary>
        [ConfigurationMap("MigrateCalendarACLs")]
        public bool SharedCalendarInformation { get; set; }

        [ConfigurationMap("DomainReplacementUser")]
        public bool Users { get; set; }

        [ConfigurationMap("DomainReplacementTask")]
        public bool Tasks { get; set; }

        [ConfigurationMap("DomainReplacementSite")]
        public bool Sites { get; set; }

        /// <summary>
        /// IncludedFolders and ExcludedFolders are independent lists; this class does not decide
        /// which wins when a folder is in both.
        /// </summary>
        [ConfigurationMap("IncludedFolders")]
        public List<string> IncludedFolders { get; set; }

        [ConfigurationMap("ExcludedFolders")]
        public List<string> ExcludedFolders { get; set; }

        [ConfigurationMap("MigrateAttachments")]
        public bool MigrateAttachments { get; set; }

        /// <summary>
        /// Key ExcludedAttachmentExtensions; the list is held apart from the MigrateAttachments
        /// switch above.
        /// </summary>
        [ConfigurationMap("ExcludedAttachmentExtensions")]
        public List<string> ExcludeAttachmentsExtension { get; set; }

        [ConfigurationMap("MigrationFolders")]
        public MigrationFolders MigrationFolders { get; set; }

        /// <summary>
        /// The ModifyMessages key feeds ModifyInvalidMessages; LabelModifiedMessages and
        /// MessageLabels below form the matching switch and value.
        /// </summary>
        [ConfigurationMap("ModifyMessages")]
        public bool ModifyInvalidMessages { get; set; }

        [ConfigurationMap("LabelModifiedMessages")]
        public bool LabelModifiedMessages { get; set; }

        [ConfigurationMap("MessageLabels")]
        public string MessageLabels { get; set; }

        [ConfigurationMap("MessageHeadersOnly")]
        public bool MigrateHeadersOnly { get; set; }

        [ConfigurationMap("ArchiveFolderStructure")]
        public bool ArchiveFolderStructure { get; set; }

        [ConfigurationMap("ArchiveFolderStructureName")]
        public string ArchiveFolderStructureName { get; set; }

        [ConfigurationMap("ItemExportDelay")]
        public int ItemExportDelay { get; set; }

        /// <summary>
        /// The RecordAllResults key feeds a property named RecordSuccesses.
        /// </summary>
        [ConfigurationMap("RecordAllResults")]
        public bool RecordSuccesses { get; set; }

        /// <summary>
        /// The ResultReplacements key feeds ErrorReasonModifications, a pair list that stays null
        /// until assigned.
        /// </summary>
        [ConfigurationMap("ResultReplacements")]
        public List<NameValueStringPair> ErrorReasonModifications { get; set; }

        [ConfigurationMap("RecordDocumentIds")]
        public bool RecordDocumentMappings { get; set; }

        [ConfigurationMap("CustomImagePath")]
        public string ImagePath { get; set; }

        [ConfigurationMap("CustomReportTitle")]
        public string ReportTitle { get; set; }

        [ConfigurationMap("ProduceReports")]
        public bool CreateMigrationReport { get; set; }

        [ConfigurationMap("ProduceUserReports")]
        public bool CreateUserReports { get; set; }

        /// <summary>
        /// The properties from here to DocumentsForceRemigrationOver, and the Torletra ones without
        /// an attribute, carry no ConfigurationMap, so no stored key is named for them on this
        /// class. Adding an attribute later ties them to a key.
        /// </summary>
        public bool ReplaceDomainAddresses { get; set; }

        public bool DomainReplacementsFromCsvOnly { get; set; }

        public DocumentMigrationType DocumentsMigrationType { get; set; }

        public DocumentEmailSharingType DocumentEmailSharingType { get; set; }

        public List<string> DocumentsEmailExtensions { get; set; }

        public bool DocumentsModifyMessages { get; set; }

        public bool DocumentsDropAttachments { get; set; }

        public int DocumentsAttachmentsOverSize { get; set; }

        public string OversizedAttachmentsFolder { get; set; }

        public bool DocumentsStripAllWhenOversized { get; set; }

        public int DocumentsThreadCount { get; set; }
        public bool AutoRestartCrashedUsers { get; set; }

        public bool ProduceInProgressCsvReports { get; set; }

        public List<string> DocumentsFolderExtensions { get; set; }
        public List<string> DocumentsFolderExtensionsExclude { get; set; }

        public List<string> DocumentNameIncludePatterns { get; set; }
        public List<string> DocumentNameExcludePatterns { get; set; }

        public bool DocumentsEnableDeltaDriveMigration { get; set; }

        public long DocumentsForceRemigrationOver { get; set; }
        /// <summary>
        /// This property carries its own key although it sits among the unmapped document settings.
        /// </summary>
        [ConfigurationMap("SharePointTopLevelFolder")]
        public string SharePointTopLevelFolder { get; set; }
        
        public DocumentFilterDateType DocumentFilterDate { get; set; }

        public bool TorletraEnabled { get; set; }

        public List<string> TorletraMigrationDomains { get; set; }

        public string TorletraDefaultPolicyOwnerSmtpAddress { get; set; }
        public string TorletraTokenID { get; set; }
        public string TorletraSecret { get; set; }
        public string TorletraOrganizationPublicKey { get; set; }

        /// <summary>
        /// These two Torletra lists are mapped, unlike the Torletra settings above them.
        /// </summary>
        [ConfigurationMap("TorletraIncludeFolders")]
        public List<string> TorletraIncludeFolders { get; set; }
        [ConfigurationMap("TorletraIncludeCategories")]
        public List<string> TorletraIncludeCategories { get; set; }

        /// <summary>
        /// Two interval settings whose unit is not stated here; zero is their default when nothing
        /// is assigned.
        /// </summary>
        [ConfigurationMap("MigrationHistoryInterval")]
        public int MigrationHistoryInterval { get; set; }
        [ConfigurationMap("MigrationPerformanceStatsInterval")]
        public int MigrationPerformanceStatsInterval { get; set; }

        /// <summary>
        /// Two mapped flags that default to false when no value is assigned.
        /// </summary>
        [ConfigurationMap("IsMultipleSourceAllowed")]
        public bool IsMultipleSourceAllowed { get; set; }
        [ConfigurationMap("SendCalendarSharingNotifications")]
        public bool SendCalendarSharingNotifications { get; set; }
    }

    /// <summary>
    /// Export account settings, each mapped to a key with a GoogleExport or ExportGoogle prefix,
    /// with a domain, an admin and a test user name.
    /// </summary>
    public class GoogleAppsExport
    {
        public GoogleAppsExport()
        {
        }

        [ConfigurationMap("GoogleExportDomain")]
        public string DomainName { get; set; }

        [ConfigurationMap("GoogleExportAdminName")]
        public string AdminUsername { get; set; }

        [ConfigurationMap("GoogleExportTestName")]
        public string TestUsername { get; set; }

        /// <summary>
        /// The service account email and the private key path are kept together; the path is a
        /// string only and is not checked to exist.
        /// </summary>
        [ConfigurationMap("ExportGoogleServiceAccountEmail")]
        public string ServiceAccountEmailAddress { get; set; }

        [ConfigurationMap("ExportGoogleCertificatePath")]
        public string PrivateKeyPath { get; set; }
    }

}
