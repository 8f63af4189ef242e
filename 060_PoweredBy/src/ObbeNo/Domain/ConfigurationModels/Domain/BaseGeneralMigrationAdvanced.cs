/*
 * Holds advanced migration settings as private fields, each behind a public property whose getter
 * returns the field and whose setter overwrites it, with no checks, events or derived values. Most
 * properties carry a ConfigurationMap attribute whose key string often differs from the property
 * name; for example, Address is tagged "ProxyAddress". A run of document-related properties and a
 * few others carry no attribute. No member reads another, so there is no call order to respect.
 * Settings that belong together, such as a flag and its value, are stored independently. A fresh
 * instance holds null strings and lists, false flags, zero numbers and the default of every other
 * type until something assigns them.
 */
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    /// <summary>
    /// There is no constructor, so an instance starts from the field initializers and language
    /// defaults below. Any range or consistency rule must be enforced by whatever fills or reads
    /// this object, because the setters accept every value.
    /// </summary>
    public class BaseGeneralMigrationAdvanced
    {
        #region Config

        #region Memory Fields
        /// <summary>
        /// Has no initializer, so it holds the zero value of ProxyType until ProxyType is assigned.
        /// </summary>
        private ProxyType _proxyType;

        /// <summary>
        /// The proxy address, user name and password fields start null, so a reader can tell "never
        /// set" apart from an empty string.
        /// </summary>
        private string _address = null;

        private string _username = null;

        private string _password = null;

        /// <summary>
        /// Initialised with default, which is null if TimePeriod is a class or an all-zero value if
        /// it is a struct; either way it stays so until AutoCancelPeriod is set.
        /// </summary>
        private TimePeriod _autoCancelPeriod = default;

        /// <summary>
        /// Starts at the zero value of DebugLevel, since it has no initializer.
        /// </summary>
        private DebugLevel _traceLevel;

        /// <summary>
        /// The explicit false initializers here and below give the same value as the uninitialised
        /// bool fields; they do not mark a different default.
        /// </summary>
        private bool _traceGoogleWebRequests = false;

        private bool _traceMicrosoftGraphWebRequests = false;

        private bool _centralisedLogging = false;

        /// <summary>
        /// Backs LimitSimultaneousMigrationsForConfig despite the shorter field name. It starts at
        /// 0, which the setter would also accept.
        /// </summary>
        private int _limitSimultaneousMigrations;

        /// <summary>
        /// Starts at 0; the setter stores any int, including zero or negative thread counts.
        /// </summary>
        private int _maximumUserThreads;

        private bool _memoryUsageCheck = false;

        /// <summary>
        /// Starts at 0 and is stored separately from _memoryUsageCheck, so setting one never
        /// changes the other.
        /// </summary>
        private int _memoryUsageMinimumAvailableMemoryInMBytes;

        private bool _validateSslCertificates = false;

        private bool _allCalendars = false;

        private string _appointmentSubjectTag = null;

        private bool _prefixCommonId = false;

        private string _commonIdPrefixValue = null;

        private bool _addressBookGroups = false;

        /// <summary>
        /// Holds the zero value of NonMatchedAddressReplacementBehaviour until set.
        /// </summary>
        private NonMatchedAddressReplacementBehaviour _nonMatchedAddressReplacementBehaviour;

        /// <summary>
        /// Backs AddressReplacements, which is read and written under the "DomainReplacementsFile"
        /// key rather than a key matching its name.
        /// </summary>
        private string _addressReplacements = null;

        /// <summary>
        /// _email, _appointments, _contacts and _users have no initializer, but as bool fields they
        /// still start false, the same as _tasks and _sites.
        /// </summary>
        private bool _email;

        private bool _appointments;

        private bool _contacts;

        private bool _sharedCalendarInformation = false;

        private bool _users;

        private bool _tasks = false;

        private bool _sites = false;

        /// <summary>
        /// Every list field here starts null, not empty, so callers of IncludedFolders,
        /// ExcludedFolders and the other list properties must handle null before enumerating.
        /// </summary>
        private List<string> _includedFolders = null;

        private List<string> _excludedFolders = null;

        private bool _migrateAttachments;

        private List<string> _excludeAttachmentsExtension = null;

        /// <summary>
        /// Initialised with default, which is null for a class type or a zeroed value for a struct
        /// type.
        /// </summary>
        private MigrationFolders _migrationFolders = default;

        private bool _modifyInvalidMessages;

        private bool _labelModifiedMessages = false;

        private string _modifiedMessagesLabel = null;

        private string _messageLabels = null;

        private bool _migrateHeadersOnly = false;

        private bool _archiveFolderStructure = false;

        private string _archiveFolderStructureName = null;

        private bool _migrateDeletedItemsToLitigationHold = false;

        private string _privateChatTopLevelFolderName = null;

        /// <summary>
        /// Starts at 0; the field has no unit attached, and the setter takes any int.
        /// </summary>
        private int _itemExportDelay = 0;

        private bool _recordSuccesses = false;

        /// <summary>
        /// A null list of NameValueStringPair until ErrorReasonModifications is assigned.
        /// </summary>
        private List<NameValueStringPair> _errorReasonModifications = null;

        private bool _recordDocumentMappings = false;

        private bool _includeDocumentMappingsInReport = false;

        private string _imagePath = null;

        private string _reportTitle = null;

        private bool _createMigrationReport;

        private bool _replaceDomainAddresses = false;

        private bool _domainReplacementsFromCsvOnly = false;

        /// <summary>
        /// Both document enum fields start at their enums' zero values, since neither has an
        /// initializer.
        /// </summary>
        private DocumentMigrationType _documentsMigrationType;

        private DocumentEmailSharingType _documentEmailSharingType;

        private List<string> _documentsEmailExtensions = null;

        private bool _documentsModifyMessages = false;

        private bool _documentsDropAttachments = false;

        /// <summary>
        /// Held as an int, so its largest value is 2,147,483,647, while
        /// _documentsForceRemigrationOver below uses long and can go up to
        /// 9,223,372,036,854,775,807.
        /// </summary>
        private int _documentsAttachmentsOverSize = 0;

        private string _oversizedAttachmentsFolder = null;

        private bool _documentsStripAllWhenOversized = false;

        /// <summary>
        /// Starts at 0 until DocumentsThreadCount is set; nothing here substitutes a minimum.
        /// </summary>
        private int _documentsThreadCount;

        /// <summary>
        /// Starts at the zero value of DistributedLockType.
        /// </summary>
        private DistributedLockType _distributedLockType;

        private bool _autoRestartCrashedUsers = false;

        private bool _produceInProgressCsvReports = false;

        private List<string> _documentsFolderExtensions = null;

        private List<string> _documentsFolderExtensionsExclude = null;

        private List<string> _documentNameIncludePatterns = null;

        private List<string> _documentNameExcludePatterns = null;

        private bool _documentsEnableDeltaDriveMigration = false;

        /// <summary>
        /// A long starting at 0; it is the only 64-bit numeric setting in the class.
        /// </summary>
        private long _documentsForceRemigrationOver = 0;

        /// <summary>
        /// Has no initializer, so it is null until SharePointTopLevelFolder is set.
        /// </summary>
        private string _sharePointTopLevelFolder;

        /// <summary>
        /// Starts at the zero value of DocumentFilterDateType.
        /// </summary>
        private DocumentFilterDateType _documentFilterDate;

        /// <summary>
        /// The history and performance-stats intervals both start at 0. Their properties store
        /// whatever int is given.
        /// </summary>
        private int _migrationHistoryInterval = 0;

        private int _migrationPerformanceStatsInterval = 0;

        private bool _isMultipleSourceAllowed = false;

        private bool _sendCalendarSharingNotifications = false;

        private List<NameValueStringPair> _excludeEmailHeaderRegex = null;

        private bool _forceFailedItemsIfAny = false;

        /// <summary>
        /// Has no initializer and starts false, like the explicitly initialised flags around it.
        /// </summary>
        private bool _cacheUsersAndGroups;

        private bool _parallelTypesMigration = false;

        private bool _enableCpuUsageMetrics = false;

        /// <summary>
        /// Starts at 0 and is independent of _enableCpuUsageMetrics; enabling metrics does not set
        /// an interval.
        /// </summary>
        private int _collectCpuUsageInterval;
        #endregion

        #region Properties

        /// <summary>
        /// The attribute key "DefaultProxy" differs from the property name ProxyType, so a search
        /// by property name will not find the configuration key.
        /// </summary>
        [ConfigurationMap("DefaultProxy")]
        public ProxyType ProxyType
        {
            get
            {
                return this._proxyType;
            }
            set
            {
                this._proxyType = value;
            }
        }

        /// <summary>
        /// Address, Username and Password are tagged with keys starting "Proxy" ("ProxyAddress",
        /// "ProxyUserName", "ProxyPassword"), even though the property names drop that prefix.
        /// </summary>
        [ConfigurationMap("ProxyAddress")]
        public string Address
        {
            get
            {
                return this._address;
            }
            set
            {
                this._address = value;
            }
        }

        [ConfigurationMap("ProxyUserName")]
        public string Username
        {
            get
            {
                return this._username;
            }
            set
            {
                this._username = value;
            }
        }

        [ConfigurationMap("ProxyPassword")]
        public string Password
        {
            // Returns the password string exactly as last assigned; the class applies no
            // transformation on get or set.
            get
            {
                return this._password;
            }
            set
            {
                this._password = value;
            }
        }

        /// <summary>
        /// The setter replaces the whole TimePeriod value; there is no partial update of it here.
        /// </summary>
        [ConfigurationMap("AutoCancelPeriod")]
        public TimePeriod AutoCancelPeriod
        {
            get
            {
                return this._autoCancelPeriod;
            }
            set
            {
                this._autoCancelPeriod = value;
            }
        }

        /// <summary>
        /// Tagged "TraceLevel", matching the property name. The property's type is DebugLevel, not
        /// a trace-specific enum.
        /// </summary>
        [ConfigurationMap("TraceLevel")]
        public DebugLevel TraceLevel
        {
            get
            {
                return this._traceLevel;
            }
            set
            {
                this._traceLevel = value;
            }
        }

        /// <summary>
        /// The Google and Microsoft Graph request-tracing flags are separate fields, so each can be
        /// on while the other is off.
        /// </summary>
        [ConfigurationMap("TraceGoogleWebRequests")]
        public bool TraceGoogleWebRequests
        {
            get
            {
                return this._traceGoogleWebRequests;
            }

            set
            {
                this._traceGoogleWebRequests = value;
            }
        }

        [ConfigurationMap("TraceMicrosoftGraphWebRequests")]
        public bool TraceMicrosoftGraphWebRequests
        {
            get
            {
                return this._traceMicrosoftGraphWebRequests;
            }

            set
            {
                this._traceMicrosoftGraphWebRequests = value;
            }
        }

        [ConfigurationMap("CentralisedLogging")]
        public bool CentralisedLogging
        {
            get
            {
                return this._centralisedLogging;
            }
            set
            {
                this._centralisedLogging = value;
            }
        }

        /// <summary>
        /// The key matches the property name, including the "ForConfig" suffix, while the backing
        /// field omits it.
        /// </summary>
        [ConfigurationMap("LimitSimultaneousMigrationsForConfig")]
        public int LimitSimultaneousMigrationsForConfig
        {
            get
            {
                return this._limitSimultaneousMigrations;
            }
            set
            {
                this._limitSimultaneousMigrations = value;
            }
        }

        /// <summary>
        /// The key is the abbreviated "MaxUserThreads", not the property name MaximumUserThreads.
        /// </summary>
        [ConfigurationMap("MaxUserThreads")]
        public int MaximumUserThreads
        {
            get
            {
                return this._maximumUserThreads;
            }
            set
            {
                this._maximumUserThreads = value;
            }
        }

        /// <summary>
        /// This flag and MemoryUsageMinimumAvailableMemoryInMBytes are set independently; giving a
        /// threshold does not turn this flag on.
        /// </summary>
        [ConfigurationMap("MemoryUsageCheck")]
        public bool MemoryUsageCheck
        {
            get
            {
                return this._memoryUsageCheck;
            }
            set
            {
                this._memoryUsageCheck = value;
            }
        }

        [ConfigurationMap("MemoryUsageMinimumAvailableMemoryInMBytes")]
        public int MemoryUsageMinimumAvailableMemoryInMBytes
        {
            get
            {
                return this._memoryUsageMinimumAvailableMemoryInMBytes;
            }
            set
            {
                this._memoryUsageMinimumAvailableMemoryInMBytes = value;
            }
        }

        /// <summary>
        /// The key is spelled "ValidateSSLCertificates" with upper-case SSL, unlike the property's
        /// "Ssl".
        /// </summary>
        [ConfigurationMap("ValidateSSLCertificates")]
        public bool ValidateSslCertificates
        {
            get
            {
                return this._validateSslCertificates;
            }
            set
            {
                this._validateSslCertificates = value;
            }
        }

        /// <summary>
        /// Tagged "MigrateAllCalendars", while the property is named only AllCalendars.
        /// </summary>
        [ConfigurationMap("MigrateAllCalendars")]
        public bool AllCalendars
        {
            get
            {
                return this._allCalendars;
            }
            set
            {
                this._allCalendars = value;
            }
        }


        [ConfigurationMap("AppointmentSubjectTag")]
        public string AppointmentSubjectTag
        {
            get
            {
                return this._appointmentSubjectTag;
            }
            set
            {
                this._appointmentSubjectTag = value;
            }
        }

        /// <summary>
        /// Both this flag and CommonIdPrefixValue use keys containing "CommonUid", while the
        /// properties say "CommonId". The prefix string is kept even when this flag is false.
        /// </summary>
        [ConfigurationMap("AppointmentCommonUidPrefix")]
        public bool PrefixCommonId
        {
            get
            {
                return this._prefixCommonId;
            }
            set
            {
                this._prefixCommonId = value;
            }
        }

        [ConfigurationMap("AppointmentCommonUidPrefixValue")]
        public string CommonIdPrefixValue
        {
            get
            {
                return this._commonIdPrefixValue;
            }
            set
            {
                this._commonIdPrefixValue = value;
            }
        }

        /// <summary>
        /// Tagged "CreateAddressBookGroups", longer than the property name AddressBookGroups.
        /// </summary>
        [ConfigurationMap("CreateAddressBookGroups")]
        public bool AddressBookGroups
        {
            get
            {
                return this._addressBookGroups;
            }

            set
            {
                this._addressBookGroups = value;
            }
        }

        [ConfigurationMap("NonMatchedAddressReplacementBehaviour")]
        public NonMatchedAddressReplacementBehaviour NonMatchedAddressReplacementBehaviour
        {
            get
            {
                return this._nonMatchedAddressReplacementBehaviour;
            }
            set
            {
                this._nonMatchedAddressReplacementBehaviour = value;
            }
        }

        /// <summary>
        /// A string under the key "DomainReplacementsFile", exposed under the name
        /// AddressReplacements; it starts null.
        /// </summary>
        [ConfigurationMap("DomainReplacementsFile")]
        public string AddressReplacements
        {
            get
            {
                return this._addressReplacements;
            }
            set
            {
                this._addressReplacements = value;
            }
        }

        /// <summary>
        /// This flag and the Appointments, Contacts, Users, Tasks and Sites flags below all use
        /// keys starting "DomainReplacement". Each is stored in its own field with no link between
        /// them.
        /// </summary>
        [ConfigurationMap("DomainReplacementEmail")]
        // Replace ALL email addresses in migration.
        public bool Email
        {
            get
            {
                return this._email;
            }
            set
            {
                this._email = value;
            }
        }

        [ConfigurationMap("DomainReplacementAppointment")]
        // Replace ALL appointments in migration.
        public bool Appointments
        {
            get
            {
                return this._appointments;
            }
            set
            {
                this._appointments = value;
            }
        }

        [ConfigurationMap("DomainReplacementContact")]
        // Replace ALL contacts in migration.
        public bool Contacts
        {
            get
            {
                return this._contacts;
            }
            set
            {
                this._contacts = value;
            }
        }

        /// <summary>
        /// The key is "MigrateCalendarACLs", not a name matching SharedCalendarInformation.
        /// </summary>
        [ConfigurationMap("MigrateCalendarACLs")]
        public bool SharedCalendarInformation
        {
            get
            {
                return this._sharedCalendarInformation;
            }
            set
            {
                this._sharedCalendarInformation = value;
            }
        }

        [ConfigurationMap("DomainReplacementUser")]
        // Replace ALL Users in migration.
        public bool Users
        {
            get
            {
                return this._users;
            }
            set
            {
                this._users = value;
            }
        }

        [ConfigurationMap("DomainReplacementTask")]
        // Replace ALL task records in migration.
        public bool Tasks
        {
            get
            {
                return this._tasks;
            }
            set
            {
                this._tasks = value;
            }
        }

        [ConfigurationMap("DomainReplacementSite")]
        // Replace ALL site records in migration.
        public bool Sites
        {
            get
            {
                return this._sites;
            }
            set
            {
                this._sites = value;
            }
        }

        /// <summary>
        /// The setter stores the caller's list reference directly, so later changes the caller
        /// makes to that list show through this property.
        /// </summary>
        [ConfigurationMap("IncludedFolders")]
        public List<string> IncludedFolders
        {
            get
            {
                return this._includedFolders;
            }
            set
            {
                this._includedFolders = value;
            }
        }

        [ConfigurationMap("ExcludedFolders")]
        public List<string> ExcludedFolders
        {
            get
            {
                return this._excludedFolders;
            }
            set
            {
                this._excludedFolders = value;
            }
        }

        [ConfigurationMap("MigrateAttachments")]
        public bool MigrateAttachments
        {
            get
            {
                return this._migrateAttachments;
            }
            set
            {
                this._migrateAttachments = value;
            }
        }

        /// <summary>
        /// The compact one-line accessors here and for MigrationFolders behave the same as the
        /// expanded ones elsewhere.
        /// </summary>
        [ConfigurationMap("ExcludedAttachmentExtensions")]
        public List<string> ExcludeAttachmentsExtension
        {
            get { return _excludeAttachmentsExtension; }
            set { _excludeAttachmentsExtension = value; }
        }

        [ConfigurationMap("MigrationFolders")]
        public MigrationFolders MigrationFolders
        {
            get { return _migrationFolders; }
            set { _migrationFolders = value; }
        }

        /// <summary>
        /// Tagged "ModifyMessages"; the property name adds "Invalid", which the key does not carry.
        /// </summary>
        [ConfigurationMap("ModifyMessages")]
        public bool ModifyInvalidMessages
        {
            get
            {
                return this._modifyInvalidMessages;
            }
            set
            {
                this._modifyInvalidMessages = value;
            }
        }

        /// <summary>
        /// The flag and ModifiedMessagesLabel are stored separately, so a label can be set while
        /// labelling stays off.
        /// </summary>
        [ConfigurationMap("LabelModifiedMessages")]
        public bool LabelModifiedMessages
        {
            get
            {
                return this._labelModifiedMessages;
            }
            set
            {
                this._labelModifiedMessages = value;
            }
        }

        [ConfigurationMap("ModifiedMessagesLabel")]
        public string ModifiedMessagesLabel
        {
            get
            {
                return this._modifiedMessagesLabel;
            }
            set
            {
                this._modifiedMessagesLabel = value;
            }
        }

        [ConfigurationMap("MessageLabels")]
        public string MessageLabels
        {
            get
            {
                return this._messageLabels;
            }
            set
            {
                this._messageLabels = value;
            }
        }

        /// <summary>
        /// The key "MessageHeadersOnly" differs in word order from the property MigrateHeadersOnly.
        /// </summary>
        [ConfigurationMap("MessageHeadersOnly")]
        public bool MigrateHeadersOnly
        {
            get
            {
                return this._migrateHeadersOnly;
            }
            set
            {
                this._migrateHeadersOnly = value;
            }
        }

        [ConfigurationMap("ArchiveFolderStructure")]
        public bool ArchiveFolderStructure
        {
            get
            {
                return this._archiveFolderStructure;
            }
            set
            {
                this._archiveFolderStructure = value;
            }
        }

        /// <summary>
        /// Starts null and is stored regardless of whether ArchiveFolderStructure is true.
        /// </summary>
        [ConfigurationMap("ArchiveFolderStructureName")]
        public string ArchiveFolderStructureName
        {
            get
            {
                return this._archiveFolderStructureName;
            }
            set
            {
                this._archiveFolderStructureName = value;
            }
        }

        [ConfigurationMap("MigrateDeletedItemsToLitigationHold")]
        public bool MigrateDeletedItemsToLitigationHold
        {
            get
            {
                return this._migrateDeletedItemsToLitigationHold;
            }
            set
            {
                this._migrateDeletedItemsToLitigationHold = value;
            }
        }

        [ConfigurationMap("PrivateChatTopLevelFolderName")]
        public string PrivateChatTopLevelFolderName
        {
            get
            {
                return this._privateChatTopLevelFolderName;
            }
            set
            {
                this._privateChatTopLevelFolderName = value;
            }
        }

        /// <summary>
        /// Tagged "ItemExportDelay"; the value starts at 0 and carries no unit here.
        /// </summary>
        [ConfigurationMap("ItemExportDelay")]
        public int ItemExportDelay
        {
            get
            {
                return this._itemExportDelay;
            }

            set
            {
                this._itemExportDelay = value;
            }
        }

        /// <summary>
        /// The key "RecordAllResults" differs from the property name RecordSuccesses.
        /// </summary>
        [ConfigurationMap("RecordAllResults")]
        public bool RecordSuccesses
        {
            get
            {
                return this._recordSuccesses;
            }

            set
            {
                this._recordSuccesses = value;
            }
        }

        /// <summary>
        /// The key "ResultReplacements" differs from the property name ErrorReasonModifications.
        /// The list of pairs starts null.
        /// </summary>
        [ConfigurationMap("ResultReplacements")]
        public List<NameValueStringPair> ErrorReasonModifications
        {
            get
            {
                return this._errorReasonModifications;
            }

            set
            {
                this._errorReasonModifications = value;
            }
        }

        /// <summary>
        /// Tagged "RecordDocumentIds". IncludeDocumentMappingsInReport below is a separate flag
        /// that this setter does not touch.
        /// </summary>
        [ConfigurationMap("RecordDocumentIds")]
        public bool RecordDocumentMappings
        {
            get
            {
                return this._recordDocumentMappings;
            }

            set
            {
                this._recordDocumentMappings = value;
            }
        }

        [ConfigurationMap("IncludeDocumentMappingsInReport")]
        public bool IncludeDocumentMappingsInReport
        {
            get
            {
                return this._includeDocumentMappingsInReport;
            }

            set
            {
                this._includeDocumentMappingsInReport = value;
            }
        }

        /// <summary>
        /// ImagePath and ReportTitle use keys with a "Custom" prefix ("CustomImagePath",
        /// "CustomReportTitle").
        /// </summary>
        [ConfigurationMap("CustomImagePath")]
        public string ImagePath
        {
            get
            {
                return this._imagePath;
            }

            set
            {
                this._imagePath = value;
            }
        }

        [ConfigurationMap("CustomReportTitle")]
        public string ReportTitle
        {
            get
            {
                return this._reportTitle;
            }

            set
            {
                this._reportTitle = value;
            }
        }

        /// <summary>
        /// The key is "ProduceReports", not the property name CreateMigrationReport.
        /// </summary>
        [ConfigurationMap("ProduceReports")]
        public bool CreateMigrationReport
        {
            get
            {
                return this._createMigrationReport;
            }

            set
            {
                this._createMigrationReport = value;
            }
        }

        /// <summary>
        /// From here through DocumentsForceRemigrationOver the properties carry no ConfigurationMap
        /// attribute, unlike most of those above.
        /// </summary>
        public bool ReplaceDomainAddresses
        {
            get
            {
                return this._replaceDomainAddresses;
            }
            set
            {
                this._replaceDomainAddresses = value;
            }
        }

        public bool DomainReplacementsFromCsvOnly
        {
            get
            {
                return this._domainReplacementsFromCsvOnly;
            }
            set
            {
                this._domainReplacementsFromCsvOnly = value;
            }
        }

        /// <summary>
        /// Reads and writes the field without "this."; the behaviour is the same as in the other
        /// accessors.
        /// </summary>
        public DocumentMigrationType DocumentsMigrationType
        {
            get
            {
                return _documentsMigrationType;
            }

            set
            {
                _documentsMigrationType = value;
            }
        }

        public DocumentEmailSharingType DocumentEmailSharingType
        {
            get
            {
                return this._documentEmailSharingType;
            }

            set
            {
                this._documentEmailSharingType = value;
            }
        }

        /// <summary>
        /// Starts null, like the other document list properties below.
        /// </summary>
        public List<string> DocumentsEmailExtensions
        {
            get
            {
                return this._documentsEmailExtensions;
            }

            set
            {
                this._documentsEmailExtensions = value;
            }
        }

        public bool DocumentsModifyMessages
        {
            get
            {
                return this._documentsModifyMessages;
            }
            set
            {
                this._documentsModifyMessages = value;
            }
        }

        public bool DocumentsDropAttachments
        {
            get
            {
                return this._documentsDropAttachments;
            }

            set
            {
                this._documentsDropAttachments = value;
            }
        }

        /// <summary>
        /// Stores any int, including 0, which is the starting value, and negatives.
        /// </summary>
        public int DocumentsAttachmentsOverSize
        {
            get
            {
                return this._documentsAttachmentsOverSize;
            }

            set
            {
                this._documentsAttachmentsOverSize = value;
            }
        }

        /// <summary>
        /// Starts null and is stored independently of DocumentsDropAttachments and
        /// DocumentsStripAllWhenOversized.
        /// </summary>
        public string OversizedAttachmentsFolder
        {
            get
            {
                return this._oversizedAttachmentsFolder;
            }
            set
            {
                this._oversizedAttachmentsFolder = value;
            }
        }

        public bool DocumentsStripAllWhenOversized
        {
            get
            {
                return this._documentsStripAllWhenOversized;
            }

            set
            {
                this._documentsStripAllWhenOversized = value;
            }
        }

        /// <summary>
        /// Returns 0 until set.
        /// </summary>
        public int DocumentsThreadCount
        {
            get
            {
                return this._documentsThreadCount;
            }

            set
            {
                this._documentsThreadCount = value;
            }
        }

        public DistributedLockType DistributedLockType
        {
            get
            {
                return this._distributedLockType;
            }

            set
            {
                this._distributedLockType = value;
            }
        }

        public bool AutoRestartCrashedUsers
        {
            get
            {
                return this._autoRestartCrashedUsers;
            }

            set
            {
                this._autoRestartCrashedUsers = value;
            }
        }

        public bool ProduceInProgressCsvReports
        {
            get
            {
                return this._produceInProgressCsvReports;
            }

            set
            {
                this._produceInProgressCsvReports = value;
            }
        }

        /// <summary>
        /// The include and exclude extension lists are separate fields, and each starts null.
        /// </summary>
        public List<string> DocumentsFolderExtensions
        {
            get
            {
                return this._documentsFolderExtensions;
            }

            set
            {
                this._documentsFolderExtensions = value;
            }
        }

        public List<string> DocumentsFolderExtensionsExclude
        {
            get
            {
                return this._documentsFolderExtensionsExclude;
            }

            set
            {
                this._documentsFolderExtensionsExclude = value;
            }
        }

        /// <summary>
        /// The name include and exclude pattern lists are plain string lists; nothing here parses
        /// or checks them.
        /// </summary>
        public List<string> DocumentNameIncludePatterns
        {
            get
            {
                return this._documentNameIncludePatterns;
            }

            set
            {
                this._documentNameIncludePatterns = value;
            }
        }

        public List<string> DocumentNameExcludePatterns
        {
            get
            {
                return this._documentNameExcludePatterns;
            }

            set
            {
                this._documentNameExcludePatterns = value;
            }
        }

        public bool DocumentsEnableDeltaDriveMigration
        {
            get
            {
                return this._documentsEnableDeltaDriveMigration;
            }

            set
            {
                this._documentsEnableDeltaDriveMigration = value;
            }
        }

        /// <summary>
        /// A long property, so values beyond the int range are kept without overflow.
        /// </summary>
        public long DocumentsForceRemigrationOver
        {
            get
            {
                return this._documentsForceRemigrationOver;
            }

            set
            {
                this._documentsForceRemigrationOver = value;
            }
        }

        /// <summary>
        /// Carries a ConfigurationMap attribute again, after the run of unmapped document
        /// properties.
        /// </summary>
        [ConfigurationMap("SharePointTopLevelFolder")]
        public string SharePointTopLevelFolder
        {
            get
            {
                return _sharePointTopLevelFolder;
            }

            set
            {
                _sharePointTopLevelFolder = value;
            }
        }

        /// <summary>
        /// Carries no ConfigurationMap attribute and returns the enum's zero value until set.
        /// </summary>
        public DocumentFilterDateType DocumentFilterDate
        {
            get { return _documentFilterDate; }
            set { _documentFilterDate = value; }
        }

        /// <summary>
        /// MigrationHistoryInterval and MigrationPerformanceStatsInterval are mapped under keys
        /// matching their names, and each starts at 0.
        /// </summary>
        [ConfigurationMap("MigrationHistoryInterval")]
        public int MigrationHistoryInterval
        {
            get
            {
                return this._migrationHistoryInterval;
            }

            set
            {
                this._migrationHistoryInterval = value;
            }
        }

        [ConfigurationMap("MigrationPerformanceStatsInterval")]
        public int MigrationPerformanceStatsInterval
        {
            get
            {
                return this._migrationPerformanceStatsInterval;
            }

            set
            {
                this._migrationPerformanceStatsInterval = value;
            }
        }

        /// <summary>
        /// Enable/Disable whether the configuration is valid for multiple source targets.
        /// </summary>
        [ConfigurationMap("IsMultipleSourceAllowed")]
        public bool IsMultipleSourceAllowed
        {
            // Returns false until set, since the field is initialised to false.
            get
            {
                return this._isMultipleSourceAllowed;
            }

            set
            {
                this._isMultipleSourceAllowed = value;
            }
        }

        /// <summary>
        /// Tagged with a key matching its name; it is independent of SharedCalendarInformation.
        /// </summary>
        [ConfigurationMap("SendCalendarSharingNotifications")]
        public bool SendCalendarSharingNotifications
        {
            get
            {
                return this._sendCalendarSharingNotifications;
            }

            set
            {
                this._sendCalendarSharingNotifications = value;
            }
        }

        /// <summary>
        /// Exclude Email While upload on Target based on Header Lists.
        /// </summary>
        public List<NameValueStringPair> ExcludeEmailHeaderRegex
        {
            // Carries no ConfigurationMap attribute, and the list it returns is null until
            // assigned.
            get
            {
                return _excludeEmailHeaderRegex;
            }

            set
            {
                _excludeEmailHeaderRegex = value;
            }
        }

        /// <summary>
        /// ForceFailedItemsIfAny and CacheUsersAndGroups carry no ConfigurationMap attribute, and
        /// both start false.
        /// </summary>
        public bool ForceFailedItemsIfAny
        {
            get { return _forceFailedItemsIfAny; }
            set { _forceFailedItemsIfAny = value; }
        }

        public bool CacheUsersAndGroups
        {
            get { return _cacheUsersAndGroups; }
            set { _cacheUsersAndGroups = value; }
        }

        /// <summary>
        /// Tagged "ParallelTypesMigration"; it starts false.
        /// </summary>
        [ConfigurationMap("ParallelTypesMigration")]
        public bool ParallelTypesMigration
        {
            get
            {
                return this._parallelTypesMigration;
            }

            set
            {
                this._parallelTypesMigration = value;
            }
        }

        /// <summary>
        /// This flag and CollectCpuUsageInterval are independent, so enabling metrics leaves the
        /// interval at 0 unless it is also set.
        /// </summary>
        [ConfigurationMap("EnableCpuUsageMetrics")]
        public bool EnableCpuUsageMetrics
        {
            get
            {
                return this._enableCpuUsageMetrics;
            }

            set
            {
                this._enableCpuUsageMetrics = value;
            }
        }

        /// <summary>
        /// Mapped under a key matching its name; the setter accepts any int, including 0 and
        /// negatives.
        /// </summary>
        [ConfigurationMap("CollectCpuUsageInterval")]
        public int CollectCpuUsageInterval
        {
            get
            {
                return this._collectCpuUsageInterval;
            }

            set
            {
                this._collectCpuUsageInterval = value;
            }
        }

        #endregion Properties

        #endregion Config
    }
}
