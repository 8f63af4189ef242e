using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
	/// <summary>
	/// Advanced export settings for Exchange and Office 365 sources, grouped by SettingsSection
	/// into account, plan, groups and SharePoint panels.
	/// </summary>
	public class OfficeExportAdvancedModel : BaseOfficeExchangeAdvancedExportModel
	{
		[LocalizationAttribute("Configuration.Export_Exchange_Version_Name", "Configuration.Export_Exchange_Version_Desc")]
		[SettingsSection("AccountDetails")]
		public ExchangeVersion SelectedExchangeVersion { get; set; }

		/// <summary>
		/// Scheme and "://" are optional and the top-level domain must be two or three letters, so
		/// "outlook.office365.com" passes but a four-letter TLD fails. Shown under account details
		/// for WorkMail exports, otherwise plan details, and hidden for WorkDocs.
		/// </summary>
		[LocalizationAttribute("Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Name", "Configuration.Export_OfficeExchange_AutoDiscoveryUrl_Desc")]
		[LocalizedRegularExpressionAttribute(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\:\/\/)?[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
		[SettingsSection("PlanDetails")]
		public string AutoDiscoveryUrl { get; set; }

		/// <summary>
		/// An enumeration value instructing the export of Office365 Groups (Skype Teams) chat logs to
		/// either HTML or Rich Text format.
		/// </summary>
		[LocalizationAttribute("Configuration.Export_Channel_Message_Type_Name", "Configuration.Export_Channel_Message_Type_Desc")]
		[SettingsSection("Office365Groups")]
		public ExportChatMessage ExportChannelMessageType { get; set; }

		/// <summary>
		/// A boolean instructing if Skype (MS Teams) planner is to be migrated.
		/// </summary>
		[LocalizationAttribute("Configuration.Export_Teams_Planner_Name", "Configuration.Export_Teams_Planner_Desc")]
		[SettingsSection("Office365Groups")]
		public bool ExportTeamsPlanner { get; set; }

		/// <summary>
		/// An enumeration indicating whether to use the read or readWrite scoped Microsoft Teams API.
		/// </summary>
		[LocalizationAttribute("Configuration.Teams_Api_Licensing_Model_Name", "Configuration.Teams_Api_Licensing_Model_Desc")]
		[SettingsSection("Office365Groups")]
		public TeamsApiLicensingModelType TeamsApiLicensingModel { get; set; }

		/// <summary>
		/// Variable to determine the number of items are sent back in a batch from Microsoft Graph.
		/// </summary>
		[LocalizedRangeAttribute(typeof(int), 1L, 999L)]
		[LocalizedRequired]
		[IntegerOnly]
		[LocalizationAttribute("Configuration.Export_Microsoft_Graph_Page_Size_Name", "Configuration.Export_Microsoft_Graph_Page_Size_Desc")]
		[SettingsSection("Office365Groups")]
		public int MicrosoftGraphPageSize { get; set; }

		/// <summary>
		/// Azure storage account name; appears to be used alongside AccountKey for the SharePoint
		/// Online migration API upload path.
		/// </summary>
		[LocalizationAttribute("Configuration.Settings_Azure_Storage_Account_Name", "Configuration.Settings_Azure_Storage_Account_Name_Description")]
		[SettingsSection("OneDriveBusinessSharePoint")]
		public string AccountName { get; set; }

		/// <summary>
		/// Storage account key, entered together with AccountName.
		/// </summary>
		[LocalizationAttribute("Configuration.Settings_Azure_Storage_Account_Key", "Configuration.Settings_Azure_Storage_Account_Key_Description")]
		[SettingsSection("OneDriveBusinessSharePoint")]
		public string AccountKey { get; set; }

		/// <summary>
		/// Use the Microsoft Migration API to intelligently migrate OneDrive (and other resources).  Only to be used on tenant-tenant
		/// migrations when SharePoint Admin permissions are available.
		/// </summary>
		[LocalizedRequired]
		[LocalizationAttribute("Configuration.Export_OfficeExchange_SharePointOnlineMigrationApi_Title", "Configuration.Export_OfficeExchange_SharePointOnlineMigrationApi_Description")]
		[SettingsSection("OneDriveBusinessSharePoint")]
		public bool SharePointOnlineMigrationApi { get; set; }

		/// <summary>
		/// The number of seconds to backoff before retrying file upload to Azure Migration Storage.
		/// </summary>
		[LocalizedRequired]
		[LocalizationAttribute("Configuration.Export_OfficeExchange_MigrationApiStorageRetryBackoffSeconds_Title", "Configuration.Export_OfficeExchange_MigrationApiStorageRetryBackoffSeconds_Description")]
		[SettingsSection("OneDriveBusinessSharePoint")]
		public int MigrationApiStorageRetryBackoffSeconds { get; set; }

		/// <summary>
		/// How often should the Migrator attempt retry on file upload to Azure Migration Storage.
		/// </summary>
		[LocalizedRequired]
		[LocalizationAttribute("Configuration.Export_OfficeExchange_MigrationApiStorageRetryCount_Title", "Configuration.Export_OfficeExchange_MigrationApiStorageRetryCount_Description")]
		[SettingsSection("OneDriveBusinessSharePoint")]
		public int MigrationApiStorageRetryCount { get; set; }

		/// <summary>
		/// Hidden on WorkDocs, WorkMail, Teams and every on-premises SharePoint export or import
		/// platform listed, so it only appears for the remaining Office platforms.
		/// </summary>
		[LocalizationAttribute("Configuration.SharePointDefaultDocumentLibraryName_Name", "Configuration.SharePointDefaultDocumentLibraryName_Source_Desc")]
		[SettingsSection("Office365Groups")]
		public string SharePointDefaultDocumentLibraryName { get; set; }

		/// <summary>
		/// Switches Teams content to direct migration.
		/// </summary>
		[LocalizationAttribute("Configuration.Teams_Direct_Migration_Name", "Configuration.Teams_Direct_Migration_Desc")]
		[SettingsSection("Office365Groups")]
		public bool TeamsDirectMigration { get; set; }

		/// <summary>
		/// Controls whether channel tabs are exported along with Teams content.
		/// </summary>
		[LocalizationAttribute("Configuration.Export_Team_Channel_Tabs_Name", "Configuration.Export_Team_Channel_Tabs_Desc")]
		[SettingsSection("Office365Groups")]
		public bool ExportTeamChannelTabs { get; set; }

		/// <summary>
		/// Finalize step of the Teams direct migration.
		/// </summary>
		[LocalizationAttribute("Configuration.Finalize_Teams_Direct_Migration_Name", "Configuration.Finalize_Teams_Direct_Migration_Desc")]
		[SettingsSection("Office365Groups")]
		public bool FinalizeTeamsDirectMigration { get; set; }
	}
}
