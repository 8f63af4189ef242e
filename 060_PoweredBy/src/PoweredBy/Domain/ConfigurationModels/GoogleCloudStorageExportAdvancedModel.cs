/*
 * Holds the advanced options for exporting through Google Cloud Storage: a page size and the path
 * of a decryption key file. Attributes on each property give its localization keys and settings
 * section, and the key path also gets a file registration.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
    using PoweredBy.Common.Enums;
    using PoweredBy.Domain.ZenroVoApi.Attributes;
    using PoweredBy.Localization.Attributes;

    public class GoogleCloudStorageExportAdvancedModel
    {
        private int pageSize;
        private string decryptionKeyFilePath;
        public GoogleCloudStorageExportAdvancedModel()
        {
        }

        /// <summary>
        /// The declared range is 1 to 1000 inclusive, and the int field starts at 0, so a model
        /// built with the default constructor sits outside that range until a page size is
        /// assigned.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Export_Google_Cloud_Storage_Page_Size", "Configuration.Export_Google_Cloud_Storage_Page_Size_Description")]
        [LocalizedRange(1, 1000)]
        [SettingsSection("GoogleCloudStorageOptions")]
        public int PageSize
        {
            get
            {
                return pageSize;
            }

            set
            {
                pageSize = value;
            }
        }

        /// <summary>
        /// Not marked required, so the path may stay null; its File attribute registers it under an
        /// Export-named key with SettingsType.In.
        /// </summary>
        [Localization("Configuration.Export_Google_Cloud_Storage_Decryption_Key_File_Path", "Configuration.Export_Google_Cloud_Storage_Decryption_Key_File_Path_Description")]
        [SettingsSection("DecryptionOptions")]
        [File("GoogleCloudStorageDecryptionKeyPathExport", SettingsType.In, "Configuration.Export_Google_Cloud_Storage_Decryption_Key_File_Path_Description_API", false)]
        public string DecryptionKeyFilePath
        {
            get
            {
                return decryptionKeyFilePath;
            }

            set
            {
                decryptionKeyFilePath = value;
            }
        }

    }
}
