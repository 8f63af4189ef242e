/*
 * Holds two optional Scalix export switches: one for group member export in "MigrationOptions" and
 * one for tracing folder requests in "TraceOptions". Both default to false.
 */
using PoweredBy.Localization.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class ScalixSettingsExportAdvancedModel
    {
        [LocalizationAttribute("Configuration.Export_Scalix_ExportAllGroupMembers_Name", "Configuration.Export_Scalix_ExportAllGroupMembers_Description")]
        [SettingsSection("MigrationOptions")]
        public bool ExportAllGroupMembers { get; set; }

        [LocalizationAttribute("Configuration.Export_Scalix_TraceScalixFolderRequests_Name", "Configuration.Export_Scalix_TraceScalixFolderRequests_Description")]
        [SettingsSection("TraceOptions")]
        public bool TraceScalixFolderRequests { get; set; }
    }
}
