/*
 * Holds the advanced settings for an Office/Exchange export, adding account, Microsoft Graph,
 * Teams and OneDrive/SharePoint options to BaseOfficeExchangeAdvancedExport. Each property carries
 * a pair of localization keys and a SettingsSection name that groups it, and all but two also
 * carry a ConfigurationMap key. Every value-type property is nullable, so it can stay unset
 * instead of taking a default. Only AutoDiscoveryUrl and MicrosoftGraphPageSize have validation
 * attributes, and OfficeExportAdvancedValidator checks each of them only when it holds a value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using FluentValidation;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Domain.Extensions;
using PoweredBy.Localization.Attributes;
namespace PoweredBy.Domain.ConfigurationModels.Domain
{
	public class OfficeExportAdvanced : BaseOfficeExchangeAdvancedExport
	{
		[Localization("Configuration.Export_Exchange_Version_Name", "Configuration.Export_Exchange_Version_Desc")]
		[ConfigurationMap("ExchangeWsRequestVersionExport")]
		[SettingsSection("AccountDetails")]
		public ExchangeVersion? SelectedExchangeVersion {get;set;}

		[Localization("Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Name", "Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Desc")]
		[ConfigurationMap("ExchangeWsAutoDiscoveryUrlExport")]
		[SettingsSection("AccountDetails")]
		[RegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\\:\\/\\/)?[a-zA-Z0-9\\-\\.]+\\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*$")]
		public string AutoDiscoveryUrl {get;set;}

		/// <summary>
		/// Range bounds are inclusive, so 1 and 999 pass while 0 and 1000 fail. The validator's
		/// rule for this property is skipped when it is null.
		/// </summary>
		[Localization("Configuration.Export_Microsoft_Graph_Page_Size_Name", "Configuration.Export_Microsoft_Graph_Page_Size_Desc")]
		[ConfigurationMap("MicrosoftGraphPageSizeExport")]
		[SettingsSection("Office365Groups")]
		[Range(1, 999)]
		public int? MicrosoftGraphPageSize {get;set;}

		/// <summary>
		/// Unlike its neighbours it has no ConfigurationMap key, and neither does
		/// TeamsApiLicensingModel.
		/// </summary>
		[Localization("Configuration.Export_Channel_Message_Type_Name", "Configuration.Export_Channel_Message_Type_Desc")]
		[SettingsSection("Office365Groups")]
		public ExportChatMessage? ExportChannelMessageType {get;set;}

		[Localization("Configuration.Export_Teams_Planner_Name", "Configuration.Export_Teams_Planner_Desc")]
		[ConfigurationMap("ExportTeamsPlanner")]
		[SettingsSection("Office365Groups")]
		public bool? ExportTeamsPlanner {get;set;}

		[Localization("Configuration.Teams_Api_Licensing_Model_Name", "Configuration.Teams_Api_Licensing_Model_Desc")]
		[SettingsSection("Office365Groups")]
		public TeamsApiLicensingModelType? TeamsApiLicensingModel {get;set;}

		[Localization("Configuration.Teams_Direct_Migration_Name", "Configuration.Teams_Direct_Migration_Desc")]
		[ConfigurationMap("TeamsDirectMigration")]
		[SettingsSection("Office365Groups")]
		public bool? TeamsDirectMigration {get;set;}

		[Localization("Configuration.Finalize_Teams_Direct_Migration_Name", "Configuration.Finalize_Teams_Direct_Migration_Desc")]
		[ConfigurationMap("FinalizeTeamsDirectMigration")]
		[SettingsSection("Office365Groups")]
		public bool? FinalizeTeamsDirectMigration {get;set;}

		[Localization("Configuration.Export_Team_Channel_Tabs_Name", "Configuration.Export_Team_Channel_Tabs_Desc")]
		[ConfigurationMap("ExportTeamChannelTabs")]
		[SettingsSection("Office365Groups")]
		public bool? ExportTeamChannelTabs {get;set;}

		[Localization("Configuration.Export_OfficeExchange_SharePointOnlineMigrationApi_Title", "Configuration.Export_OfficeExchange_SharePointOnlineMigrationApi_Description")]
		[ConfigurationMap("SharePointOnlineMigrationApiExport")]
		[SettingsSection("OneDriveBusinessSharePoint")]
		public bool? SharePointOnlineMigrationApi {get;set;}

		/// <summary>
		/// The retry values and the storage account name and key carry no range or format
		/// attribute, and OfficeExportAdvancedValidator's own rules do not touch them.
		/// </summary>
		[Localization("Configuration.Export_OfficeExchange_MigrationApiStorageRetryBackoffSeconds_Title", "Configuration.Export_OfficeExchange_MigrationApiStorageRetryBackoffSeconds_Description")]
		[ConfigurationMap("SharePointOnlineMigrationApiStorageRetryBackoffSecondsExport")]
		[SettingsSection("OneDriveBusinessSharePoint")]
		public int? MigrationApiStorageRetryBackoffSeconds {get;set;}

		[Localization("Configuration.Export_OfficeExchange_MigrationApiStorageRetryCount_Title", "Configuration.Export_OfficeExchange_MigrationApiStorageRetryCount_Description")]
		[ConfigurationMap("SharePointOnlineMigrationApiStorageRetryCountExport")]
		[SettingsSection("OneDriveBusinessSharePoint")]
		public int? MigrationApiStorageRetryCount {get;set;}

		[Localization("Configuration.Settings_Azure_Storage_Account_Name", "Configuration.Settings_Azure_Storage_Account_Name_Description")]
		[ConfigurationMap("SharePointOnlineMigrationApiStorageAccountNameExport")]
		[SettingsSection("OneDriveBusinessSharePoint")]
		public string AccountName {get;set;}

		[Localization("Configuration.Settings_Azure_Storage_Account_Key", "Configuration.Settings_Azure_Storage_Account_Key_Description")]
		[ConfigurationMap("SharePointOnlineMigrationApiStorageAccountKeyExport")]
		[SettingsSection("OneDriveBusinessSharePoint")]
		public string AccountKey {get;set;}

		[Localization("Configuration.SharePointDefaultDocumentLibraryName_Name", "Configuration.SharePointDefaultDocumentLibraryName_Source_Desc")]
		[ConfigurationMap("SharePointDefaultDocumentLibraryNameExport")]
		[SettingsSection("OneDriveBusinessSharePoint")]
		public string SharePointDefaultDocumentLibraryName {get;set;}
	}
}
