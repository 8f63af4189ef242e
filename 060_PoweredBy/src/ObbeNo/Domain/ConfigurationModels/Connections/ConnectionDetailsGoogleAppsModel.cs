/*
 * Holds the domain setting for a Google connection, adding it to ConnectionGoogleSettingsBaseModel
 * and implementing IConnectionDetailsGoogleModel. The property carries required, pattern and
 * hashing attributes, and its key name differs by connection type.
 */
namespace PoweredBy.Domain.ConfigurationModels.Connections
{
	using System;
	using Attributes;
	using mireza.Migration.Core;
	using Common;
	using PoweredBy.Domain.Connections;
	using PoweredBy.Localization.Attributes;

	[Serializable]
	public class ConnectionDetailsGoogleAppsModel : ConnectionGoogleSettingsBaseModel, IConnectionDetailsGoogleModel
	{
		#region Properties

		/// <summary>
		/// Export reads the key "GoogleExportDomain" and Import reads "GMailDomain"; the pattern is
		/// the same dotted-host check used for the Azure and Exchange domain names.
		/// </summary>
		[LocalizedRequired]
		[Localization("Configuration.Export_GoogleApps_DomainName_Name",
			"Configuration.Export_GoogleApps_DomainName_Description")]
		[LocalizedRegularExpression(
			@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?(?:[w|W]{0,3}\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
		[IsHashed]
		[ConnectionConfigMap("GoogleExportDomain", PlatformConnectionType.Export)]
		[ConnectionConfigMap("GMailDomain", PlatformConnectionType.Import)]
		public string DomainName { get; set; }

		#endregion

		#region Constructor

		public ConnectionDetailsGoogleAppsModel() { }

		#endregion
	}
}
