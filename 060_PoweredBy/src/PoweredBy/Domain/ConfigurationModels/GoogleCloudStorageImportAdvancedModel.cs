/*
 * Holds the advanced options for importing into Google Cloud Storage: a maximum file size, whether
 * to compress objects, and two optional encryption settings, a KMS key name and an encryption key
 * file path. Only the first two carry LocalizedRequired, and the encryption pair is grouped in the
 * EncryptionOptions section.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
    using PoweredBy.Domain.ZenroVoApi.Attributes;
    using PoweredBy.Localization.Attributes;
    using PoweredBy.Common.Enums;

    public class GoogleCloudStorageImportAdvancedModel
    {
        private long maxFileSize;
        private bool compressObjects;
        private string encryptionKeyFilePath;
        private string kmsKeyFullName;

        public GoogleCloudStorageImportAdvancedModel()
        {
        }

        /// <summary>
        /// typeof(long) makes the bounds long values, which lets the upper bound go past
        /// int.MaxValue; the lower bound of 1 rules out zero, and zero is also the field's starting
        /// value.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Import_Google_Cloud_Storage_Max_File_Size", "Configuration.Import_Google_Cloud_Storage_Max_File_Size_Description")]
        [LocalizedRange(typeof(long), 1L, 5497558138880L)]
        [SettingsSection("GoogleCloudStorageDetails")]
        public long MaxFileSize
        {
            get
            {
                return maxFileSize;
            }

            set
            {
                maxFileSize = value;
            }
        }

        /// <summary>
        /// Being a bool, this can never be null and starts as false on a new model.
        /// </summary>
        [LocalizedRequired]
        [Localization("Configuration.Import_Google_Cloud_Storage_Compress_Objects", "Configuration.Import_Google_Cloud_Storage_Compress_Objects_Description")]
        [SettingsSection("GoogleCloudStorageDetails")]
        public bool CompressObjects
        {
            get
            {
                return compressObjects;
            }

            set
            {
                compressObjects = value;
            }
        }

        /// <summary>
        /// Carries no required or pattern attribute, so it may stay null or hold any text.
        /// </summary>
        [Localization("Configuration.Import_Google_Cloud_Storage_KMS_Key_Full_Name", "Configuration.Import_Google_Cloud_Storage_KMS_Key_Full_Name_Description")]
        [SettingsSection("EncryptionOptions")]
        public string KMSKeyFullName
        {
            get
            {
                return kmsKeyFullName;
            }

            set
            {
                kmsKeyFullName = value;
            }
        }

        /// <summary>
        /// Its File attribute uses SettingsType.Out with an Import-named key, the opposite
        /// direction to the export model's decryption key path, which uses SettingsType.In.
        /// </summary>
        [Localization("Configuration.Import_Google_Cloud_Storage_Encryption_Key_File_Path", "Configuration.Import_Google_Cloud_Storage_Encryption_Key_File_Path_Description")]
        [SettingsSection("EncryptionOptions")]
        [File("GoogleCloudStorageEncryptionKeyPathImport", SettingsType.Out, "Configuration.Import_Google_Cloud_Storage_Encryption_Key_File_Path_Description_API", false)]
        public string EncryptionKeyFilePath
        {
            get
            {
                return encryptionKeyFilePath;
            }

            set
            {
                encryptionKeyFilePath = value;
            }
        }
    }
}
