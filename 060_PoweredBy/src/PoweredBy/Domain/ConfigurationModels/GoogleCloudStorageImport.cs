/*
 * Defines Google Cloud Storage import settings as two property bags and one validator. The basic
 * class holds the connection fields. The advanced class holds optional size, compression and
 * encryption values. Each property carries a ConfigurationMap key, and the advanced ones also
 * carry localization keys and a settings-section name. The validator covers only the advanced
 * class and enforces the same MaxFileSize bounds as its Range attribute, so the two must be
 * changed together.
 */
using System.ComponentModel.DataAnnotations;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Localization.Attributes;
using FluentValidation;

namespace PoweredBy.Domain.ConfigurationModels;

public class GoogleCloudStorageImport
{
    [ConfigurationMap("GoogleCloudStorageDomainNameImport")]
    public string? DomainName { get; set; }

    [ConfigurationMap("GoogleCloudStorageServiceAccountEmailImport")]
    public string? ServiceAccountEmail { get; set; }

    [ConfigurationMap("GoogleCloudStorageBucketNameImport")]
    public string? BucketName { get; set; }

    [ZenroVoApi.Attributes.File("GoogleCloudStoragePrivateKeyPathImport", PoweredBy.Common.Enums.SettingsType.Import, "Configuration.Settings_Google_Cloud_Storage_Private_Key_Path_Description_API", false)]
    [ConfigurationMap("GoogleCloudStoragePrivateKeyPathImport")]
    public string PrivateKeyPath { get; set; }
    
    [ZenroVoApi.Attributes.File("GoogleCloudStorageJsonKeyPathImport", PoweredBy.Common.Enums.SettingsType.Import, "Configuration.Settings_Google_Cloud_Storage_Json_Key_Path_Description_API", false)]
    [ConfigurationMap("GoogleCloudStorageJsonKeyPathImport")]
    public string JsonKeyPath { get; set; }

    /// <summary>
    /// As a non-nullable enum, this falls back to the enum's zero value when it is never set,
    /// unlike the nullable string fields above.
    /// </summary>
    [ConfigurationMap("GoogleCloudStorageAuthenticationMethodImport")]
    public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }
}

/// <summary>
/// Every property here is nullable, so an absent value stays null rather than becoming a default
/// such as false or zero.
/// </summary>
public class GoogleCloudStorageImportAdvanced
{
    [LocalizationAttribute("Configuration.Import_Google_Cloud_Storage_Max_File_Size", "Configuration.Import_Google_Cloud_Storage_Max_File_Size_Description")]
    [Range(1, 5_497_558_138_880)]
    [ConfigurationMap("GoogleCloudStorageMaxFileSizeImport")]
    [ZenroVoApi.Attributes.SettingsSection("GoogleCloudStorageOptions")]
    public long? MaxFileSize { get; set; }
    
    [LocalizationAttribute("Configuration.Import_Google_Cloud_Storage_Compress_Objects", "Configuration.Import_Google_Cloud_Storage_Compress_Objects_Description")]
    [ConfigurationMap("GoogleCloudStorageCompressObjectsImport")]
    [ZenroVoApi.Attributes.SettingsSection("GoogleCloudStorageOptions")]
    public bool? CompressObjects { get; set; }
    
    [LocalizationAttribute("Configuration.Import_Google_Cloud_Storage_KMS_Key_Full_Name", "Configuration.Import_Google_Cloud_Storage_KMS_Key_Full_Name_Description")]
    [ConfigurationMap("GoogleCloudStorageKMSKeyFullNameImport")]
    [ZenroVoApi.Attributes.SettingsSection("EncryptionOptions")]
    public string? KMSKeyFullName { get; set; }

    [LocalizationAttribute("Configuration.Import_Google_Cloud_Storage_Encryption_Key_File_Path", "Configuration.Import_Google_Cloud_Storage_Encryption_Key_File_Path_Description")]
    [ConfigurationMap("GoogleCloudStorageEncryptionKeyPathImport")]
    [ZenroVoApi.Attributes.SettingsSection("EncryptionOptions")]
    [ZenroVoApi.Attributes.File("GoogleCloudStorageEncryptionKeyPathImport", PoweredBy.Common.Enums.SettingsType.Import, "Configuration.Import_Google_Cloud_Storage_Encryption_Key_File_Path_Description_API", false)]
    public string? EncryptionKeyFilePath { get; set; }
}

public class GoogleCloudStorageImportAdvancedValidator : AbstractValidator<GoogleCloudStorageImportAdvanced>
{
    public GoogleCloudStorageImportAdvancedValidator()
    {
        // The When condition skips the check while MaxFileSize is null, so leaving it unset
        // passes. A value of 0 or a negative size fails.
        RuleFor(model => model.MaxFileSize)
            .InclusiveBetween(1, 5_497_558_138_880)
            .When(model => model.MaxFileSize.HasValue);
    }
}
