/*
 * Describes an Amazon storage connection whose five string fields are all marked LocalizedRequired
 * and each have a localized label and description. Every property carries two ConnectionConfigMap
 * entries, one for Export and one for Import, so a single instance supplies the keys for both
 * directions.
 */
using System;
using System.ComponentModel.DataAnnotations;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Connections;

[Serializable]
public class ConnectionDetailsAmazonStorageModel : ConnectionsDetailsBase
{
    public ConnectionDetailsAmazonStorageModel()
    {

    }

    /// <summary>
    /// DomainName and BucketRegion use the parameterless IsHashed form.
    /// </summary>
    [LocalizedRequired]
    [LocalizationAttribute("Configuration.Settings_Amazon_Storage_Domain_Name", "Configuration.Settings_Amazon_Storage_Domain_Name_Description")]
    [IsHashed]
    [ConnectionConfigMap("AmazonStorageDomainNameExport", PlatformConnectionType.Export)]
    [ConnectionConfigMap("AmazonStorageDomainNameImport", PlatformConnectionType.Import)]
    public string DomainName { get; set; }

    /// <summary>
    /// AccessKey, SecretKey and BucketName pass true to IsHashed, unlike DomainName and
    /// BucketRegion.
    /// </summary>
    [LocalizedRequired]
    [LocalizationAttribute("Configuration.Settings_Amazon_Storage_Access_Key", "Configuration.Settings_Amazon_Storage_Access_Key_Description")]
    [IsHashed(true)]
    [ConnectionConfigMap("AmazonStorageAccessKeyExport", PlatformConnectionType.Export)]
    [ConnectionConfigMap("AmazonStorageAccessKeyImport", PlatformConnectionType.Import)]
    public string AccessKey { get; set; }

    /// <summary>
    /// SecretKey is the only property here that also carries WriteOnlySecret.
    /// </summary>
    [LocalizedRequired]
    [LocalizationAttribute("Configuration.Settings_Amazon_Storage_Secret_Key", "Configuration.Settings_Amazon_Storage_Secret_Key_Description")]
    [IsHashed(true)]
    [ConnectionConfigMap("AmazonStorageSecretKeyExport", PlatformConnectionType.Export)]
    [ConnectionConfigMap("AmazonStorageSecretKeyImport", PlatformConnectionType.Import)]
    [WriteOnlySecret]
    public string SecretKey { get; set; }

    [LocalizedRequired]
    [LocalizationAttribute("Configuration.Settings_Amazon_Storage_Bucket_Name", "Configuration.Settings_Amazon_Storage_Bucket_Name_Description")]
    [IsHashed(true)]
    [ConnectionConfigMap("AmazonStorageBucketNameExport", PlatformConnectionType.Export)]
    [ConnectionConfigMap("AmazonStorageBucketNameImport", PlatformConnectionType.Import)]
    public string BucketName { get; set; }

    [LocalizedRequired]
    [LocalizationAttribute("Configuration.Settings_Amazon_Storage_Bucket_Region", "Configuration.Settings_Amazon_Storage_Bucket_Region_Description")]
    [IsHashed]
    [ConnectionConfigMap("AmazonStorageBucketRegionExport", PlatformConnectionType.Export)]
    [ConnectionConfigMap("AmazonStorageBucketRegionImport", PlatformConnectionType.Import)]
    public string BucketRegion { get; set; }
}
