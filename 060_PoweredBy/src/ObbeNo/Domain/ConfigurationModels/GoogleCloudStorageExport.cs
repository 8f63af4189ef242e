/*
 * Describes the basic settings for exporting from Google Cloud Storage: domain, service account
 * email, bucket, authentication method, and two key-file paths. Each property maps to a
 * configuration entry with an "Export" suffix. The two path properties also carry a File attribute
 * that repeats the same configuration key, marks the file as an export setting and gives a
 * description key for the API.
 */
using System.ComponentModel.DataAnnotations;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Domain.Attributes;
using PoweredBy.Common.Enums;
using PoweredBy.Domain.Extensions;
using mireza.Migration.Core;
using PoweredBy.Localization.Attributes;
using FluentValidation;

namespace PoweredBy.Domain.ConfigurationModels;

public class GoogleCloudStorageExport
{
    [ConfigurationMap("GoogleCloudStorageDomainNameExport")]
    public string DomainName { get; set; }

    [ConfigurationMap("GoogleCloudStorageServiceAccountEmailExport")]
    public string ServiceAccountEmail { get; set; }

    [ConfigurationMap("GoogleCloudStorageBucketNameExport")]
    public string BucketName { get; set; }

    /// <summary>
    /// Non-nullable enum, so an unset value holds the enum's default member.
    /// </summary>
    [ConfigurationMap("GoogleCloudStorageAuthenticationMethodExport")]
    public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }

    /// <summary>
    /// The File attribute's first argument matches the ConfigurationMap key. Keep the two keys in
    /// step if either one changes.
    /// </summary>
    [ConfigurationMap("GoogleCloudStoragePrivateKeyPathExport")]
    [File("GoogleCloudStoragePrivateKeyPathExport", SettingsType.Export, "Configuration.Settings_Google_Cloud_Storage_Private_Key_Path_Description_API")]
    public string PrivateKeyPath { get; set; }

    [ConfigurationMap("GoogleCloudStorageJsonKeyPathExport")]
    [File("GoogleCloudStorageJsonKeyPathExport", SettingsType.Export, "Configuration.Settings_Google_Cloud_Storage_Json_Key_Path_Description_API")]
    public string JsonKeyPath { get; set; }
}
