/*
 * Advanced export options for the Azure storage settings: a page size, a key URL and client
 * credentials, a tenant id, and a decryption key file path, each tagged with localization keys and
 * a settings section.
 */
using PoweredBy.Common.Enums;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class AzureStorageExportAdvancedModel
    {
        [LocalizedRange(1, 1000)]
        [Localization("Configuration.Export_Azure_Storage_Page_Size",
            "Configuration.Export_Azure_Storage_Page_Size_Description")]
        [SettingsSection("Options")]
        public int PageSize { get; set; }

        /// <summary>
        /// A loose URL pattern: an optional http, https or ftp scheme in any letter case, an
        /// optional ://, a dotted host, and optional port and path characters.
        /// </summary>
        [Localization("Configuration.Export_Azure_Storage_Encryption_Key_Url", "Configuration.Export_Azure_Storage_Encryption_Key_Url_Description")]
        [LocalizedRegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\:\/\/)?[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
        [SettingsSection("AzureKeyVaultDecryptionOptions")]
        public string KeyUrl { get; set; }

        /// <summary>
        /// Accepts a GUID written as hex groups of 8, 4, 4, 4 and 12 digits separated by hyphens,
        /// with optional surrounding braces.
        /// </summary>
        [Localization("Configuration.Export_Azure_Storage_Encryption_Client_Id", "Configuration.Export_Azure_Storage_Encryption_Client_Id_Description")]
        [LocalizedRegularExpression(@"^[{]?[0-9a-fA-F]{8}-([0-9a-fA-F]{4}-){3}[0-9a-fA-F]{12}[}]?$")]
        [SettingsSection("AzureKeyVaultDecryptionOptions")]
        public string ClientId { get; set; }

        [Localization("Configuration.Export_Azure_Storage_Encryption_Client_Secret", "Configuration.Export_Azure_Storage_Encryption_Client_Secret_Description")]
        [SettingsSection("AzureKeyVaultDecryptionOptions")]
        public string ClientSecret { get; set; }

        [Localization("Configuration.AzureStorage_TenantId_Name", "Configuration.AzureStorage_TenantId_Desc")]
        [SettingsSection("AzureKeyVaultEncryptionOptions")]
        public string AzureStorageTenantIdExport { get; set; }

        /// <summary>
        /// Carries a File attribute with the name AzureCloudStorageDecryptionKeyPathExport and
        /// SettingsType.DecryptionOptions, alongside its CustomerSuppliedKeyDecryptionOptions
        /// section.
        /// </summary>
        [Localization("Configuration.Export_Azure_Cloud_Storage_Decryption_Key_File_Path", "Configuration.Export_Azure_Cloud_Storage_Decryption_Key_File_Path_Description")]
        [File("AzureCloudStorageDecryptionKeyPathExport", SettingsType.DecryptionOptions, "Configuration.Export_Azure_Cloud_Storage_Decryption_Key_File_Path_Description_API", false)]
        [SettingsSection("CustomerSuppliedKeyDecryptionOptions")]
        public string DecryptionKeyFilePath { get; set; }
    }
}
