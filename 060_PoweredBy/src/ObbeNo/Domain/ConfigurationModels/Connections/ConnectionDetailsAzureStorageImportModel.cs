/*
 * Describes the account and storage details for an Azure Storage import connection: domain,
 * account name, account key, Azure environment and container. Every property is marked required
 * and is tagged with localization keys, a settings section and a connection config map key. Three
 * string properties also carry a regular expression on their allowed format. The class is marked
 * Serializable and extends ConnectionsDetailsBase.
 */
using System;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Connections {
    [Serializable]
    public class ConnectionDetailsAzureStorageImportModel : ConnectionsDetailsBase {
        [LocalizedRequired]
        [Localization("Configuration.Settings_Azure_Storage_Domain_Name",
            "Configuration.Settings_Azure_Storage_Domain_Name_Description")]
        [LocalizedRegularExpression(
                "^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\\:\\/\\/)?(?:[w|W]{0,3}\\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
        [IsHashed]
        [SettingsSection("AccountDetails")]
        [ConnectionConfigMap("AzureStorageDomainNameImport", PlatformConnectionType.GmailImport)]
        public string DomainName { get; set; }

        [LocalizedRequired]
        [Localization("Configuration.Settings_Azure_Storage_Account_Name",
            "Configuration.Settings_Azure_Storage_Account_Name_Description")]
        [LocalizedRegularExpression("^[a-zA-Z0-9]{3,24}$")]
        [IsHashed]
        [SettingsSection("AccountDetails")]
        [ConnectionConfigMap("AzureStorageAccountNameImport", PlatformConnectionType.GoogleCloudStorageExport)]
        public string AccountName { get; set; }

        /// <summary>
        /// The key has no format pattern, unlike the account name above, which must be 3 to 24
        /// ASCII letters or digits; the key and the later properties use IsHashed(true), while the
        /// domain and account name use the form with no argument.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Settings_Azure_Storage_Account_Key",
            "Configuration.Settings_Azure_Storage_Account_Key_Description")]
        [IsHashed(true)]
        [SettingsSection("AccountDetails")]
        [ConnectionConfigMap("AzureStorageAccountKeyImport", PlatformConnectionType.GoogleCloudStorageExport)]
        public string AccountKey { get; set; }

        [LocalizedRequired]
        [Localization("Configuration.AzureStorage_AzureEnvironment_Name", "Configuration.AzureStorage_AzureEnvironment_Desc")]
        [IsHashed(true)]
        [SettingsSection("AzureStorageDetails")]
        [ConnectionConfigMap("AzureStorageEnvironmentImport", PlatformConnectionType.GoogleCloudStorageExport)]
        public AzureEnvironment AzureEnvironment { get; set; }

        /// <summary>
        /// A name matches only when it is 3 to 63 characters long, made of lowercase letters,
        /// digits and hyphens, starts and ends with a letter or digit, and has no "--" anywhere:
        /// "my-container" passes, while "ab", "a--b" and "-abc" fail.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Settings_Azure_Storage_Container_Name",
            "Configuration.Settings_Azure_Storage_Container_Name_Description")]
        [LocalizedRegularExpression("^[a-z0-9](?!.*--)[a-z0-9-]{1,61}[a-z0-9]$")]
        [IsHashed(true)]
        [SettingsSection("AzureStorageDetails")]
        [ConnectionConfigMap("AzureStorageContainerNameImport", PlatformConnectionType.GoogleCloudStorageExport)]
        public string ContainerName { get; set; }
    }
}
