/*
 * Gathers advanced GroupWise export options as settable properties, each tied to a
 * ConfigurationMap key. They cover archive naming, shared folder, calendar and address book
 * handling, contact language, excluded address lists, message format choices, signature, filter
 * and delegate migration, the attachment size limit, cabinet naming and two server ports. Several
 * property names differ from their keys: for example, IncomingSharedFolders is bound to
 * MigrateSharedFolders and MessageExportMethod to AlternateMessageExport.
 */
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class GroupWiseSettingsAdvanced
    {
        [ConfigurationMap("GroupWiseArchiveNaming")]
        public GroupWiseArchiveNaming ArchiveLabelFolderMethod { get; set; }

        [ConfigurationMap("GroupWiseArchiveName")]
        public string ArchiveLabelFolder { get; set; }

        [ConfigurationMap("MigrateSharedFolders")]
        public bool IncomingSharedFolders { get; set; }

        [ConfigurationMap("AlternateMessageExport")]
        public MessageExportMethod MessageExportMethod { get; set; }

        [ConfigurationMap("GroupWiseMessageNotes")]
        public bool MigrateNotes { get; set; }

        [ConfigurationMap("GroupWiseMigrateAppointmentAttachments")]
        public bool MigrateAppointmentsFromMailAttachments { get; set; }

        [ConfigurationMap("MigrateSharedCalendars")]
        public bool IncomingSharedCalendars { get; set; }

        /// <summary>
        /// The key is AddressBookMigration, which has no GroupWise prefix, as with the
        /// MigrateSharedCalendars and MigrateSharedContacts keys around it.
        /// </summary>
        [ConfigurationMap("AddressBookMigration")]
        public AddressBookMigration AddressBookProcessing { get; set; }

        [ConfigurationMap("MigrateSharedContacts")]
        public bool IncomingSharedAddressBooks { get; set; }

        [ConfigurationMap("GroupWiseFieldsLanguagePreference")]
        public LanguagePreference ContactExtractionLanguage { get; set; }

        /// <summary>
        /// Both exclusion lists stay null until assigned. System.Collections.Generic is written out
        /// in full because the file has no using directive for it.
        /// </summary>
        [ConfigurationMap("ExcludedFrequentContactAddresses")]
        public System.Collections.Generic.List<string> ExcludedFrequentContactAddresses { get; set; }

        [ConfigurationMap("ExcludedSyncAddresses")]
        public System.Collections.Generic.List<string> ExcludedSyncAddresses { get; set; }

        [ConfigurationMap("ExportAllGroupMembers")]
        public bool MigrateAllGroupMembers { get; set; }

        [ConfigurationMap("SystemAddressBookSyncType")]
        public SystemAddressBookSyncType SystemAddressBookSyncType { get; set; }

        [ConfigurationMap("CategoryLabels")]
        public bool CategoryLabels { get; set; }

        [ConfigurationMap("PlainTextOnly")]
        public bool PlainTextOnly { get; set; }

        [ConfigurationMap("GroupWiseUseMailExpandedRecipients")]
        public bool UseExpandedRecipients { get; set; }

        [ConfigurationMap("GroupWiseSignature")]
        public bool MigrateSignature { get; set; }

        [ConfigurationMap("GroupWiseFilters")]
        public bool MigrateRulesFilters { get; set; }

        [ConfigurationMap("GroupWiseDelegateUsers")]
        public bool MigrateAccountDelegation { get; set; }

        [ConfigurationMap("GroupWiseServerMimeGeneration")]
        public bool GroupWiseServerMimeGeneration { get; set; }

        /// <summary>
        /// No range check is made here, so the value is 0 when unset, and this class gives no unit
        /// for it.
        /// </summary>
        [ConfigurationMap("GroupWiseMaxOverallAttachmentSize")]
        public int GroupWiseMaxOverallAttachmentSize { get; set; }

        [ConfigurationMap("GroupWiseMaintainCabinetNameInFolderHierarchy")]
        public bool GroupWiseMaintainCabinetNameInFolderHierarchy { get; set; }

        /// <summary>
        /// Both port properties start at 0 when no value is assigned, since nothing here supplies a
        /// default port.
        /// </summary>
        [ConfigurationMap("GroupWiseServerPort")]
        public int GroupWiseServerPort { get; set; }

        [ConfigurationMap("GroupWiseAdminPort")]
        public int GroupWiseAdminPort { get; set; }
    }
}
