/*
 * Holds optional advanced settings for Dropbox export: a sharing type, the results per request, a
 * retry count and a timeout. Each property is tied to localization keys, a settings section and a
 * configuration key. The numeric properties also declare a Range.
 */
using System.ComponentModel.DataAnnotations;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class DropBoxExportAdvancedSettings
{
    [Localization("Configuration.Export_Dropbox_Advanced_SharingType_Name",
        "Configuration.Export_Dropbox_Advanced_SharingType_Description")]
    [SettingsSection("DocumentSettings")]
    [ConfigurationMap("DropboxDocumentSharingType")]
    public DocumentEmailSharingType? SharingType { get; set; }

    /// <summary>
    /// This is the only range here that does not start at zero. Values 100 and 2000 pass, while 50
    /// or 2500 fail. Null is still allowed.
    /// </summary>
    [Localization("Configuration.Export_Dropbox_Advanced_DropboxBatchSizeExport_Name",
        "Configuration.Export_Dropbox_Advanced_DropboxBatchSizeExport_Description")]
    [Range(100, 2000)]
    [SettingsSection("DropboxSettings")]
    [ConfigurationMap("DropboxMaximumResultsPerRequestExport")]
    public int? DropboxMaximumResultsPerRequest { get; set; }

    /// <summary>
    /// Range 0 to int.MaxValue rejects only negative values. The same bound applies to Timeout
    /// below.
    /// </summary>
    [Localization("Configuration.Export_Dropbox_RetryCount_Name",
        "Configuration.Export_Dropbox_RetryCount_Description")]
    [Range(0, int.MaxValue)]
    [SettingsSection("TransferSettings")]
    [ConfigurationMap("DropboxRetryCountExport")]
    public int? RetryCount { get; set; }

    [Localization("Configuration.Export_Dropbox_Timeout_Name",
        "Configuration.Export_Dropbox_Timeout_Description")]
    [Range(0, int.MaxValue)]
    [SettingsSection("TransferSettings")]
    [ConfigurationMap("DropboxTimeoutExport")]
    public int? Timeout { get; set; }
}
