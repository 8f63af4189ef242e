/*
 * Holds the optional PST export settings, reached through AdvancedSettings of
 * PstExportSettingsModel. One list selects extended MAPI properties. The rest configure the
 * Archive2Anywhere stub target: its type, address, key, retry count and timeout, all in the
 * "Archive2Anywhere" section.
 */
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Localization;
using PoweredBy.Localization.Attributes;
using System.Collections.Generic;
using PoweredBy.Domain.ZenroVoApi.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class PstExportAdvancedSettingsModel
    {
        [LocalizationAttribute("Configuration.Export_Pst_PstExtendedMapiProperties_Name", "Configuration.Export_Pst_PstExtendedMapiProperties_Description")]
        [SettingsSection("MapiPropertiesOptions")]
        public List<ExtendedMapiPropertyName> PstExtendedMapiProperties { get; set; }

        [LocalizationAttribute("Configuration.Export_Pst_PstArchive2AnywhereType_Name", "Configuration.Export_Pst_PstArchive2AnywhereType_Description")]
        [SettingsSection("Archive2Anywhere")]
        public StubArchiveType PstArchive2AnywhereType { get; set; }

        /// <summary>
        /// Same optional-scheme, host, port and path pattern as the Oracle Communications
        /// endpoints.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Pst_PstArchive2AnywhereUri_Name", "Configuration.Export_Pst_PstArchive2AnywhereUri_Description")]
        [LocalizedRegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\:\/\/)?[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*$")]
        [SettingsSection("Archive2Anywhere")]
        public string PstArchive2AnywhereUri { get; set; }

        [LocalizationAttribute("Configuration.Export_Pst_PstArchive2AnywhereApiKey_Name", "Configuration.Export_Pst_PstArchive2AnywhereApiKey_Description")]
        [SettingsSection("Archive2Anywhere")]
        public string PstArchive2AnywhereApiKey { get; set; }

        /// <summary>
        /// LocalizedRange runs from 0 to 2147483647, the full non-negative span of int, so the
        /// range rejects only negative values and 0 is allowed.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Pst_PstArchive2AnywhereRetry_Name", "Configuration.Export_Pst_PstArchive2AnywhereRetry_Description")]
		[LocalizedRange(0, 2147483647)]
		[IntegerOnly]
        [SettingsSection("Archive2Anywhere")]
        public int PstArchive2AnywhereRetry { get; set; }

        /// <summary>
        /// Same bounds as the retry count; no unit is stated in the model.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Pst_PstArchive2AnywhereTimeout_Name", "Configuration.Export_Pst_PstArchive2AnywhereTimeout_Description")]
		[LocalizedRange(0, 2147483647)]
		[IntegerOnly]
        [SettingsSection("Archive2Anywhere")]
        public int PstArchive2AnywhereTimeout { get; set; }
        
    }
}
