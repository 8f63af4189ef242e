/*
 * Holds the settings for an Azure Storage connection as attribute-decorated properties on
 * ConnectionsDetailsBase, with no behaviour of its own. Each property pairs a localization key
 * pair with one ConnectionConfigMap per connection type, so one value is reachable under a
 * separate key name for Export, Import and, except DomainName, ImportReport. Format checks sit in
 * the regular-expression attributes, not in code.
 */
using PoweredBy.Domain.Attributes;
using System;

namespace PoweredBy.Domain.ConfigurationModels.Connections
{
	using mireza.Migration.Core;
	using PoweredBy.Localization.Attributes;

	[Serializable]
	public class ConnectionDetailsAzureStorageModel : ConnectionsDetailsBase
	{
		#region Properties

		/// <summary>
		/// The pattern takes an optional http or https scheme in any letter case, an optional
		/// "://", then one or more dot-ended labels and a final label of at least two characters,
		/// so "example.com" passes and "localhost" fails for lacking a dot.
		/// </summary>
		[LocalizedRequired]
		[Localization("Configuration.Settings_Azure_Storage_Domain_Name",
			"Configuration.Settings_Azure_Storage_Domain_Name_Description")]
		[LocalizedRegularExpression(
			@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?(?:[w|W]{0,3}\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
		[IsHashed]
		[ConnectionConfigMap("AzureStorageDomainNameExport", PlatformConnectionType.Export)]
		[ConnectionConfigMap("AzureStorageDomainNameImport", PlatformConnectionType.Import)]
		public string DomainName { get; set; }

		/// <summary>
		/// The value must be 3 to 24 ASCII letters or digits, so "store01" passes and "my-store"
		/// fails; ImportReport reuses the Import key name.
		/// </summary>
		[LocalizedRequired]
		[Localization("Configuration.Settings_Azure_Storage_Account_Name",
			"Configuration.Settings_Azure_Storage_Account_Name_Description")]
		[LocalizedRegularExpression(@"^[a-zA-Z0-9]{3,24}$")]
		[IsHashed]
		[ConnectionConfigMap("AzureStorageAccountNameExport", PlatformConnectionType.Export)]
		[ConnectionConfigMap("AzureStorageAccountNameImport", PlatformConnectionType.Import)]
		[ConnectionConfigMap("AzureStorageAccountNameImport", PlatformConnectionType.ImportReport)]
		public string AccountName { get; set; }

		/// <summary>
		/// AccountKey has no format pattern, and it is the only property here marked
		/// WriteOnlySecret, which is given the name "StorageAccountKey".
		/// </summary>
		[LocalizedRequired]
		[Localization("Configuration.Settings_Azure_Storage_Account_Key",
			"Configuration.Settings_Azure_Storage_Account_Key_Description")]
		[IsHashed(true)]
		[ConnectionConfigMap("AzureStorageAccountKeyExport", PlatformConnectionType.Export)]
		[ConnectionConfigMap("AzureStorageAccountKeyImport", PlatformConnectionType.Import)]
		[ConnectionConfigMap("AzureStorageAccountKeyImport", PlatformConnectionType.ImportReport)]
		[PoweredBy.Domain.Attributes.WriteOnlySecret("StorageAccountKey")]
		public string AccountKey { get; set; }

		/// <summary>
		/// The value must be 3 to 63 characters, with a lowercase letter or digit at each end and
		/// lowercase letters, digits or hyphens between; the lookahead rejects any "--", so
		/// "logs-archive" passes while "Logs" and "a--b" fail.
		/// </summary>
		[LocalizedRequired]
		[Localization("Configuration.Settings_Azure_Storage_Container_Name",
			"Configuration.Settings_Azure_Storage_Container_Name_Description")]
		[LocalizedRegularExpression(@"^[a-z0-9](?!.*--)[a-z0-9-]{1,61}[a-z0-9]$")]
		[IsHashed(true)]
		[ConnectionConfigMap("AzureStorageContainerNameExport", PlatformConnectionType.Export)]
		[ConnectionConfigMap("AzureStorageContainerNameImport", PlatformConnectionType.Import)]
		[ConnectionConfigMap("AzureStorageContainerNameImport", PlatformConnectionType.ImportReport)]
		public string ContainerName { get; set; }

		[LocalizedRequired]
		[Localization("Configuration.AzureStorage_AzureEnvironment_Name",
			"Configuration.AzureStorage_AzureEnvironment_Desc")]
		[IsHashed(true)]
		[ConnectionConfigMap("AzureStorageEnvironmentExport", PlatformConnectionType.Export)]
		[ConnectionConfigMap("AzureStorageEnvironmentImport", PlatformConnectionType.Import)]
		[ConnectionConfigMap("AzureStorageEnvironmentImport", PlatformConnectionType.ImportReport)]
		public AzureEnvironment AzureEnvironment { get; set; }
		#endregion

		#region Constructor

		public ConnectionDetailsAzureStorageModel() { }

		#endregion
	}
}
