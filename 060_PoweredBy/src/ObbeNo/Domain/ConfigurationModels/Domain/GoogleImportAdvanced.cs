/*
 * Holds advanced Google import transfer settings as nullable integers. Each property is tagged
 * with localization keys, a configuration key and the TransferSettings section, and carries a
 * DataAnnotations Range that bounds its value. A null value means the setting is absent, and
 * RangeAttribute treats null as valid.
 */
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class GoogleImportAdvanced
{
    /// <summary>
    /// Range(0, int.MaxValue) only rejects negatives, so 0 passes and -1 fails.
    /// </summary>
    [Localization("Configuration.Import_GoogleApps_Timeout_Name", "Configuration.Import_GoogleApps_Timeout_Description")]
    [Range(0, int.MaxValue)]
    [ConfigurationMap("GMailTimeout")]
    [SettingsSection("TransferSettings")]
    public int? Timeout { get; set; }

    /// <summary>
    /// The one tight bound here: 100 passes, 101 fails.
    /// </summary>
    [Localization("Configuration.Import_GoogleApps_MaximumBatchCount_Name", "Configuration.Import_GoogleApps_MaximumBatchCount_Description")]
    [Range(0, 100)]
    [ConfigurationMap("GMailMaxBatchCount")]
    [SettingsSection("TransferSettings")]
    public int? MaximumBatchCount { get; set; }

    [Localization("Configuration.Import_GoogleApps_RetryCount_Name", "Configuration.Import_GoogleApps_RetryCount_Description")]
    [Range(0, int.MaxValue)]
    [ConfigurationMap("GMailRetryCount")]
    [SettingsSection("TransferSettings")]
    public int? RetryCount { get; set; }

    [Localization("Configuration.Import_GoogleApps_LockRetryCount_Name", "Configuration.Import_GoogleApps_LockRetryCount_Description")]
    [Range(0, int.MaxValue)]
    [ConfigurationMap("GMailLockRetryCount")]
    [SettingsSection("TransferSettings")]
    public int? LockRetryCount { get; set; }
}
