/*
 * Holds the advanced import settings for an Exchange or Office target. It adds them to those
 * declared by BaseOfficeExchangeAdvancedModel. Every property is a plain get/set over its own
 * private field: no accessor validates, converts or reads another member, so callers may assign
 * settings in any order. All rules sit in the attributes. Each property carries a localization
 * name/description key pair and a SettingsSection group (MessageOptions, CalendarTimezone,
 * PublicFolderOptions, OneDriveBusinessSharePoint, Office365Groups or OtherOptions). Some also
 * carry range, required, integer-only, regular-expression or per-platform ignore markers.
 * Unassigned fields keep the C# default for their type: 0, false or null.
 */
using PoweredBy.Common.Models;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
using System;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Common.Helper;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class BaseOfficeExchangeImportAdvancedModel : BaseOfficeExchangeAdvancedModel
    {
        /// <summary>
        /// MaxMessageSize has no range or required attribute, unlike the paged and timeout settings
        /// further down. The setter therefore stores any int, including 0 or a negative value, and
        /// this class states no unit for it.
        /// </summary>
        private int _maxMessageSize;
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_MaxMessageSize_Name", "Configuration.Import_OfficeExchange_MaxMessageSize_Desc")]
        [SettingsSection("MessageOptions")]
        public int MaxMessageSize
        {
            get
            {
                return _maxMessageSize;
            }
            set
            {
                _maxMessageSize = value;
            }
        }



        /// <summary>
        /// This flag and the two that follow are independent booleans in MessageOptions. Nothing
        /// here ties them to MaxMessageSize, so trimming stays off by default even when a size is
        /// set.
        /// </summary>
        private bool _trimOversizedHeaders;
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_TrimOversizedHeaders_Name", "Configuration.Import_OfficeExchange_TrimOversizedHeaders_Desc")]
        [SettingsSection("MessageOptions")]
        public bool TrimOversizedHeaders
        {
            get
            {
                return _trimOversizedHeaders;
            }
            set
            {
                _trimOversizedHeaders = value;
            }
        }



        private bool _useChunkedWebRequests;
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_UseChunkedWebRequests_Name", "Configuration.Import_OfficeExchange_UseChunkedWebRequests_Desc")]
        [SettingsSection("MessageOptions")]
        public bool UseChunkedWebRequests
        {
            get
            {
                return _useChunkedWebRequests;
            }
            set
            {
                _useChunkedWebRequests = value;
            }
        }



        /// <summary>
        /// The 2007 setting is typed as StandardTimeZone. The 2010 setting below it is a free
        /// string, and both are grouped under CalendarTimezone.
        /// </summary>
        private StandardTimeZone _exchange2007WsTimeZone;
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_Exchange2007WsTimeZone_Name", "Configuration.Import_OfficeExchange_Exchange2007WsTimeZone_Desc")]
        [SettingsSection("CalendarTimezone")]
        public StandardTimeZone Exchange2007WsTimeZone
        {
            get
            {
                return _exchange2007WsTimeZone;
            }
            set
            {
                _exchange2007WsTimeZone = value;
            }
        }



        /// <summary>
        /// No format, regex or required attribute is attached, so null, empty or any text passes
        /// through the setter unchanged.
        /// </summary>
        private string _exchange2010WsTimeZone;
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_Exchange2010WsTimeZone_Name", "Configuration.Import_OfficeExchange_Exchange2010WsTimeZone_Desc")]
        [SettingsSection("CalendarTimezone")]
        public string Exchange2010WsTimeZone
        {
            get
            {
                return _exchange2010WsTimeZone;
            }
            set
            {
                _exchange2010WsTimeZone = value;
            }
        }



        private bool _stripReceivedHeaders;
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_StripReceivedHeaders_Name", "Configuration.Import_OfficeExchange_StripReceivedHeaders_Desc")]
        [SettingsSection("MessageOptions")]
        public bool StripReceivedHeaders
        {
            get
            {
                return _stripReceivedHeaders;
            }
            set
            {
                _stripReceivedHeaders = value;
            }
        }



        /// <summary>
        /// Stored as whatever RecoverableItemsDestination value is assigned. Until a caller sets
        /// it, the field holds that type's default.
        /// </summary>
        private RecoverableItemsDestination _exchangeWsRecoverableItemsDestination;
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_ExchangeWsRecoverableItemsDestination_Name", "Configuration.Import_OfficeExchange_ExchangeWsRecoverableItemsDestination_Desc")]
        [SettingsSection("MessageOptions")]
        public RecoverableItemsDestination ExchangeWsRecoverableItemsDestination
        {
            get
            {
                return _exchangeWsRecoverableItemsDestination;
            }
            set
            {
                _exchangeWsRecoverableItemsDestination = value;
            }
        }


        /// <summary>
        /// NestPublic and NestedPublicName share the PublicFolderOptions section, but nothing in
        /// this class links them. The name is kept even while NestPublic is false.
        /// </summary>
        private bool _nestPublic;
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_NestPublic_Name", "Configuration.Import_OfficeExchange_NestPublic_Desc")]
        [SettingsSection("PublicFolderOptions")]
        public bool NestPublic
        {
            get
            {
                return _nestPublic;
            }
            set
            {
                _nestPublic = value;
            }
        }

        

        private string _nestedPublicName;
        /// <summary>
        /// The pattern accepts one or more characters, none of which may be &amp;, +, /, ;, :,
        /// &gt;, &lt;, ( or ). For example, "Public Archive" matches, while "Sales/East" and "A(1)"
        /// fail, and an empty string fails because of the +.
        /// </summary>
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_NestedPublicName_Name", "Configuration.Import_OfficeExchange_NestedPublicName_Desc")]
        [LocalizedRegularExpression(@"^[^&+\/;:><()]+$")]
        [SettingsSection("PublicFolderOptions")]
        public string NestedPublicName
        {
            get
            {
                return _nestedPublicName;
            }
            set
            {
                _nestedPublicName = value;
            }
        }

        /// <summary>
        /// The backing field is named _provisionOneDrive, but the property and its localization
        /// keys use SharePointProvisionOneDriveSite. Search by the property name when tracing uses.
        /// </summary>
        private bool _provisionOneDrive;
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointProvisionOneDriveSite_Name", "Configuration.Import_OfficeExchange_SharePointProvisionOneDriveSite_Desc")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public bool SharePointProvisionOneDriveSite
        {
            get
            {
                return _provisionOneDrive;
            }
            set
            {
                _provisionOneDrive = value;
            }
        }



        private int _provisionSitesTimeoutCheck;
        /// <summary>
        /// LocalizedRange is applied here with no arguments. Unlike MicrosoftGraphPageSize and
        /// Office365GroupTimeoutCheck, no bounds are written on this property.
        /// </summary>
        [LocalizedRange()]
        [LocalizedRequired()]
        [IntegerOnly()]
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointProvisionSitesTimeoutCheck_Name", "Configuration.Import_OfficeExchange_SharePointProvisionSitesTimeoutCheck_Desc")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public int SharePointProvisionSitesTimeoutCheck
        {
            get
            {
                return _provisionSitesTimeoutCheck;
            }
            set
            {
                _provisionSitesTimeoutCheck = value;
            }
        }



        private bool _sharePointTruncateFolder;
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointTruncateFolder_Name", "Configuration.Import_OfficeExchange_SharePointTruncateFolder_Desc")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public bool SharePointTruncateFolder
        {
            get
            {
                return _sharePointTruncateFolder;
            }
            set
            {
                _sharePointTruncateFolder = value;
            }
        }


        /// <summary>
        /// The property name, SharePointPreserveFileCreatedModifiedDates, is longer than its field
        /// and its localization key, which both say PreserveFileDates.
        /// </summary>
        private bool _sharePointPreserveFileDates;
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointPreserveFileDates_Name", "Configuration.Import_OfficeExchange_SharePointPreserveFileDates_Desc")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public bool SharePointPreserveFileCreatedModifiedDates
        {
            get
            {
                return _sharePointPreserveFileDates;
            }
            set
            {
                _sharePointPreserveFileDates = value;
            }
        }


        private int _microsoftGraphPageSize;
        /// <summary>
        /// The declared bounds are 1 and 999, so a page size of 0 or 1000 lies outside them.
        /// IgnoreForPlatform lists MigrationPlatformImport.AzureStorage for this setting.
        /// </summary>
        [LocalizedRange(typeof(int), 1, 999)]
        [LocalizedRequired()]
        [IntegerOnly()]
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Export_Microsoft_Graph_Page_Size_Name", "Configuration.Export_Microsoft_Graph_Page_Size_Desc")]
        [SettingsSection("Office365Groups")]
        [IgnoreForPlatform(MigrationPlatformImport.AzureStorage)]
        public int MicrosoftGraphPageSize
        {
            get
            {
                return _microsoftGraphPageSize;
            }
            set
            {
                _microsoftGraphPageSize = value;
            }
        }



        private bool _createOffice365Group;
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_Create_Office_365_Group_Name", "Configuration.Import_Create_Office_365_Group_Desc")]
        [SettingsSection("Office365Groups")]
        [IgnoreForPlatform(MigrationPlatformImport.AzureStorage)]
        public bool CreateOffice365Group
        {
            get
            {
                return _createOffice365Group;
            }
            set
            {
                _createOffice365Group = value;
            }
        }



        private int _groupTimeoutCheck;
        /// <summary>
        /// The lower bound 3 * 60 * 1000 evaluates to 180000 and the upper bound is Int32.MaxValue.
        /// A value of 120000 lies below the range, while 180000 or more lies within it.
        /// </summary>
        [LocalizedRange(typeof(int), 3 * 60 * 1000, Int32.MaxValue)]
        [LocalizedRequired()]
        [IntegerOnly()]
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_Office_365_Group_Timeout_Check_Name", "Configuration.Import_Office_365_Group_Timeout_Check_Desc")]
        [SettingsSection("Office365Groups")]
        [IgnoreForPlatform(MigrationPlatformImport.AzureStorage)]
        public int Office365GroupTimeoutCheck
        {
            get
            {
                return _groupTimeoutCheck;
            }
            set
            {
                _groupTimeoutCheck = value;
            }
        }



        /// <summary>
        /// This flag is in the Office365Groups section, but it has no IgnoreForPlatform marker,
        /// unlike the group settings above it.
        /// </summary>
        private bool _rehydratePrivateChat;
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Rehydrate_Teams_Private_Chats_Name", "Configuration.Rehydrate_Teams_Private_Chats_Desc")]
        [SettingsSection("Office365Groups")]
        public bool RehydrateTeamsPrivateChats
        {
            get
            {
                return _rehydratePrivateChat;
            }
            set
            {
                _rehydratePrivateChat = value;
            }
        }


        /// <summary>
        /// The localization keys describe an Azure Storage account, yet the property is grouped
        /// under OneDriveBusinessSharePoint. There is no required attribute, so it may stay null.
        /// </summary>
        private string _accountName;
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Settings_Azure_Storage_Account_Name", "Configuration.Settings_Azure_Storage_Account_Name_Description")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public string AccountName
        {
            get {
                return _accountName;
            }
            set
            {
                _accountName = value;
            }
        }

        /// <summary>
        /// Stored and returned as a plain string with no required or format attribute. It is paired
        /// with AccountName in the same section.
        /// </summary>
        private string _accountKey;
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Settings_Azure_Storage_Account_Key", "Configuration.Settings_Azure_Storage_Account_Key_Description")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public string AccountKey
        {
            get
            {
                return _accountKey;
            }
            set
            {
                _accountKey = value;
            }
        }





        private bool _sharePointOnlineMigrationApi;
        [LocalizedRequired()]
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointOnlineMigrationApi_Title", "Configuration.Import_OfficeExchange_SharePointOnlineMigrationApi_Description")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public bool SharePointOnlineMigrationApi
        {
            get
            {
                return _sharePointOnlineMigrationApi;
            }
            set
            {
                _sharePointOnlineMigrationApi = value;
            }
        }


        /// <summary>
        /// The property takes a SharePointMigrationApiStorage value and is marked required. It sits
        /// in the same section as the SharePointOnlineMigrationApi flag, but no code here makes one
        /// depend on the other.
        /// </summary>
        private SharePointMigrationApiStorage _sharePointOnlineMigrationApiStorage;
        [LocalizedRequired()]
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointOnlineMigrationApiStorage_Title", "Configuration.Import_OfficeExchange_SharePointOnlineMigrationApiStorage_Description")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public SharePointMigrationApiStorage SharePointOnlineMigrationApiStorage
        {
            get
            {
                return _sharePointOnlineMigrationApiStorage;
            }
            set
            {
                _sharePointOnlineMigrationApiStorage = value;
            }
        }

        /// <summary>
        /// Only a required marker is attached, with no range. The setter stores 0 or negative
        /// seconds as given.
        /// </summary>
        private int _migrationApiStorageRetryBackoffSeconds;
        [LocalizedRequired()]
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_MigrationApiStorageRetryBackoffSeconds_Title", "Configuration.Import_OfficeExchange_MigrationApiStorageRetryBackoffSeconds_Description")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public int MigrationApiStorageRetryBackoffSeconds
        {
            get
            {
                return _migrationApiStorageRetryBackoffSeconds;
            }
            set
            {
                _migrationApiStorageRetryBackoffSeconds = value;
            }
        }
        /// <summary>
        /// Like the backoff above, this has no range attribute, so any int is stored. How the count
        /// and the backoff combine is not expressed in this class.
        /// </summary>
        private int _migrationApiStorageRetryCount;
        [LocalizedRequired()]
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_MigrationApiStorageRetryCount_Title", "Configuration.Import_OfficeExchange_MigrationApiStorageRetryCount_Description")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public int MigrationApiStorageRetryCount
        {
            get
            {
                return _migrationApiStorageRetryCount;
            }
            set
            {
                _migrationApiStorageRetryCount = value;
            }
        }

        private string _orphanedItemsFolder;
        /// <summary>
        /// The localization keys use the wording ConsolidatedLongPaths rather than the property
        /// name. Search by those keys when looking for the UI text of OrphanedItemsFolder.
        /// </summary>
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_ConsolidatedLongPaths_Name", "Configuration.Import_OfficeExchange_ConsolidatedLongPaths_Desc")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public string OrphanedItemsFolder
        {
            get
            {
                return _orphanedItemsFolder;
            }
            set
            {
                _orphanedItemsFolder = value;
            }
        }

        private bool _sharePointDocumentMetadata;
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_DocumentMetadata_Name", "Configuration.Import_OfficeExchange_DocumentMetadata_Desc")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        public bool SharePointDocumentMetadata
        {
            get
            {
                return _sharePointDocumentMetadata;
            }
            set
            {
                _sharePointDocumentMetadata = value;
            }
        }

        private bool _sharePointPatchPermissions;
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_OfficeExchange_SharePointPatchPermissions_Name", "Configuration.Import_OfficeExchange_SharePointPatchPermissions_Desc")]
        [SettingsSection("OneDriveBusinessSharePoint")]
        [IgnoreForPlatform(MigrationPlatformExport.LotusNotes, MigrationPlatformImport.AzureStorage)]
        public bool SharePointPatchPermissions
        {
            get
            {
                return _sharePointPatchPermissions;
            }
            set
            {
                _sharePointPatchPermissions = value;
            }
        }

        private string _sharePointDefaultDocumentLibraryName;
        /// <summary>
        /// Despite the SharePoint prefix, this setting is grouped under Office365Groups. It carries
        /// the same two-platform ignore marker as SharePointPatchPermissions.
        /// </summary>
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.SharePointDefaultDocumentLibraryName_Name", "Configuration.SharePointDefaultDocumentLibraryName_Desc")]
        [SettingsSection("Office365Groups")]
        [IgnoreForPlatform(MigrationPlatformExport.LotusNotes, MigrationPlatformImport.AzureStorage)]
        public string SharePointDefaultDocumentLibraryName
        {
            get
            {
                return _sharePointDefaultDocumentLibraryName;
            }
            set
            {
                _sharePointDefaultDocumentLibraryName = value;
            }
        }

        private bool _createUsers;
        /// <summary>
        /// This is the only property in the OtherOptions section. It defaults to false until
        /// assigned.
        /// </summary>
        [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Import_Exchange_CreateUsers_Name", "Configuration.Import_Exchange_CreateUsers_Desc")]
        [SettingsSection("OtherOptions")]
        public bool CreateUsers
        {
            get
            {
                return _createUsers;
            }
            set
            {
                _createUsers = value;
            }
        }
    }
}
