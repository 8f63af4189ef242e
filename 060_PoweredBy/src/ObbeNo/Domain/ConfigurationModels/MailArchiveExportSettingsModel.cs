using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
	/// <summary>
	/// Class which contains properties that represent the user input when requested
	/// information for, specifically, the Mail Archive Export (to an archive) tool.
	/// </summary>
	public class MailArchiveExportSettingsModel : IConfigurationModel<MailArchiveExportAdvancedSettingsModel>
	{
		/// <summary>
		/// A list of special folder names that should have their canonical name
		/// (i.e. inbox) translated
		/// like this: COMPANYDOMAIN.com/Inbox.
		/// </summary>
		[LocalizationAttribute("Configuration.Export_MailArchive_SpecialFolderNames_Name", "Configuration.Export_MailArchive_SpecialFolderNames_Description")]
		[SettingsSection("MessageOptions")]
		public List<NameValueStringPair> SpecialFolderNames { get; set; }

		/// <summary>
		/// Boolean representing whether message-level identifier control should be manual (false) or automatic (true).
		/// </summary>
		[LocalizationAttribute("Configuration.Export_MailArchive_AutoMessageIds_Name", "Configuration.Export_MailArchive_AutoMessageIds_Description")]
		[SettingsSection("MessageOptions")]
		public bool AutoMessageIds { get; set; }

		/// <summary>
		/// An enumeration value indicating what type of folder exports should be put into.
		/// </summary>
		[LocalizationAttribute("Configuration.Export_MailArchive_DestinationFolderType_Name", "Configuration.Export_MailArchive_DestinationFolderType_Description")]
		[SettingsSection("MailArchiveOptions")]
		public FileSystemArchiveDestinationFolderType DestinationFolderType { get; set; }

        /// <summary>
        /// A string value which should not contain any characters prohibited from file names and will be used
        /// in, for example, PST format to explicitly name an archive file prior to export (i.e. MyArchive.pst).
        /// </summary>
        [LocalizationAttribute("Configuration.Export_MailArchive_ArchiveLabel_Name", "Configuration.Export_MailArchive_ArchiveLabel_Description")]
        [LocalizedRequiredAttribute]
		[SettingsSection("MailArchiveOptions")]
		public string ArchiveLabel { get; set; }

        /// <summary>
        /// An enumeration value indicating the on-disk format that the local Item
        /// information should be exported into.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_MailArchive_FormatType_Name", "Configuration.Export_MailArchive_FormatType_Description")]
        [SettingsSection("MailArchiveOptions")]
		public FileSystemArchiveFormatType FormatType { get; set; }

		/// <summary>
		/// Collection of advanced settings used to establish more granular control of the
		/// export process.
		/// </summary>
		public MailArchiveExportAdvancedSettingsModel AdvancedSettings { get; set; }
	}
}
