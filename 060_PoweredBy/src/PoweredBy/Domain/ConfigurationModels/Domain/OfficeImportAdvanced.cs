/*
 * Holds the advanced settings for an Office/Exchange import on top of
 * BaseOfficeExchangeAdvancedImport, using the same localization, ConfigurationMap and
 * SettingsSection attributes as OfficeExportAdvanced. Where both classes have a setting, the
 * import map key is the export key without the Export suffix. FinalizeTeamsDirectMigration and
 * ExportTeamChannelTabs are exceptions: they use identical keys in both classes. Every value-type
 * property is nullable, so each can stay unset.
 */
using mireza.Common;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
namespace PoweredBy.Domain.ConfigurationModels.Domain
{
	public class OfficeImportAdvanced : BaseOfficeExchangeAdvancedImport
	{
		[Localization("Configuration.Import_Exchange_Version_Name", "Configuration.Import_Exchange_Version_Desc")]
		[ConfigurationMap("ExchangeWsRequestVersion")]
		[SettingsSection("AccountDetails")]
		public ExchangeVersion? SelectedExchangeVersion {get;set;}

		/// <summary>
		/// Unlike the export class, this property has no RegularExpression attribute.
		/// OfficeImportAdvancedValidator checks it against the same pattern written inline, and its
		/// localization keys are the export ones.
		/// </summary>
		[Localization("Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Name", "Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Desc")]
		[ConfigurationMap("ExchangeWsAutoDiscoveryUrl")]
		[SettingsSection("AccountDetails")]
		public string AutoDiscoveryUrl {get;set;}

		[Localization("Configuration.Import_Create_Office_365_Group_Name", "Configuration.Import_Create_Office_365_Group_Desc")]
		[ConfigurationMap("CreateOffice365Group")]
		[SettingsSection("Office365Groups")]
		public bool? CreateOffice365Group {get;set;}

		[Localization("Configuration.Rehydrate_Teams_Private_Chats_Name", "Configuration.Rehydrate_Teams_Private_Chats_Desc")]
		[ConfigurationMap("RehydrateTeamsPrivateChats")]
		[SettingsSection("Office365Groups")]
		public bool? RehydrateTeamsPrivateChats {get;set;}

		[Localization("Configuration.Import_OfficeExchange_Document_Versions_Name", "Configuration.Import_OfficeExchange_Document_Versions_Desc")]
		[ConfigurationMap("PreviousDocumentVersions")]
		[SettingsSection("OneDriveBusinessSharePoint")]
		public DocumentVersions? PreviousDocumentVersions {get;set;}

		/// <summary>
		/// Uses LocalizationSettingWarning instead of Localization, which adds a third key for
		/// warning text next to the name and description. It sits in the same section as
		/// PreviousDocumentVersions.
		/// </summary>
		[LocalizationSettingWarning("Configuration.Import_OfficeExchange_Document_Versions_Enabled_Name", "Configuration.Import_OfficeExchange_Document_Versions_Enabled_Desc", "Configuration.Import_OfficeExchange_Document_Versions_Enabled_Setting_Warning")]
		[ConfigurationMap("PreviousDocumentVersionsEnabled")]
		[SettingsSection("OneDriveBusinessSharePoint")]
		public bool? PreviousDocumentVersionsEnabled {get;set;}

		[Localization("Configuration.Finalize_Teams_Direct_Migration_Name", "Configuration.Finalize_Teams_Direct_Migration_Desc")]
		[ConfigurationMap("FinalizeTeamsDirectMigration")]
		[SettingsSection("Office365Groups")]
		public bool? FinalizeTeamsDirectMigration {get;set;}

		[Localization("Configuration.Export_Team_Channel_Tabs_Name", "Configuration.Export_Team_Channel_Tabs_Desc")]
		[ConfigurationMap("ExportTeamChannelTabs")]
		[SettingsSection("Office365Groups")]
		public bool? ExportTeamChannelTabs {get;set;}
	}
}
