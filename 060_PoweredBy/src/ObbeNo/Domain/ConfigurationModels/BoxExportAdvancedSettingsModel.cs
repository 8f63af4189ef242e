/*
 * Holds the advanced Box export settings: how documents are shared, and the retry count and
 * timeout used for transfers. Attributes on each property give its localization keys and settings
 * section, and mark the two numbers as required integers.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels {
    public class BoxExportAdvancedSettingsModel {
        [Localization("Configuration.Export_Box_Advanced_SharingType_Name",
            "Configuration.Export_Box_Advanced_SharingType_Description")]
        [SettingsSection("DocumentOptions")]
        public DocumentEmailSharingType SharingType { get; set; }

        /// <summary>
        /// RetryCount and Timeout both sit in TransferSettings with the declared range 0 to
        /// int.MaxValue, so zero is in range for each; SharingType has no required or range
        /// attribute.
        /// </summary>
        [Localization("Configuration.Export_Box_RetryCount_Name",
            "Configuration.Export_Box_RetryCount_Description")]
        [LocalizedRequired]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        [SettingsSection("TransferSettings")]
        public int RetryCount { get; set; }

        [Localization("Configuration.Export_Box_Timeout_Name",
            "Configuration.Export_Box_Timeout_Description")]
        [LocalizedRequired]
        [LocalizedRange(0, int.MaxValue)]
        [IntegerOnly]
        [SettingsSection("TransferSettings")]
        public int Timeout { get; set; }
    }
}
