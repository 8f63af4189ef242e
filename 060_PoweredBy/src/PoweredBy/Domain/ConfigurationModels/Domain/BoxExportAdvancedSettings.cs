/*
 * Holds optional advanced settings for Box export: a document sharing type, a retry count and a
 * timeout. Each property is tied to localization keys, a configuration key and a settings section.
 * Null means the value is not set.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class BoxExportAdvancedSettings
{
    [Localization("Configuration.Export_Box_Advanced_SharingType_Name",
    "Configuration.Export_Box_Advanced_SharingType_Description")]
    [ConfigurationMap("BoxDocumentSharingType")]
    [SettingsSection("DocumentSettings")]
    public DocumentEmailSharingType? SharingType { get; set; }

    /// <summary>
    /// Range 0 to int.MaxValue rejects only negative values, so 0 is accepted.
    /// BoxExportAdvancedSettingsValidator applies this check only when a value is present.
    /// </summary>
    [Localization("Configuration.Export_Box_RetryCount_Name",
        "Configuration.Export_Box_RetryCount_Description")]
    [Range(0, int.MaxValue)]
    [ConfigurationMap("BoxRetryCountExport")]
    [SettingsSection("TransferSettings")]
    public int? RetryCount { get; set; }

    [Localization("Configuration.Export_Box_Timeout_Name",
        "Configuration.Export_Box_Timeout_Description")]
    [Range(0, int.MaxValue)]
    [ConfigurationMap("BoxTimeoutExport")]
    [SettingsSection("TransferSettings")]
    public int? Timeout { get; set; }
}
