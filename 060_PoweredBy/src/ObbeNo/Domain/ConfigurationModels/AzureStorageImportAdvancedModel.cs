/*
 * Holds the optional advanced settings for an Azure Storage import: a file-size limit, object
 * compression, and two separate groups of encryption settings. Each property carries localization
 * keys for its label and description, plus a settings section name that groups it with the others
 * sharing that name. None of these properties is marked required.
 */
using PoweredBy.Common.Enums;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class AzureStorageImportAdvancedModel
    {
        /// <summary>
        /// Accepted sizes run from 1 to 214748364800, so zero or a negative value is rejected. Both
        /// bounds are cast to long to match the property type, and the upper bound is above int's
        /// maximum anyway.
        /// </summary>
        [Localization("Configuration.Import_Azure_Storage_Max_File_Size", "Configuration.Import_Azure_Storage_Max_File_Size_Description")]
        [LocalizedRange(typeof(long), (long)1, (long)214748364800)]
        [SettingsSection("StorageOptions")]
        public long MaxFileSize { get; set; }

        [Localization("Configuration.Import_Azure_Storage_Compress_Objects", "Configuration.Import_Azure_Storage_Compress_Objects_Description")]
        [SettingsSection("StorageOptions")]
        public bool CompressObjects { get; set; }

        /// <summary>
        /// The key URL, client id, client secret and tenant id below all share the
        /// AzureKeyVaultEncryptionOptions section, apart from the key file path at the end.
        /// </summary>
        [Localization("Configuration.Import_Azure_Storage_Encryption_Key_Url", "Configuration.Import_Azure_Storage_Encryption_Key_Url_Description")]
        [SettingsSection("AzureKeyVaultEncryptionOptions")]
        public string KeyUrl { get; set; }

        [Localization("Configuration.Import_Azure_Storage_Encryption_Client_Id", "Configuration.Import_Azure_Storage_Encryption_Client_Id_Description")]
        [SettingsSection("AzureKeyVaultEncryptionOptions")]
        public string ClientId { get; set; }

        [Localization("Configuration.Import_Azure_Storage_Encryption_Client_Secret", "Configuration.Import_Azure_Storage_Encryption_Client_Secret_Description")]
        [SettingsSection("AzureKeyVaultEncryptionOptions")]
        public string ClientSecret { get; set; }

        [Localization("Configuration.AzureStorage_TenantId_Name", "Configuration.AzureStorage_TenantId_Desc")]
        [SettingsSection("AzureKeyVaultEncryptionOptions")]
        public string AzureStorageTenantIdImport { get; set; }

        /// <summary>
        /// Besides its section, this path is also declared as a file setting under its own name,
        /// with an API-specific description key.
        /// </summary>
        [Localization("Configuration.Import_Azure_Storage_Encryption_Key_File_Path", "Configuration.Import_Azure_Storage_Encryption_Key_File_Path_Description")]
        [SettingsSection("CustomerSuppliedKeyEncryptionOptions")]
        [File("AzureCloudStorageEncryptionKeyPathImport", SettingsType.Tool, "Configuration.Import_Azure_Storage_Encryption_Key_File_Path_Description_API", false)]
        public string EncryptionKeyFilePath { get; set; }
    }
}
