/*
 * Holds optional Google Cloud Storage export settings, a page size and a decryption key file path,
 * and a validator that checks only the page size. Both settings carry localization keys, a
 * ConfigurationMap key and a SettingsSection. The key path is also tagged as an export File
 * setting, using the same key as its ConfigurationMap.
 */
using FluentValidation;
using System.ComponentModel.DataAnnotations;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Domain.Extensions;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels;

public class GoogleCloudStorageExportAdvanced
{
    /// <summary>
    /// Inclusive bounds: 1 and 1000 are accepted, 0 and 1001 are not. Null leaves the setting
    /// unset.
    /// </summary>
    [Localization("Configuration.Export_Google_Cloud_Storage_Page_Size", "Configuration.Export_Google_Cloud_Storage_Page_Size_Description")]
    [Range(1, 1000)]
    [ConfigurationMap("GoogleCloudStorageExportPageSize")]
    [SettingsSection("GoogleCloudStorageOptions")]
    public int? PageSize { get; set; }

    /// <summary>
    /// The validator has no rule for this path, so null or empty passes validation.
    /// </summary>
    [Localization("Configuration.Export_Google_Cloud_Storage_Decryption_Key_File_Path", "Configuration.Export_Google_Cloud_Storage_Decryption_Key_File_Path_Description")]
    [ConfigurationMap("GoogleCloudStorageDecryptionKeyPathExport")]
    [SettingsSection("DecryptionOptions")]
    [File("GoogleCloudStorageDecryptionKeyPathExport", PoweredBy.Common.Enums.SettingsType.Export, "Configuration.Export_Google_Cloud_Storage_Decryption_Key_File_Path_Description_API")]
    public string DecryptionKeyFilePath { get; set; }
}

public class GoogleCloudStorageExportAdvancedValidator : AbstractValidator<GoogleCloudStorageExportAdvanced>
{
    public GoogleCloudStorageExportAdvancedValidator()
    {
        // The range is checked only when PageSize has a value. For example, 500 passes, 0 fails
        // and null skips the rule.
        RuleFor(x => x.PageSize).InclusiveBetweenRangeFromAttribute().When(x => x.PageSize.HasValue);
    }
}
