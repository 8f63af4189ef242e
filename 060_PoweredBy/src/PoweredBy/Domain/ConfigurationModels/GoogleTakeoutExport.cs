/*
 * Defines Google Takeout export settings. The connection class reuses the Google Cloud Storage
 * export key names and adds a Takeout-specific bucket prefix. The advanced class groups its
 * options under one "Options" section. Every field except the authentication method is nullable,
 * so unset values stay null. The validator's constructor registers no rules, so any
 * advanced-settings instance passes it.
 */
using mireza.Migration.Core;
using FluentValidation;
using PoweredBy.Common.Enums;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels;

public class GoogleTakeoutExport
{
    [ConfigurationMap("GoogleCloudStorageDomainNameExport")]
    public string? DomainName { get; set; }

    [ConfigurationMap("GoogleCloudStorageServiceAccountEmailExport")]
    public string? ServiceAccountEmail { get; set; }

    [ConfigurationMap("GoogleCloudStorageBucketNameExport")]
    public string? BucketName { get; set; }

    [ConfigurationMap("GoogleCloudStorageAuthenticationMethodExport")]
    public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }

    [ZenroVoApi.Attributes.File("GoogleCloudStoragePrivateKeyPathExport", SettingsType.Export, "Configuration.Settings_Google_Cloud_Storage_Private_Key_Path_Description_API", false)]
    [ConfigurationMap("GoogleCloudStoragePrivateKeyPathExport")]
    public string? PrivateKeyPath { get; set; }

    [ZenroVoApi.Attributes.File("GoogleCloudStorageJsonKeyPathExport", SettingsType.Export, "Configuration.Settings_Google_Cloud_Storage_Json_Key_Path_Description_API", false)]
    [ConfigurationMap("GoogleCloudStorageJsonKeyPathExport")]
    public string? JsonKeyPath { get; set; }

    /// <summary>
    /// Unlike the other keys in this class, this one uses the GoogleTakeout prefix rather than
    /// GoogleCloudStorage.
    /// </summary>
    [ConfigurationMap("GoogleTakeoutBucketPrefixExport")]
    public string? TakeoutPrefix { get; set; }
}

/// <summary>
/// Each property pairs a localization name key and description key with a configuration key, all in
/// the same section.
/// </summary>
public class GoogleTakeoutExportAdvancedSettings
{
    [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Export_GoogleTakeout_TemporaryLocalStorage_Name", "Configuration.Export_GoogleTakeout_TemporaryLocalStorage_Desc")]
    [ConfigurationMap("GoogleTakeoutTemporaryLocalStorageExport")]
    [ZenroVoApi.Attributes.SettingsSection("Options")]
    public string? TemporaryLocalStorage { get; set; }
    /// <summary>
    /// Null and an empty list are distinct states for this property, and code reading it has to
    /// handle both.
    /// </summary>
    [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Export_GoogleTakeout_Included_Mbox_Files_Name", "Configuration.Export_GoogleTakeout_Included_Mbox_Files_Desc")]
    [ConfigurationMap("GoogleTakeoutIncludedMboxFiles")]
    [ZenroVoApi.Attributes.SettingsSection("Options")]
    public List<string>? IncludedMboxFiles { get; set; }
    /// <summary>
    /// Nullable, so an unset value can be told apart from an explicit false.
    /// </summary>
    [PoweredBy.Localization.Attributes.LocalizationAttribute("Configuration.Export_GoogleTakeout_Always_Process_Quarantine_Mbox_Name", "Configuration.Export_GoogleTakeout_Always_Process_Quarantine_Mbox_Desc")]
    [ConfigurationMap("GoogleTakeoutAlwaysProcessQuarantineMbox")]
    [ZenroVoApi.Attributes.SettingsSection("Options")]
    public bool? AlwaysProcessQuarantineMbox { get; set; } 
}

public class GoogleTakeoutExportAdvancedSettingsValidator : AbstractValidator<GoogleTakeoutExportAdvancedSettings>
{
    public GoogleTakeoutExportAdvancedSettingsValidator()
    {
    }
}
