/*
 * Holds export options for a file-system connection on ConnectionsDetailsBase as
 * attribute-decorated properties with no logic. Every property maps only to a
 * PlatformConnectionType.Export key, so none of these settings has an Import or ImportReport key
 * name. Defaults come from the language: the bools start false and the list starts null.
 */
namespace PoweredBy.Domain.ConfigurationModels.Connections
{
	using System.Collections.Generic;
	using Attributes;
	using mireza.Migration.Core;
	using PoweredBy.Localization.Attributes;
	using System;

	[Serializable]
	public class ConnectionDetailsFileSystemModel : ConnectionsDetailsBase
	{
		#region Constructor

		/// <summary>
		/// The constructor sets nothing, so DocumentsExcludedADAccounts stays null until a caller
		/// or deserializer assigns a list.
		/// </summary>
		public ConnectionDetailsFileSystemModel() { }

		#endregion

		#region Properties

		[Localization("Configuration.Export_FileSystem_ResolveAdEmail_Name",
			"Configuration.Export_FileSystem_ResolveAdEmail_Description")]
		[IsHashed]
		[ConnectionConfigMap("DocumentsResolveAdEmailAddresses", PlatformConnectionType.Export)]
		public bool DocumentsResolveAdEmailAddresses { get; set; }

		[Localization("Configuration.Export_FileSystem_Migrate_Top_Level_Folder_Name",
			"Configuration.Export_FileSystem_Migrate_Top_Level_Folder_Description")]
		[IsHashed]
		[ConnectionConfigMap("DocumentsTopLevelFolder", PlatformConnectionType.Export)]
		public bool DocumentsTopLevelFolder { get; set; }

		[Localization("Configuration.Export_FileSystem_SharingType_Name",
			"Configuration.Export_FileSystem_SharingType_Description")]
		[IsHashed]
		[ConnectionConfigMap("DocumentFileSystemSharingType", PlatformConnectionType.Export)]
		public DocumentEmailSharingType DocumentSharingType { get; set; }

		/// <summary>
		/// DocumentsExcludedADAccounts is the only property in this class without IsHashed, and its
		/// key name spells out "ActiveDirectoryAccounts" in full.
		/// </summary>
		[Localization("Configuration.Export_FileSystem_DocumentsExcluded_Name",
			"Configuration.Export_FileSystem_DocumentsExcluded_Description")]
		[ConnectionConfigMap("DocumentsExcludedActiveDirectoryAccounts", PlatformConnectionType.Export)]
		public List<string> DocumentsExcludedADAccounts { get; set; }

		[Localization("Configuration.Export_FileSystem_SetMigratingUserAsOwner_Name",
			"Configuration.Export_FileSystem_SetMigratingUserAsOwner_Description")]
		[IsHashed]
		[ConnectionConfigMap("DocumentsSetMigratingUserAsOwner", PlatformConnectionType.Export)]
		public bool DocumentsSetMigratingUserAsOwner { get; set; }

		#endregion
	}
}
