/*
 * Advanced import options for the Amazon storage settings: a maximum file size, a compression
 * flag, and a key in the EncryptionOptions section.
 */
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class AmazonStorageImportAdvancedModel
    {
        /// <summary>
        /// Uses the typeof(long) form of the range attribute because the upper bound 5368709120
        /// exceeds int.MaxValue (2147483647), which the int form could not express.
        /// </summary>
        [LocalizedRange(typeof(long), 1L, 5368709120L)]
        [Localization("Configuration.Import_Amazon_Storage_Max_File_Size",
            "Configuration.Import_Amazon_Storage_Max_File_Size_Description")]
        [SettingsSection("Options")]
        public long MaxFileSize { get; set; }

        [Localization("Configuration.Import_Amazon_Storage_Compress_Objects", "Configuration.Import_Amazon_Storage_Compress_Objects_Description")]
        [SettingsSection("Options")]
        public bool CompressObjects { get; set; }

        [Localization("Configuration.Import_Amazon_Storage_Encryption_Key",
            "Configuration.Import_Amazon_Storage_Encryption_Key_Description")]
        [SettingsSection("EncryptionOptions")]
        public string Key { get; set; }
    }
}
