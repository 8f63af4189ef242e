using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

/// <summary>
/// ScalixSettingsExportAdvanced model to be passed as part of configuration details in export requests
/// Contains advanced configuration options for Scalix export scenarios
/// </summary>
public class ScalixSettingsExportAdvanced
{
    /// <summary>
    /// Both options are nullable so that an unset value stays distinct from an explicit false.
    /// </summary>
    [Localization("Configuration.Export_Scalix_ExportAllGroupMembers_Name", "Configuration.Export_Scalix_ExportAllGroupMembers_Description")]
    [ConfigurationMap("ScalixExportAllGroupMembers")]
    [SettingsSection("MigrationOptions")]
    public bool? ExportAllGroupMembers { get; set; }

    /// <summary>
    /// SettingsSection places this option under trace options rather than migration options.
    /// </summary>
    [Localization("Configuration.Export_Scalix_TraceScalixFolderRequests_Name", "Configuration.Export_Scalix_TraceScalixFolderRequests_Description")]
    [ConfigurationMap("TraceScalixFolderRequests")]
    [SettingsSection("TraceOptions")]
    public bool? TraceScalixFolderRequests { get; set; }
}
