/*
 * Groups the advanced GroupWise migration options as plain properties, each tied by
 * ConfigurationMap to a GroupwiseAgentSetting key. Many property names differ from their keys, so
 * the attribute, not the name, decides which setting a value belongs to. It also maps the server
 * and admin port keys that ConnectionDetailsGroupWiseModel exposes with validation.
 */
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using System.Collections.Generic;


namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class GroupWiseSettingsAdvanced
    {
		/// <summary>
		/// ArchiveLabelFolderMethod maps to GroupWiseArchiveNaming and ArchiveLabelFolder maps to
		/// GroupWiseArchiveName. The two key names differ by a single word, so check the constant
		/// when editing either property.
		/// </summary>
		[ConfigurationMap(GroupwiseAgentSetting.GroupWiseArchiveNaming)]
		public GroupWiseArchiveNaming ArchiveLabelFolderMethod { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.GroupWiseArchiveName)]
        public string ArchiveLabelFolder { get; set; }
		/// <summary>
		/// MessageExportMethod maps to the AlternateMessageExport key rather than to a key of its
		/// own name.
		/// </summary>
		[ConfigurationMap(GroupwiseAgentSetting.AlternateMessageExport)]
        public MessageExportMethod MessageExportMethod { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.GroupWiseMessageNotes)]
        public bool MigrateNotes { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.GroupWiseMigrateAppointmentAttachments)]
		public bool MigrateAppointmentsFromMailAttachments { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.MigrateSharedCalendars)]
        public bool IncomingSharedCalendars { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.AddressBookMigration)]
        public AddressBookMigration AddressBookProcessing { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.MigrateSharedContacts)]
        public bool IncomingSharedAddressBooks { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.GroupWiseFieldsLanguagePreference)]
		public LanguagePreference ContactExtractionLanguage { get; set; }
		/// <summary>
		/// Both address lists are reference types with no initializer, so they are null until
		/// assigned, and readers must handle null as well as an empty list.
		/// </summary>
		[ConfigurationMap(GroupwiseAgentSetting.ExcludedFrequentContactAddresses)]
		public List<string> ExcludedFrequentContactAddresses { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.ExcludedSyncAddresses)]
		public List<string> ExcludedSyncAddresses { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.ExportAllGroupMembers)]
		public bool MigrateAllGroupMembers { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.SystemAddressBookSyncType)]
		public SystemAddressBookSyncType SystemAddressBookSyncType { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.CategoryLabels)]
		public bool CategoryLabels { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.PlainTextOnly)]
		public bool PlainTextOnly { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.GroupWiseUseMailExpandedRecipients)]
		public bool UseExpandedRecipients { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.GroupWiseSignature)]
		public bool MigrateSignature { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.GroupWiseFilters)]
		public bool MigrateRulesFilters { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.GroupWiseDelegateUsers)]
		public bool MigrateAccountDelegation { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.GroupWiseServerMimeGeneration)]
		public bool GroupWiseServerMimeGeneration { get; set; }
		/// <summary>
		/// This int has no range attribute here, so it starts at 0 and can hold any int value,
		/// negative ones included.
		/// </summary>
		[ConfigurationMap(GroupwiseAgentSetting.GroupWiseMaxOverallAttachmentSize)]
		public int GroupWiseMaxOverallAttachmentSize { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.GroupWiseMaintainCabinetNameInFolderHierarchy)]
		public bool GroupWiseMaintainCabinetNameInFolderHierarchy { get; set; }
		/// <summary>
		/// Both port values default to 0 in this class, and the range checks on them exist only in
		/// ConnectionDetailsGroupWiseModel.
		/// </summary>
		[ConfigurationMap(GroupwiseAgentSetting.GroupWiseServerPort)]
		public int GroupWiseServerPort { get; set; }
		[ConfigurationMap(GroupwiseAgentSetting.GroupWiseAdminPort)]
		public int GroupWiseAdminPort { get; set; }
	}
}
