using System.ComponentModel.DataAnnotations;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels;

/// <summary>
/// Export-side settings of an Amazon S3 source; each property is bound to the engine
/// configuration by its ConfigurationMap key (the keys end in "Export").
/// </summary>
public class AmazonStorageExport
{
    [ConfigurationMap("AmazonStorageDomainNameExport")]
    public string DomainName { get; set; }

    [ConfigurationMap("AmazonStorageAccessKeyExport")]
    public string AccessKey { get; set; }

    [ConfigurationMap("AmazonStorageSecretKeyExport")]
    public string SecretKey { get; set; }

    [ConfigurationMap("AmazonStorageBucketNameExport")]
    public string BucketName { get; set; }

    [ConfigurationMap("AmazonStorageBucketRegionExport")]
    public string BucketRegion { get; set; }
}

/// <summary>
/// Optional export settings of an Amazon S3 source: the listing page size and the key that
/// decrypts the objects. A null value is not set and is not checked.
/// </summary>
public class AmazonStorageExportAdvanced
{
    [Localization("Configuration.Export_Amazon_Options_Page_Size", "Configuration.Export_Amazon_Options_Page_Size_Description")]
    [Range(1, 1000)]
    [SettingsSection("Options")]
    [ConfigurationMap("AmazonStorageExportPageSize")]
    public int? PageSize { get; set; }

    [Localization("Configuration.Export_Amazon_Storage_Encryption_Key", "Configuration.Export_Amazon_Storage_Encryption_Key_Description")]
    [SettingsSection("DecryptionOptions")]
    [ConfigurationMap("AmazonStorageEncryptionKeyExport")]
    public string Key { get; set; }
}

/// <summary>
/// Import-side settings of an Amazon S3 destination (keys end in "Import").
/// </summary>
public class AmazonStorageImport
{
    [ConfigurationMap("AmazonStorageDomainNameImport")]
    public string DomainName { get; set; }

    [ConfigurationMap("AmazonStorageAccessKeyImport")]
    public string AccessKey { get; set; }

    [ConfigurationMap("AmazonStorageSecretKeyImport")]
    public string SecretKey { get; set; }

    [ConfigurationMap("AmazonStorageBucketNameImport")]
    public string BucketName { get; set; }

    [ConfigurationMap("AmazonStorageBucketRegionImport")]
    public string BucketRegion { get; set; }
}

/// <summary>
/// Optional import settings of an Amazon S3 destination: the largest object size (1 byte to
/// 5 GiB), compression of the stored objects and the key that encrypts them.
/// </summary>
public class AmazonStorageImportAdvanced
{
    [Localization("Configuration.Import_Amazon_Storage_Max_File_Size", "Configuration.Import_Amazon_Storage_Max_File_Size_Description")]
    [Range(typeof(long), "1", "5368709120")]
    [SettingsSection("Options")]
    [ConfigurationMap("AmazonStorageMaxFileSizeImport")]
    public long? MaxFileSize { get; set; }

    [Localization("Configuration.Import_Amazon_Storage_Compress_Objects", "Configuration.Import_Amazon_Storage_Compress_Objects_Description")]
    [SettingsSection("Options")]
    [ConfigurationMap("AmazonStorageCompressObjectsImport")]
    public bool? CompressObjects { get; set; }

    [Localization("Configuration.Import_Amazon_Storage_Encryption_Key", "Configuration.Import_Amazon_Storage_Encryption_Key_Description")]
    [SettingsSection("EncryptionOptions")]
    [ConfigurationMap("AmazonStorageEncryptionKeyImport")]
    public string Key { get; set; }
}
