using PoweredBy.Common.Enums;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
using mireza.Common;
using mireza.Migration.Core;
using System.Collections.Generic;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// This class hold all the display and logic behaviours for the Advanced Settings control.
    /// </summary>
    public class BaseGeneralMigrationAdvancedModel
    { 
        /// <summary>
        /// Assigns nothing, so every property starts at its language default. The bool switches are
        /// false, the int and long values such as ItemExportDelay, DocumentsThreadCount and
        /// DocumentsForceRemigrationOver are 0, and the strings and every List property are null.
        /// Each remaining property holds the default of its own type. A new instance therefore has
        /// CollectCpuUsageInterval set to 0, which is below the 5 that its range attribute names,
        /// until a caller assigns a value. Running foreach over IncludedFolders,
        /// ExcludeAttachmentsExtension or any other list before it is set throws a
        /// NullReferenceException, because these lists are never created here.
        /// </summary>
        public BaseGeneralMigrationAdvancedModel()
		{
		}

        /// <summary>
        /// The ProxyType property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_ProxyType_Name", "Configuration.GeneralMigrationAdvanced_ProxyType_Description")]
        [SettingsSection(Common.Constants.CM.ProxySettingsSection)]
        public ProxyType ProxyType { get; set; }

        /// <summary>
        /// The Address property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_Address_Name", "Configuration.GeneralMigrationAdvanced_Address_Description")]
        [LocalizedRegularExpression(@"([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?(?:[a-zA-Z0-9\-\.]+)(?::[0-9]+)")]
        [SettingsSection(Common.Constants.CM.ProxySettingsSection)]
        public string Address { get; set; }

        /// <summary>
        /// The Username property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_Username_Name", "Configuration.GeneralMigrationAdvanced_Username_Description")]
        [SettingsSection(Common.Constants.CM.ProxySettingsSection)]
        public string Username { get; set; }

        /// <summary>
        /// The Password property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_Password_Name", "Configuration.GeneralMigrationAdvanced_Password_Description")]
        [SettingsSection(Common.Constants.CM.ProxySettingsSection)]
        public string Password { get; set; }

        /// <summary>
        /// The AutoCancelPeriod property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_AutoCancelPeriod_Name", "Configuration.GeneralMigrationAdvanced_AutoCancelPeriod_Description")]
        [SettingsSection(Common.Constants.CM.SystemSection)]
        public TimePeriod AutoCancelPeriod { get; set; }

        /// <summary>
        /// The TraceLevel property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_TraceLevel_Name", "Configuration.GeneralMigrationAdvanced_TraceLevel_Description")]
        [SettingsSection(Common.Constants.CM.LoggingSection)]
        public DebugLevel TraceLevel { get; set; }

        /// <summary>
        /// The TraceGoogleWebRequests property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_TraceGoogleWebRequests_Name", "Configuration.GeneralMigrationAdvanced_TraceGoogleWebRequests_Description")]
        [SettingsSection(Common.Constants.CM.LoggingSection)]
        public bool TraceGoogleWebRequests { get; set; }

        /// <summary>
        /// The TraceMicrosoftGraphWebRequests property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_TraceMicrosoftGraphWebRequests_Name", "Configuration.GeneralMigrationAdvanced_TraceMicrosoftGraphWebRequests_Description")]
        [SettingsSection(Common.Constants.CM.LoggingSection)]
        public bool TraceMicrosoftGraphWebRequests { get; set; }

        /// <summary>
        /// The CentralisedLogging property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_Centralised_Logging_Name", "Configuration.GeneralMigrationAdvanced_Centralised_Logging_Description")]
        [SettingsSection(Common.Constants.CM.LoggingSection)]
        public bool CentralisedLogging { get; set; }

        /// <summary>
        /// The MemoryUsageCheck property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_MemoryUsageCheck_Name", "Configuration.GeneralMigrationAdvanced_MemoryUsageCheck_Description")]
        [SettingsSection(Common.Constants.CM.SystemSection)]
        public bool MemoryUsageCheck { get; set; }

        /// <summary>
        /// The MemoryUsageMinimumAvailableMemoryInMBytes property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_MemoryUsageMinimumAvailableMemoryInMBytes_Name", "Configuration.GeneralMigrationAdvanced_MemoryUsageMinimumAvailableMemoryInMBytes_Description")]
        [LocalizedRange]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection(Common.Constants.CM.SystemSection)]
        public int MemoryUsageMinimumAvailableMemoryInMBytes { get; set; }

        /// <summary>
        /// The ValidateSslCertificates property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_ValidateSslCertificates_Name", "Configuration.GeneralMigrationAdvanced_ValidateSslCertificates_Description")]
        [SettingsSection(Common.Constants.CM.SystemSection)]
        public bool ValidateSslCertificates { get; set; }

        /// <summary>
        /// The LimitSimultaneousMigrationsForConfig property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_LimitSimultaneousMigrationsForConfig_Name", "Configuration.GeneralMigrationAdvanced_LimitSimultaneousMigrationsForConfig_Description")]
        [SettingsSection(Common.Constants.CM.SystemSection)]
        public int LimitSimultaneousMigrationsForConfig { get; set; }

        #region Calendar Options

        /// <summary>
        /// The AllCalendars property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_AllCalendars_Name", "Configuration.GeneralMigrationAdvanced_AllCalendars_Description")]
        [SettingsSection(Common.Constants.CM.CalendarOptionsSection)]
        public bool AllCalendars { get; set; }

        /// <summary>
        /// The SharedCalendarInformation property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_SharedCalendarInformation_Name", "Configuration.GeneralMigrationAdvanced_SharedCalendarInformation_Description")]
        [SettingsSection(Common.Constants.CM.CalendarOptionsSection)]
        public bool SharedCalendarInformation { get; set; }

        /// <summary>
        /// The AppointmentSubjectTag property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_AppointmentSubjectTag_Name", "Configuration.GeneralMigrationAdvanced_AppointmentSubjectTag_Description")]
        [SettingsSection(Common.Constants.CM.CalendarOptionsSection)]
        public string AppointmentSubjectTag { get; set; }

        /// <summary>
        /// The PrefixCommonId property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_PrefixCommonId_Name", "Configuration.GeneralMigrationAdvanced_PrefixCommonId_Description")]
        [SettingsSection(Common.Constants.CM.CalendarOptionsSection)]
        public bool PrefixCommonId { get; set; }

        /// <summary>
        /// The CommonIdPrefixValue property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_CommonIdPrefixValue_Name", "Configuration.GeneralMigrationAdvanced_CommonIdPrefixValue_Description")]
        [SettingsSection(Common.Constants.CM.CalendarOptionsSection)]
        public string CommonIdPrefixValue { get; set; }

        #endregion

        #region Contact Options

        /// <summary>
        /// The AddressBookGroups property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_AddressBookGroups_Name", "Configuration.GeneralMigrationAdvanced_AddressBookGroups_Description")]
        [SettingsSection(Common.Constants.CM.ContactOptionsSection)]
        public bool AddressBookGroups { get; set; }

        #endregion

        #region Address Mapping

        /// <summary>
        /// The AddressReplacements property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_AddressReplacements_Name", "Configuration.GeneralMigrationAdvanced_AddressReplacements_Description")]
        [File("DomainReplacementsFile", SettingsType.Data, "Configuration.GeneralMigrationAdvanced_AddressReplacements_Description_API")]
        [SettingsSection(Common.Constants.CM.AddressReplacementSection)]
        public string AddressReplacements { get; set; }

        /// <summary>
        /// The NonMatchedAddressReplacementBehaviour property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_NonMatchedAddressReplacement_Name", "Configuration.GeneralMigrationAdvanced_NonMatchedAddressReplacement_Description")]
        [SettingsSection(Common.Constants.CM.AddressReplacementSection)]
        public NonMatchedAddressReplacementBehaviour NonMatchedAddressReplacementBehaviour { get; set; }

        #endregion

        #region Domain Replacement Types
        /// <summary>
        /// The Email property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_Email_Name", "Configuration.GeneralMigrationAdvanced_Email_Description")]
        [SettingsSection(Common.Constants.CM.DomainReplacementTypesSection)]
        public bool Email { get; set; }

        /// <summary>
        /// The Appointments property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_Appointments_Name", "Configuration.GeneralMigrationAdvanced_Appointments_Description")]
        [SettingsSection(Common.Constants.CM.DomainReplacementTypesSection)]
        public bool Appointments { get; set; }

        /// <summary>
        /// The Contacts property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_Contacts_Name", "Configuration.GeneralMigrationAdvanced_Contacts_Description")]
        [SettingsSection(Common.Constants.CM.DomainReplacementTypesSection)]
        public bool Contacts { get; set; }

        /// <summary>
        /// The Users property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_Users_Name", "Configuration.GeneralMigrationAdvanced_Users_Description")]
        [SettingsSection(Common.Constants.CM.DomainReplacementTypesSection)]
        public bool Users { get; set; }

        /// <summary>
        /// The Tasks property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_Tasks_Name", "Configuration.GeneralMigrationAdvanced_Tasks_Description")]
        [SettingsSection(Common.Constants.CM.DomainReplacementTypesSection)]
        public bool Tasks { get; set; }

        /// <summary>
        /// The Sites property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_Sites_Name", "Configuration.GeneralMigrationAdvanced_Sites_Description")]
        [SettingsSection(Common.Constants.CM.DomainReplacementTypesSection)]
        public bool Sites { get; set; }
        #endregion

        #region Email Options

        /// <summary>
        /// The IncludedFolders property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_IncludedFolders_Name", "Configuration.GeneralMigrationAdvanced_IncludedFolders_Description")]
        [SettingsSection(Common.Constants.CM.EmailOptionsSection)]
        public List<string> IncludedFolders { get; set; }

        /// <summary>
        /// The ExcludedFolders property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_ExcludedFolders_Name", "Configuration.GeneralMigrationAdvanced_ExcludedFolders_Description")]
        [SettingsSection(Common.Constants.CM.EmailOptionsSection)]
        public List<string> ExcludedFolders { get; set; }

        /// <summary>
        /// The MigrateAttachments property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_MigrateAttachments_Name", "Configuration.GeneralMigrationAdvanced_MigrateAttachments_Description")]
        [SettingsSection(Common.Constants.CM.EmailOptionsSection)]
        public bool MigrateAttachments { get; set; }

        /// <summary>
        /// The ExcludeAttachmentsExtension property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_ExcludeAttachmentsExtension_Name", "Configuration.GeneralMigrationAdvanced_ExcludeAttachmentsExtension_Description")]
        [SettingsSection(Common.Constants.CM.EmailOptionsSection)]
        public List<string> ExcludeAttachmentsExtension { get; set; }

        /// <summary>
        /// The MigrationFolders property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_MigrationFolders_Name", "Configuration.GeneralMigrationAdvanced_MigrationFolders_Description")]
        [SettingsSection(Common.Constants.CM.EmailOptionsSection)]
        public MigrationFolders MigrationFolders { get; set; }

        /// <summary>
        /// The ModifyInvalidMessages property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_ModifyInvalidMessages_Name", "Configuration.GeneralMigrationAdvanced_ModifyInvalidMessages_Description")]
        [SettingsSection(Common.Constants.CM.EmailOptionsSection)]
        public bool ModifyInvalidMessages { get; set; }

        /// <summary>
        /// The LabelModifiedMessages property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_LabelModifiedMessages_Name", "Configuration.GeneralMigrationAdvanced_LabelModifiedMessages_Description")]
        [SettingsSection(Common.Constants.CM.EmailOptionsSection)]
        public bool LabelModifiedMessages { get; set; }

        /// <summary>
        /// The ModifiedMessagesLabel property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_ModifiedMessagesLabel_Name", "Configuration.GeneralMigrationAdvanced_ModifiedMessagesLabel_Description")]
        [SettingsSection(Common.Constants.CM.EmailOptionsSection)]
        public string ModifiedMessagesLabel { get; set; }

        /// <summary>
        /// The MessageLabels property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_MessageLabels_Name", "Configuration.GeneralMigrationAdvanced_MessageLabels_Description")]
        [SettingsSection(Common.Constants.CM.EmailOptionsSection)]
        public string MessageLabels { get; set; }

        /// <summary>
        /// The MigrateHeadersOnly property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_MigrateHeadersOnly_Name", "Configuration.GeneralMigrationAdvanced_MigrateHeadersOnly_Description")]
        [SettingsSection(Common.Constants.CM.EmailOptionsSection)]
        public bool MigrateHeadersOnly { get; set; }

        /// <summary>
        /// The ArchiveFolderStructure property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_ArchiveFolderStructure_Name", "Configuration.GeneralMigrationAdvanced_ArchiveFolderStructure_Description")]
        [SettingsSection(Common.Constants.CM.EmailOptionsSection)]
        public bool ArchiveFolderStructure { get; set; }

        /// <summary>
        /// The ArchiveFolderStructureName property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_ArchiveFolderStructureName_Name", "Configuration.GeneralMigrationAdvanced_ArchiveFolderStructureName_Description")]
        [SettingsSection(Common.Constants.CM.EmailOptionsSection)]
        public string ArchiveFolderStructureName { get; set; }

        /// <summary>
        /// The MigrateDeletedItemsToLitigationHold property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_MigrateDeletedItemsToLitigationHold_Name", "Configuration.GeneralMigrationAdvanced_MigrateDeletedItemsToLitigationHold_Description")]
        [SettingsSection(Common.Constants.CM.EmailOptionsSection)]
        public bool MigrateDeletedItemsToLitigationHold { get; set; }

        /// <summary>
        /// The PrivateChatTopLevelFolderName property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_PrivateChatTopLevelFolderName_Name", "Configuration.GeneralMigrationAdvanced_PrivateChatTopLevelFolderName_Description")]
        [SettingsSection(Common.Constants.CM.EmailOptionsSection)]
        public string PrivateChatTopLevelFolderName { get; set; }

        #endregion

        #region Other Options
        /// <summary>
        /// The ItemExportDelay property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_ItemExportDelay_Name", "Configuration.GeneralMigrationAdvanced_ItemExportDelay_Description")]
        [LocalizedRange]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection(Common.Constants.CM.OtherOptionsSection)]
        public int ItemExportDelay { get; set; }
        #endregion

        #region Output Options
        /// <summary>
        /// The RecordSuccesses property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_RecordSuccesses_Name", "Configuration.GeneralMigrationAdvanced_RecordSuccesses_Description")]
        [SettingsSection(Common.Constants.CM.OutputOptionsSection)]
        public bool RecordSuccesses { get; set; }

        /// <summary>
        /// The ErrorReasonModifications property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_ErrorReasonModifications_Name", "Configuration.GeneralMigrationAdvanced_ErrorReasonModifications_Description")]
        [SettingsSection(Common.Constants.CM.OutputOptionsSection)]
        public List<NameValueStringPair> ErrorReasonModifications { get; set; }

        /// <summary>
        /// The RecordDocumentMappings property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_RecordDocumentMappings_Name", "Configuration.GeneralMigrationAdvanced_RecordDocumentMappings_Description")]
        [SettingsSection(Common.Constants.CM.OutputOptionsSection)]
        public bool RecordDocumentMappings { get; set; }

        /// <summary>
        /// The IncludeDocumentMappingsInReport property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_IncludeDocumentMappingsInReport_Name", "Configuration.GeneralMigrationAdvanced_IncludeDocumentMappingsInReport_Description")]
        [SettingsSection(Common.Constants.CM.OutputOptionsSection)]
        public bool IncludeDocumentMappingsInReport { get; set; }

        /// <summary>
        /// The ProduceInProgressCsvReports property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_ProduceInProgressCsvReports_Name", "Configuration.GeneralMigrationAdvanced_ProduceInProgressCsvReports_Description")]
        [SettingsSection(Common.Constants.CM.OutputOptionsSection)]
        public bool ProduceInProgressCsvReports { get; set; }
        #endregion

        #region Report Customisation
        /// <summary>
        /// The ImagePath property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_ImagePath_Name", "Configuration.GeneralMigrationAdvanced_ImagePath_Description")]
        [File("CustomImagePath", SettingsType.Data, "Configuration.GeneralMigrationAdvanced_ImagePath_Description_API")]
        [SettingsSection(Common.Constants.CM.ReportCustomisationSection)]
        public string ImagePath { get; set; }

        /// <summary>
        /// The ReportTitle property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_ReportTitle_Name", "Configuration.GeneralMigrationAdvanced_ReportTitle_Description")]
        [SettingsSection(Common.Constants.CM.ReportCustomisationSection)]
        public string ReportTitle { get; set; }

        /// <summary>
        /// The CreateMigrationReport property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_CreateMigrationReport_Name", "Configuration.GeneralMigrationAdvanced_CreateMigrationReport_Description")]
        [SettingsSection(Common.Constants.CM.ReportsSection)]
        public bool CreateMigrationReport { get; set; }
        #endregion

        #region E-Mail To Drive
        /// <summary>
        /// The ReplaceDomainAddresses property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_ReplaceDomainAddresses_Name", "Configuration.GeneralMigrationAdvanced_ReplaceDomainAddresses_Description")]
        [SettingsSection(Common.Constants.CM.AddressReplacementSection)]
        public bool ReplaceDomainAddresses { get; set; }

        /// <summary>
        /// The DomainReplacementsFromCsvOnly property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_DomainReplacementsFromCsvOnly_Name", "Configuration.GeneralMigrationAdvanced_DomainReplacementsFromCsvOnly_Description")]
        [SettingsSection(Common.Constants.CM.AddressReplacementSection)]
        public bool DomainReplacementsFromCsvOnly { get; set; }
        #endregion

        #region Documents

        /// <summary>
        /// The DocumentsMigrationType property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_DocumentsMigrationType_Name", "Configuration.GeneralMigrationAdvanced_DocumentsMigrationType_Description")]
        [SettingsSection(Common.Constants.CM.EmailAttachmentsToDriveSection)]
        public DocumentMigrationType DocumentsMigrationType { get; set; }

        /// <summary>
        /// The DocumentEmailSharingType property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_DocumentEmailSharingType_Name", "Configuration.GeneralMigrationAdvanced_DocumentEmailSharingType_Description")]
        [SettingsSection(Common.Constants.CM.EmailAttachmentsToDriveSection)]
        public DocumentEmailSharingType DocumentEmailSharingType { get; set; }

        /// <summary>
        /// The DocumentsEmailExtensions property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_DocumentsEmailExtensions_Name", "Configuration.GeneralMigrationAdvanced_DocumentsEmailExtensions_Description")]
        [SettingsSection(Common.Constants.CM.EmailAttachmentsToDriveSection)]
        public List<string> DocumentsEmailExtensions { get; set; }

        /// <summary>
        /// The DocumentsModifyMessages property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_DocumentsModifyMessages_Name", "Configuration.GeneralMigrationAdvanced_DocumentsModifyMessages_Description")]
        [SettingsSection(Common.Constants.CM.EmailAttachmentsToDriveSection)]
        public bool DocumentsModifyMessages { get; set; }

        /// <summary>
        /// The DocumentsDropAttachments property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_DocumentsDropAttachments_Name", "Configuration.GeneralMigrationAdvanced_DocumentsDropAttachments_Description")]
        [SettingsSection(Common.Constants.CM.EmailAttachmentsToDriveSection)]
        public bool DocumentsDropAttachments { get; set; }

        /// <summary>
        /// The DocumentsAttachmentsOverSize property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_DocumentsAttachmentsOverSize_Name", "Configuration.GeneralMigrationAdvanced_DocumentsAttachmentsOverSize_Description")]
        [SettingsSection(Common.Constants.CM.EmailAttachmentsToDriveSection)]
        public int DocumentsAttachmentsOverSize { get; set; }

        /// <summary>
        /// The OversizedAttachmentsFolder property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_OversizedAttachmentsFolder_Name", "Configuration.GeneralMigrationAdvanced_OversizedAttachmentsFolder_Description")]
        [SettingsSection(Common.Constants.CM.EmailAttachmentsToDriveSection)]
        public string OversizedAttachmentsFolder { get; set; }

        /// <summary>
        /// The DocumentsStripAllWhenOversized property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_DocumentsStripAllWhenOversized_Name", "Configuration.GeneralMigrationAdvanced_DocumentsStripAllWhenOversized_Description")]
        [SettingsSection(Common.Constants.CM.EmailAttachmentsToDriveSection)]
        public bool DocumentsStripAllWhenOversized { get; set; }

        /// <summary>
        /// The DocumentsThreadCount property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_DriveThreadCount_Name", "Configuration.GeneralMigrationAdvanced_DriveThreadCount_Description")]
        [SettingsSection(Common.Constants.CM.OtherOptionsSection)]
        public int DocumentsThreadCount { get; set; }

        /// <summary>
        /// The DistributedLockType property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_DistributedLockType_Name", "Configuration.GeneralMigrationAdvanced_DistributedLockType_Description")]
        [SettingsSection(Common.Constants.CM.OtherOptionsSection)]
        public DistributedLockType DistributedLockType { get; set; }

        /// <summary>
        /// The AutoRestartCrashedUsers property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_AutoRestartCrashedUsers_Name", "Configuration.GeneralMigrationAdvanced_AutoRestartCrashedUsers_Description")]
        [SettingsSection(Common.Constants.CM.OtherOptionsSection)]
        public bool AutoRestartCrashedUsers { get; set; }

        /// <summary>
        /// The ForceFailedItemsIfAny property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_ForceFailedItemsIfAny_Name", "Configuration.GeneralMigrationAdvanced_ForceFailedItemsIfAny_Description")]
        [SettingsSection(Common.Constants.CM.OtherOptionsSection)]
        public bool ForceFailedItemsIfAny { get; set; }

        /// <summary>
        /// The DocumentsFolderExtensions property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_DocumentsFolderExtensions_Name", "Configuration.GeneralMigrationAdvanced_DocumentsFolderExtensions_Description")]
        [SettingsSection(Common.Constants.CM.DocumentOptionsSection)]
        public List<string> DocumentsFolderExtensions { get; set; }

        /// <summary>
        /// The DocumentsFolderExtensionsExclude property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_DocumentsFolderExtensionsExclude_Name", "Configuration.GeneralMigrationAdvanced_DocumentsFolderExtensionsExclude_Description")]
        [SettingsSection(Common.Constants.CM.DocumentOptionsSection)]
        public List<string> DocumentsFolderExtensionsExclude { get; set; }

        /// <summary>
        /// The DocumentNameIncludePatterns property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_DocumentNameIncludePatterns_Name", "Configuration.GeneralMigrationAdvanced_DocumentNameIncludePatterns_Description")]
        [SettingsSection(Common.Constants.CM.DocumentOptionsSection)]
        public List<string> DocumentNameIncludePatterns { get; set; }

        /// <summary>
        /// The DocumentNameExcludePatterns property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_DocumentNameExcludePatterns_Name", "Configuration.GeneralMigrationAdvanced_DocumentNameExcludePatterns_Description")]
        [SettingsSection(Common.Constants.CM.DocumentOptionsSection)]
        public List<string> DocumentNameExcludePatterns { get; set; }

        /// <summary>
        /// The DocumentsEnableDeltaDriveMigration property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_DocumentsEnableDeltaDriveMigration_Name", "Configuration.GeneralMigrationAdvanced_DocumentsEnableDeltaDriveMigration_Description")]
        [SettingsSection(Common.Constants.CM.DocumentOptionsSection)]
        public bool DocumentsEnableDeltaDriveMigration { get; set; }

        /// <summary>
        /// The DocumentsForceRemigrationOver property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_DocumentsForceRemigrationOver_Name", "Configuration.GeneralMigrationAdvanced_DocumentsForceRemigrationOver_Description")]
        [SettingsSection(Common.Constants.CM.DocumentOptionsSection)]
        public long DocumentsForceRemigrationOver { get; set; }

        /// <summary>
        /// The SharePointTopLevelFolder property.
        /// </summary>
        [Localization("Configuration.Import_SharePoint_Top_Level_Folder", "Configuration.Import_SharePoint_Top_Level_Folder_Desc")]
        [SettingsSection(Common.Constants.CM.DocumentOptionsSection)]
        public string SharePointTopLevelFolder { get; set; }

        /// <summary>
        /// The DocumentFilterDate property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_DocumentFilterDate_Name", "Configuration.GeneralMigrationAdvanced_DocumentFilterDate_Description")]
        [SettingsSection(Common.Constants.CM.DocumentOptionsSection)]
        public DocumentFilterDateType DocumentFilterDate { get; set; }

        #endregion Documents

        /// <summary>
        /// The MigrationHistoryInterval property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_MigrationHistoryInterval_Name", "Configuration.GeneralMigrationAdvanced_MigrationHistoryInterval_Description")]
        [SettingsSection(Common.Constants.CM.SystemSection)]
        public int MigrationHistoryInterval { get; set; }

        /// <summary>
        /// The MigrationPerformanceStatsInterval property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_MigrationPerformanceStatsInterval_Name", "Configuration.GeneralMigrationAdvanced_MigrationPerformanceStatsInterval_Description")]
        [SettingsSection(Common.Constants.CM.SystemSection)]
        public int MigrationPerformanceStatsInterval { get; set; }

        /// <summary>
        /// The IsMultipleSourceAllowed property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_IsMultipleSourceAllowed_Name", "Configuration.GeneralMigrationAdvanced_IsMultipleSourceAllowed_Description")]
        [SettingsSection(Common.Constants.CM.OtherOptionsSection)]
        public bool IsMultipleSourceAllowed { get; set; }

        /// <summary>
        /// The SendCalendarSharingNotifications property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_SendCalendarSharingNotifications_Name", "Configuration.GeneralMigrationAdvanced_SendCalendarSharingNotifications_Description")]
        [SettingsSection(Common.Constants.CM.CalendarOptionsSection)]
        public bool SendCalendarSharingNotifications { get; set; }

        /// <summary>
        /// The ExcludeEmailHeaderRegex property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_ExcludeEmailHeaderRegex_Name", "Configuration.GeneralMigrationAdvanced_ExcludeEmailHeaderRegex_Description")]
        [SettingsSection(Common.Constants.CM.EmailOptionsSection)]
        public List<NameValueStringPair> ExcludeEmailHeaderRegex { get; set; }

        /// <summary>
        /// Gets or sets whether users and groups are cached
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_CacheUsersGroups_Name", "Configuration.GeneralMigrationAdvanced_CacheUsersGroups_Description")]
        [SettingsSection(Common.Constants.CM.OtherOptionsSection)]
        public bool CacheUsersAndGroups { get; set; }

        /// <summary>
        /// Gets or sets whether types are migrated in parallel
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_ParallelMigrationType_Name", "Configuration.GeneralMigrationAdvanced_ParallelMigrationType_Description")]
        [SettingsSection(Common.Constants.CM.SystemSection)]
        public bool ParallelTypesMigration { get; set; }

        /// <summary>
        /// The EnableCpuUsageMetrics property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_EnableCpuUsageMetrics_Name", "Configuration.GeneralMigrationAdvanced_EnableCpuUsageMetrics_Description")]
        [SettingsSection(Common.Constants.CM.SystemSection)]
        public bool EnableCpuUsageMetrics { get; set; }

        /// <summary>
        /// The CollectCpuUsageInterval property.
        /// </summary>
        [Localization("Configuration.GeneralMigrationAdvanced_CollectCpuUsageInterval_Name",
            "Configuration.GeneralMigrationAdvanced_CollectCpuUsageInterval_Description")]
        [LocalizedRange(5, 600)]
        [IntegerOnly]
        [SettingsSection(Common.Constants.CM.SystemSection)]
        public int CollectCpuUsageInterval { get; set; }
    }
}
