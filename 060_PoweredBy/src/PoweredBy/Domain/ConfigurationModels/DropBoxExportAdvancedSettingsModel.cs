/*
 * Holds advanced Dropbox export settings as plain auto-properties with no logic of their own. Each
 * property is tagged with a pair of resource keys and a settings section, and each of the three
 * integers also carries range, required and integer-only attributes.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class DropBoxExportAdvancedSettingsModel
    {
        [Localization("Configuration.Export_Dropbox_Advanced_SharingType_Name", "Configuration.Export_Dropbox_Advanced_SharingType_Description")]
        [SettingsSection("DocumentOptions")]
        public DocumentEmailSharingType SharingType { get; set; }

        /// <summary>
        /// This is the only setting here with a narrow declared range. A value such as 50 or 5000
        /// lies outside 100 to 2000.
        /// </summary>
        [Localization("Configuration.Export_Dropbox_Advanced_DropboxBatchSizeExport_Name", "Configuration.Export_Dropbox_Advanced_DropboxBatchSizeExport_Description")]
        [LocalizedRange(100, 2000)]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection("DropboxOptions")]
        public int DropboxMaximumResultsPerRequest { get; set; }

        /// <summary>
        /// The range starts at zero, so a stored 0 is within bounds, and no ceiling below
        /// int.MaxValue is set.
        /// </summary>
        [Localization("Configuration.Export_Dropbox_RetryCount_Name", "Configuration.Export_Dropbox_RetryCount_Description")]
        [LocalizedRange(0, int.MaxValue)]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection("TransferSettings")]
        public int RetryCount { get; set; }

        /// <summary>
        /// Shares the TransferSettings section with RetryCount, and no unit is stated in this
        /// class.
        /// </summary>
        [Localization("Configuration.Export_Dropbox_Timeout_Name", "Configuration.Export_Dropbox_Timeout_Description")]
        [LocalizedRange(0, int.MaxValue)]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection("TransferSettings")]
        public int Timeout { get; set; }
    }
}
