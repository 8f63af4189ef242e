/*
 * Describes the advanced GroupWise settings as auto-properties, each carrying a pair of
 * localization keys for its label and description plus a SettingsSection name that groups it. Six
 * section names occur: AccountArchiveSettings, AppointmentSettings, ContactSettings,
 * MessageSettings, OtherSettings and ServerDetails. Each property names its own section, so the
 * order of declarations does not follow the grouping. The three integer settings also carry the
 * LocalizedRange and IntegerOnly markers. The class holds no logic, and unset values keep the
 * language defaults of false, zero or null.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
    using System.Collections.Generic;
    using mireza.Common;
    using mireza.Migration.Core;
    using PoweredBy.Localization.Attributes;
    using PoweredBy.Domain.ZenroVoApi.Attributes;

    public class GroupWiseSettingsAdvancedModel
    {
        /// <summary>
        /// In every LocalizationAttribute here, the first key labels the setting and ends in _Name,
        /// and the second describes it and ends in _Description.
        /// </summary>
        [LocalizationAttribute("Configuration.GroupWiseSettings_ArchiveLabelFolderMethod_Name", "Configuration.GroupWiseSettings_ArchiveLabelFolderMethod_Description")]
        [SettingsSection("AccountArchiveSettings")]
        public GroupWiseArchiveNaming ArchiveLabelFolderMethod { get; set; }

        [LocalizationAttribute("Configuration.GroupWiseSettings_ArchiveLabelFolder_Name", "Configuration.GroupWiseSettings_ArchiveLabelFolder_Description")]
        [SettingsSection("AccountArchiveSettings")]
        public string ArchiveLabelFolder { get; set; }

        [LocalizationAttribute("Configuration.GroupWiseSettings_MessageExportMethod_Name", "Configuration.GroupWiseSettings_MessageExportMethod_Description")]
        [SettingsSection("AccountArchiveSettings")]
        public MessageExportMethod MessageExportMethod { get; set; }

        [LocalizationAttribute("Configuration.GroupWiseSettings_MigrateNotes_Name", "Configuration.GroupWiseSettings_MigrateNotes_Description")]
        [SettingsSection("AppointmentSettings")]
        public bool MigrateNotes { get; set; }

        [LocalizationAttribute("Configuration.GroupWiseSettings_MigrateAppointmentsFromMailAttachments_Name", "Configuration.GroupWiseSettings_MigrateAppointmentsFromMailAttachments_Description")]
        [SettingsSection("AppointmentSettings")]
        public bool MigrateAppointmentsFromMailAttachments { get; set; }

        [LocalizationAttribute("Configuration.GroupWiseSettings_IncomingSharedCalendars_Name", "Configuration.GroupWiseSettings_IncomingSharedCalendars_Description")]
        [SettingsSection("AppointmentSettings")]
        public bool IncomingSharedCalendars { get; set; }

        /// <summary>
        /// Uses the same AddressBookMigration type as the address book option in the Lotus Notes
        /// export settings.
        /// </summary>
        [LocalizationAttribute("Configuration.GroupWiseSettings_AddressBookProcessing_Name", "Configuration.GroupWiseSettings_AddressBookProcessing_Description")]
        [SettingsSection("ContactSettings")]
        public AddressBookMigration AddressBookProcessing { get; set; }

        [LocalizationAttribute("Configuration.GroupWiseSettings_IncomingSharedAddressBooks_Name", "Configuration.GroupWiseSettings_IncomingSharedAddressBooks_Description")]
        [SettingsSection("ContactSettings")]
        public bool IncomingSharedAddressBooks { get; set; }

        [LocalizationAttribute("Configuration.GroupWiseSettings_ContactExtractionLanguage_Name", "Configuration.GroupWiseSettings_ContactExtractionLanguage_Description")]
        [SettingsSection("ContactSettings")]
        public LanguagePreference ContactExtractionLanguage { get; set; }

        /// <summary>
        /// This is null until assigned, not an empty list; ExcludedSyncAddresses below behaves the
        /// same way.
        /// </summary>
        [LocalizationAttribute("Configuration.GroupWiseSettings_ExcludedFrequentContactAddresses_Name", "Configuration.GroupWiseSettings_ExcludedFrequentContactAddresses_Description")]
        [SettingsSection("ContactSettings")]
        public List<string> ExcludedFrequentContactAddresses { get; set; }

        [LocalizationAttribute("Configuration.GroupWiseSettings_ExcludedSyncAddresses_Name", "Configuration.GroupWiseSettings_ExcludedSyncAddresses_Description")]
        [SettingsSection("ContactSettings")]
        public List<string> ExcludedSyncAddresses { get; set; }

        [LocalizationAttribute("Configuration.GroupWiseSettings_MigrateAllGroupMembers_Name", "Configuration.GroupWiseSettings_MigrateAllGroupMembers_Description")]
        [SettingsSection("ContactSettings")]
        public bool MigrateAllGroupMembers { get; set; }

        /// <summary>
        /// This is the last ContactSettings property; the ones after it switch between
        /// MessageSettings and OtherSettings.
        /// </summary>
        [LocalizationAttribute("Configuration.GroupWiseSettings_SystemAddressBookSyncType_Name", "Configuration.GroupWiseSettings_SystemAddressBookSyncType_Description")]
        [SettingsSection("ContactSettings")]
        public SystemAddressBookSyncType SystemAddressBookSyncType { get; set; }

        [LocalizationAttribute("Configuration.GroupWiseSettings_CategoryLabels_Name", "Configuration.GroupWiseSettings_CategoryLabels_Description")]
        [SettingsSection("MessageSettings")]
        public bool CategoryLabels { get; set; }

        [LocalizationAttribute("Configuration.GroupWiseSettings_PlainTextOnly_Name", "Configuration.GroupWiseSettings_PlainTextOnly_Description")]
        [SettingsSection("MessageSettings")]
        public bool PlainTextOnly { get; set; }

        [LocalizationAttribute("Configuration.GroupWiseSettings_UseExpandedRecipients_Name", "Configuration.GroupWiseSettings_UseExpandedRecipients_Description")]
        [SettingsSection("MessageSettings")]
        public bool UseExpandedRecipients { get; set; }

        [LocalizationAttribute("Configuration.GroupWiseSettings_MigrateSignature_Name", "Configuration.GroupWiseSettings_MigrateSignature_Description")]
        [SettingsSection("OtherSettings")]
        public bool MigrateSignature { get; set; }

        [LocalizationAttribute("Configuration.GroupWiseSettings_MigrateRulesFilters_Name", "Configuration.GroupWiseSettings_MigrateRulesFilters_Description")]
        [SettingsSection("OtherSettings")]
        public bool MigrateRulesFilters { get; set; }

        [LocalizationAttribute("Configuration.GroupWiseSettings_MigrateAccountDelegation_Name", "Configuration.GroupWiseSettings_MigrateAccountDelegation_Description")]
        [SettingsSection("OtherSettings")]
        public bool MigrateAccountDelegation { get; set; }

        /// <summary>
        /// Its attribute names MessageSettings, unlike the OtherSettings properties declared just
        /// before it, so its position in the file is not its section.
        /// </summary>
        [LocalizationAttribute("Configuration.GroupWiseSetting_ServerMimeGenerationName_Name", "Configuration.GroupWiseSettings_ServerMimeGenerationName_Description")]
        [SettingsSection("MessageSettings")]
        public bool GroupWiseServerMimeGeneration { get; set; }

        /// <summary>
        /// LocalizedRange and IntegerOnly take no arguments here, so no bounds are written in this
        /// class; an unset value reads as 0.
        /// </summary>
        [LocalizationAttribute("Configuration.GroupWiseSetting_GroupWiseMaxOverallAttachmentSize_Name", "Configuration.GroupWiseSettings_GroupWiseMaxOverallAttachmentSize_Description")]
        [LocalizedRange]
        [IntegerOnly]
        [SettingsSection("OtherSettings")]
        public int GroupWiseMaxOverallAttachmentSize { get; set; }

        /// <summary>
        /// The blank line that follows does not detach these attributes; both still apply to the
        /// property below it.
        /// </summary>
        [LocalizationAttribute("Configuration.GroupWiseSetting_GroupWiseMaintainCabinetNameInFolderHierarchy_Name", "Configuration.GroupWiseSettings_GroupWiseMaintainCabinetNameInFolderHierarchy_Description")]
        [SettingsSection("OtherSettings")]

        public bool GroupWiseMaintainCabinetNameInFolderHierarchy { get; set; }

        /// <summary>
        /// Both ports sit in the ServerDetails section and carry the same range and integer markers
        /// as the attachment size limit; each reads as 0 when unset.
        /// </summary>
        [LocalizationAttribute("Configuration.GroupWiseSetting_GroupWiseServerPort_Name", "Configuration.GroupWiseSettings_GroupWiseServerPort_Description")]
        [LocalizedRange]
        [IntegerOnly]
        [SettingsSection("ServerDetails")]
        public int GroupWiseServerPort { get; set; }

        [LocalizationAttribute("Configuration.GroupWiseSetting_GroupWiseAdminPort_Name", "Configuration.GroupWiseSettings_GroupWiseAdminPort_Description")]
        [LocalizedRange]
        [IntegerOnly]
        [SettingsSection("ServerDetails")]
        public int GroupWiseAdminPort { get; set; }
    }
}
