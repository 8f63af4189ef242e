/*
 * Holds the advanced migration settings edited on the web configuration pages as a flat set of
 * auto-properties with no logic of its own. Every property carries a LocalizationAttribute with
 * two resource keys, a name key ending in _Name and a description key ending in _Description,
 * which code elsewhere turns into a label and help text. Only three integer settings also carry
 * validation attributes, and Address carries a regular expression. Properties are independent:
 * there is no shared state, no required order of assignment, and nothing here links a switch to
 * the values it governs, so a fresh instance has null strings and lists, false flags and zero
 * numbers.
 */
using System.Collections.Generic;
using PoweredBy.Localization.Attributes;
using mireza.Common;
using mireza.Migration.Core;

namespace PoweredBy.Web.Models.Configuration
{
    /// <summary>
    /// There is no constructor and no initializer, so every setting starts at its type's default.
    /// The List properties stay null until a caller or model binder assigns them, so code that
    /// reads them should allow for null as well as for an empty list.
    /// </summary>
    public class GeneralMigrationAdvancedModel
    {
        /// <summary>
        /// The first key labels the setting and the second describes it. Keys are plain strings, so
        /// a key that is missing from the resources is not caught when this class compiles.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ProxyType_Name", "Configuration.GeneralMigrationAdvanced_ProxyType_Description")]
        public ProxyType ProxyType { get; set; }

        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Address_Name","Configuration.GeneralMigrationAdvanced_Address_Description")]
        [LocalizedRegularExpressionAttribute(@"(?:http|https):\/\/(?:[a-z0-9\-\.]+)(?::[0-9]+)")]
        public string Address { get; set; }
        /// <summary>
        /// Username and Password are plain strings with no validation attributes, and nothing in
        /// this class requires them for any ProxyType value.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Username_Name","Configuration.GeneralMigrationAdvanced_Username_Description")]
        public string Username { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Password_Name","Configuration.GeneralMigrationAdvanced_Password_Description")]
        public string Password { get; set; }

        /// <summary>
        /// StorageLocation selects a kind of location, and StorageLocationFolder below is a free
        /// string with no format or existence check here.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_StorageLocation_Name", "Configuration.GeneralMigrationAdvanced_StorageLocation_Description")]
        public StorageLocation StorageLocation { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_StorageLocationFolder_Name", "Configuration.GeneralMigrationAdvanced_StorageLocationFolder_Description")]
        public string StorageLocationFolder { get; set; }

        /// <summary>
        /// TimePeriod comes from the common library namespace imported above. This class only holds
        /// the value.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_AutoCancelPeriod_Name","Configuration.GeneralMigrationAdvanced_AutoCancelPeriod_Description")]
        public TimePeriod AutoCancelPeriod { get; set; }

        /// <summary>
        /// TraceLevel is typed as DebugLevel, so the property name and its type name differ. The
        /// localization keys follow the property name.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_TraceLevel_Name", "Configuration.GeneralMigrationAdvanced_TraceLevel_Description")]
        public DebugLevel TraceLevel { get; set; }
        /// <summary>
        /// This is one of only three properties with LocalizedRequired, IntegerOnly and
        /// LocalizedRange. LocalizedRange takes no arguments here, so whatever bounds it enforces
        /// are not written in this class.
        /// </summary>
        [LocalizedRequired, IntegerOnly, LocalizedRange]
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MaximumUserThreads_Name", "Configuration.GeneralMigrationAdvanced_MaximumUserThreads_Description")]
        public int MaximumUserThreads { get; set; }
        /// <summary>
        /// MemoryUsageCheck is a plain flag. The threshold below keeps its own validation
        /// attributes whatever this flag holds, because nothing here makes them conditional.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MemoryUsageCheck_Name", "Configuration.GeneralMigrationAdvanced_MemoryUsageCheck_Description")]
        public bool MemoryUsageCheck { get; set; }
        /// <summary>
        /// The MBytes suffix in the name is the only statement of unit. The same three validation
        /// attributes as MaximumUserThreads apply, in a different order, and the order of
        /// attributes in the list makes no difference to which ones are present.
        /// </summary>
        [IntegerOnly, LocalizedRange, LocalizedRequired]
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MemoryUsageMinimumAvailableMemoryInMBytes_Name", "Configuration.GeneralMigrationAdvanced_MemoryUsageMinimumAvailableMemoryInMBytes_Description")]
        public int MemoryUsageMinimumAvailableMemoryInMBytes { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ValidateSslCertificates_Name","Configuration.GeneralMigrationAdvanced_ValidateSslCertificates_Description")]
        public bool ValidateSslCertificates { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_AllCalendars_Name","Configuration.GeneralMigrationAdvanced_AllCalendars_Description")]
        public bool AllCalendars { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_SharedCalendarInformation_Name","Configuration.GeneralMigrationAdvanced_SharedCalendarInformation_Description")]
        public bool SharedCalendarInformation { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_AppointmentSubjectTag_Name","Configuration.GeneralMigrationAdvanced_AppointmentSubjectTag_Description")]
        public string AppointmentSubjectTag { get; set; }
        /// <summary>
        /// PrefixCommonId is a switch and CommonIdPrefixValue is the text next to it. The two are
        /// separate properties, and this class does not check that the value is set when the switch
        /// is on.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_PrefixCommonId_Name", "Configuration.GeneralMigrationAdvanced_PrefixCommonId_Description")]
        public bool PrefixCommonId { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_CommonIdPrefixValue_Name", "Configuration.GeneralMigrationAdvanced_CommonIdPrefixValue_Description")]
        public string CommonIdPrefixValue { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_AddressBookGroups_Name", "Configuration.GeneralMigrationAdvanced_AddressBookGroups_Description")]
        public bool AddressBookGroups { get; set; }
        /// <summary>
        /// Domain replacements are a list of NameValueStringPair items, while AddressReplacements
        /// below is a single string. Any parsing of that string into pairs or lines happens outside
        /// this class.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_AddressDomainReplacements_Name","Configuration.GeneralMigrationAdvanced_AddressDomainReplacements_Description")]
        public List<NameValueStringPair> AddressDomainReplacements { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_AddressReplacements_Name","Configuration.GeneralMigrationAdvanced_AddressReplacements_Description")]
        public string AddressReplacements { get; set; }
        /// <summary>
        /// The localization keys end in NonMatchedAddressReplacement, while the property and its
        /// type end in Behaviour. The keys do not have to match the property name.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_NonMatchedAddressReplacement_Name","Configuration.GeneralMigrationAdvanced_NonMatchedAddressReplacement_Description")]
        public NonMatchedAddressReplacementBehaviour NonMatchedAddressReplacementBehaviour { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_SkipQmmContacts_Name", "Configuration.GeneralMigrationAdvanced_SkipQmmContacts_Description")]
        public bool SkipQmmContacts { get; set; }
        /// <summary>
        /// Email, Appointments, Contacts, Users, Tasks and Sites are independent flags, and all of
        /// them default to false on a new instance.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Email_Name","Configuration.GeneralMigrationAdvanced_Email_Description")]
        public bool Email { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Appointments_Name","Configuration.GeneralMigrationAdvanced_Appointments_Description")]
        public bool Appointments { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Contacts_Name","Configuration.GeneralMigrationAdvanced_Contacts_Description")]
        public bool Contacts { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Users_Name", "Configuration.GeneralMigrationAdvanced_Users_Description")]
        public bool Users { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Tasks_Name","Configuration.GeneralMigrationAdvanced_Tasks_Description")]
        public bool Tasks { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Sites_Name","Configuration.GeneralMigrationAdvanced_Sites_Description")]
        public bool Sites { get; set; }
        /// <summary>
        /// Included and excluded folder names are separate lists with no check against each other
        /// here, so the same name can appear in both.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_IncludedFolders_Name","Configuration.GeneralMigrationAdvanced_IncludedFolders_Description")]
        public List<string> IncludedFolders { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ExcludedFolders_Name","Configuration.GeneralMigrationAdvanced_ExcludedFolders_Description")]
        public List<string> ExcludedFolders { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MigrateAttachments_Name","Configuration.GeneralMigrationAdvanced_MigrateAttachments_Description")]
        public bool MigrateAttachments { get; set; }
        /// <summary>
        /// The extensions are held as raw strings. This class applies no normalisation, such as
        /// adding or removing a leading dot or changing case.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ExcludeAttachmentsExtension_Name","Configuration.GeneralMigrationAdvanced_ExcludeAttachmentsExtension_Description")]
        public List<string> ExcludeAttachmentsExtension { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MigrationFolders_Name","Configuration.GeneralMigrationAdvanced_MigrationFolders_Description")]
        public MigrationFolders MigrationFolders { get; set; }
        /// <summary>
        /// ModifyInvalidMessages, LabelModifiedMessages and MessageLabels sit together.
        /// MessageLabels is one string rather than a list.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ModifyInvalidMessages_Name","Configuration.GeneralMigrationAdvanced_ModifyInvalidMessages_Description")]
        public bool ModifyInvalidMessages { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_LabelModifiedMessages_Name","Configuration.GeneralMigrationAdvanced_LabelModifiedMessages_Description")]
        public bool LabelModifiedMessages { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MessageLabels_Name", "Configuration.GeneralMigrationAdvanced_MessageLabels_Description")]
        public string MessageLabels { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MigrateHeadersOnly_Name","Configuration.GeneralMigrationAdvanced_MigrateHeadersOnly_Description")]
        public bool MigrateHeadersOnly { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ArchiveFolderStructure_Name","Configuration.GeneralMigrationAdvanced_ArchiveFolderStructure_Description")]
        public bool ArchiveFolderStructure { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ArchiveFolderStructureName_Name","Configuration.GeneralMigrationAdvanced_ArchiveFolderStructureName_Description")]
        public string ArchiveFolderStructureName { get; set; }
        /// <summary>
        /// ItemExportDelay is the third integer with the required, integer-only and range
        /// attributes. The unit of the delay is not stated here.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ItemExportDelay_Name", "Configuration.GeneralMigrationAdvanced_ItemExportDelay_Description")]
        [IntegerOnly, LocalizedRange, LocalizedRequired]
        public int ItemExportDelay { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_RecordSuccesses_Name","Configuration.GeneralMigrationAdvanced_RecordSuccesses_Description")]
        public bool RecordSuccesses { get; set; }
        /// <summary>
        /// Same list-of-pairs shape as AddressDomainReplacements. It is null by default and has no
        /// check for duplicate names.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ErrorReasonModifications_Name", "Configuration.GeneralMigrationAdvanced_ErrorReasonModifications_Description")]
        public List<NameValueStringPair> ErrorReasonModifications { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_RecordDocumentMappings_Name","Configuration.GeneralMigrationAdvanced_RecordDocumentMappings_Description")]
        public bool RecordDocumentMappings { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ImagePath_Name","Configuration.GeneralMigrationAdvanced_ImagePath_Description")]
        public string ImagePath { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ReportTitle_Name","Configuration.GeneralMigrationAdvanced_ReportTitle_Description")]
        public string ReportTitle { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_CreateMigrationReport_Name","Configuration.GeneralMigrationAdvanced_CreateMigrationReport_Description")]
        public bool CreateMigrationReport { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_CreateUserReports_Name","Configuration.GeneralMigrationAdvanced_CreateUserReports_Description")]
        public bool CreateUserReports { get; set; }
        /// <summary>
        /// ReplaceDomainAddresses and DomainReplacementsFromCsvOnly are two independent flags. Any
        /// precedence between them and AddressDomainReplacements is decided by the code that reads
        /// this model.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ReplaceDomainAddresses_Name", "Configuration.GeneralMigrationAdvanced_ReplaceDomainAddresses_Description")]
        public bool ReplaceDomainAddresses { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DomainReplacementsFromCsvOnly_Name", "Configuration.GeneralMigrationAdvanced_DomainReplacementsFromCsvOnly_Description")]
        public bool DomainReplacementsFromCsvOnly { get; set; }
        /// <summary>
        /// DocumentsMigrationType and DocumentEmailSharingType are typed settings from the imported
        /// namespaces. This class only stores the chosen value.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsMigrationType_Name","Configuration.GeneralMigrationAdvanced_DocumentsMigrationType_Description")]
        public DocumentMigrationType DocumentsMigrationType { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentEmailSharingType_Name","Configuration.GeneralMigrationAdvanced_DocumentEmailSharingType_Description")]
        public DocumentEmailSharingType DocumentEmailSharingType { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsEmailExtensions_Name","Configuration.GeneralMigrationAdvanced_DocumentsEmailExtensions_Description")]
        public List<string> DocumentsEmailExtensions { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsModifyMessages_Name","Configuration.GeneralMigrationAdvanced_DocumentsModifyMessages_Description")]
        public bool DocumentsModifyMessages { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsDropAttachments_Name","Configuration.GeneralMigrationAdvanced_DocumentsDropAttachments_Description")]
        public bool DocumentsDropAttachments { get; set; }
        /// <summary>
        /// Unlike MaximumUserThreads, this int has no validation attributes, so zero and negative
        /// values pass through this class unchanged. No unit is given for the size.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsAttachmentsOverSize_Name","Configuration.GeneralMigrationAdvanced_DocumentsAttachmentsOverSize_Description")]
        public int DocumentsAttachmentsOverSize { get; set; }
        
        /// <summary>
        /// OversizedAttachmentsFolder is a free string with no validation. Nothing here ties it to
        /// DocumentsAttachmentsOverSize or to DocumentsStripAllWhenOversized.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_OversizedAttachmentsFolder_Name", "Configuration.GeneralMigrationAdvanced_OversizedAttachmentsFolder_Description")]
        public string OversizedAttachmentsFolder { get; set; }

        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsStripAllWhenOversized_Name","Configuration.GeneralMigrationAdvanced_DocumentsStripAllWhenOversized_Description")]
        public bool DocumentsStripAllWhenOversized { get; set; }
        /// <summary>
        /// The property is DocumentsThreadCount, but its keys use DriveThreadCount, so searching
        /// the resources by property name will not find its text. It has no validation attributes.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DriveThreadCount_Name","Configuration.GeneralMigrationAdvanced_DriveThreadCount_Description")]
        public int DocumentsThreadCount { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_AutoRestartCrashedUsers_Name","Configuration.GeneralMigrationAdvanced_AutoRestartCrashedUsers_Description")]
        public bool AutoRestartCrashedUsers { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ProduceInProgressCsvReports_Name","Configuration.GeneralMigrationAdvanced_ProduceInProgressCsvReports_Description")]
        public bool ProduceInProgressCsvReports { get; set; }
        /// <summary>
        /// DocumentsFolderExtensions and DocumentsFolderExtensionsExclude are two independent
        /// lists, and overlaps between them are not rejected here.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsFolderExtensions_Name","Configuration.GeneralMigrationAdvanced_DocumentsFolderExtensions_Description")]
        public List<string> DocumentsFolderExtensions { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsFolderExtensionsExclude_Name","Configuration.GeneralMigrationAdvanced_DocumentsFolderExtensionsExclude_Description")]
        public List<string> DocumentsFolderExtensionsExclude { get; set; }
        /// <summary>
        /// The include and exclude name patterns are raw strings. Their syntax, for example
        /// wildcard or regular expression, is not set by this class.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentNameIncludePatterns_Name", "Configuration.GeneralMigrationAdvanced_DocumentNameIncludePatterns_Description")]
        public List<string> DocumentNameIncludePatterns { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentNameExcludePatterns_Name", "Configuration.GeneralMigrationAdvanced_DocumentNameExcludePatterns_Description")]
        public List<string> DocumentNameExcludePatterns { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsEnableDeltaDriveMigration_Name", "Configuration.GeneralMigrationAdvanced_DocumentsEnableDeltaDriveMigration_Description")]
        public bool DocumentsEnableDeltaDriveMigration { get; set; }
        /// <summary>
        /// This is the only long property in the model. It has no validation attributes, and its
        /// default of zero is indistinguishable from an explicit zero.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsForceRemigrationOver_Name", "Configuration.GeneralMigrationAdvanced_DocumentsForceRemigrationOver_Description")]
        public long DocumentsForceRemigrationOver { get; set; }
        /// <summary>
        /// Unlike every other property, this one uses keys from the Configuration.Import_ group,
        /// and its description key ends in _Desc instead of _Description.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_SharePoint_Top_Level_Folder", "Configuration.Import_SharePoint_Top_Level_Folder_Desc")]
        public string SharePointTopLevelFolder { get; set; }
        /// <summary>
        /// DocumentFilterDate holds a DocumentFilterDateType. No date value sits beside it in this
        /// class.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentFilterDate_Name","Configuration.GeneralMigrationAdvanced_DocumentFilterDate_Description")]
        public DocumentFilterDateType DocumentFilterDate { get; set; }

        /// <summary>
        /// The Torletra fields that follow are plain strings and lists with no validation attributes.
        /// Nothing here requires them when TorletraEnabled is set.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_TorletraEnabled_Name", "Configuration.GeneralMigrationAdvanced_TorletraEnabled_Description")]
        public bool TorletraEnabled { get; set; }
        /// <summary>
        /// The three Torletra lists follow the same rule as the other lists: they are null until
        /// assigned and have no check for empty or duplicate entries.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_TorletraIncludeFolders_Name", "Configuration.GeneralMigrationAdvanced_TorletraIncludeFolders_Description")]
        public List<string> TorletraIncludeFolders { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_TorletraIncludeCategories_Name", "Configuration.GeneralMigrationAdvanced_TorletraIncludeCategories_Description")]
        public List<string> TorletraIncludeCategories { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_TorletraMigrationDomains_Name", "Configuration.GeneralMigrationAdvanced_TorletraMigrationDomains_Description")]
        public List<string> TorletraMigrationDomains { get; set; }
        /// <summary>
        /// TorletraDefaultPolicyOwnerSmtpAddress is a plain string. Unlike Address, it has no
        /// regular expression, so its format is not checked here.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_TorletraDefaultPolicyOwnerSmtpAddress_Name", "Configuration.GeneralMigrationAdvanced_TorletraDefaultPolicyOwnerSmtpAddress_Description")]
        public string TorletraDefaultPolicyOwnerSmtpAddress { get; set; }
        /// <summary>
        /// TorletraTokenID, TorletraSecret and TorletraOrganizationPublicKey are stored as ordinary
        /// strings. Like every property here, they are readable and writable through public
        /// accessors.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_TorletraTokenID_Name", "Configuration.GeneralMigrationAdvanced_TorletraTokenID_Description")]
        public string TorletraTokenID { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_TorletraSecret_Name", "Configuration.GeneralMigrationAdvanced_TorletraSecret_Description")]
        public string TorletraSecret { get; set; }
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_TorletraOrganizationPublicKey_Name", "Configuration.GeneralMigrationAdvanced_TorletraOrganizationPublicKey_Description")]
        public string TorletraOrganizationPublicKey { get; set; }

        /// <summary>
        /// MigrationHistoryInterval and MigrationPerformanceStatsInterval are ints with no
        /// validation attributes and no stated unit, so a value of zero is accepted by this class.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MigrationHistoryInterval_Name", "Configuration.GeneralMigrationAdvanced_MigrationHistoryInterval_Description")]
        public int MigrationHistoryInterval { get; set; }

        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MigrationPerformanceStatsInterval_Name", "Configuration.GeneralMigrationAdvanced_MigrationPerformanceStatsInterval_Description")]
        public int MigrationPerformanceStatsInterval { get; set; }

        /// <summary>
        /// IsMultipleSourceAllowed is a plain flag that defaults to false, and nothing in this
        /// model reads it.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_IsMultipleSourceAllowed_Name", "Configuration.GeneralMigrationAdvanced_IsMultipleSourceAllowed_Description")]
        public bool IsMultipleSourceAllowed { get; set; }

        /// <summary>
        /// SendCalendarSharingNotifications is a flag that sits apart from the AllCalendars and
        /// SharedCalendarInformation settings, and this class does not relate them.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_SendCalendarSharingNotifications_Name", "Configuration.GeneralMigrationAdvanced_SendCalendarSharingNotifications_Description")]
        public bool SendCalendarSharingNotifications { get; set; }
    }
}
