/*
 * Adds export-only settings on top of the Office Exchange advanced configuration, for subclasses
 * to inherit; each property pairs localization keys for its name and description with a settings
 * section label.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public abstract class BaseOfficeExchangeAdvancedExportModel : BaseOfficeExchangeAdvancedModel
    {
        /// <summary>
        /// Stored as a plain string; nothing here checks that it names a valid time zone.
        /// </summary>
        [Localization("Configuration.Export_OfficeExchange_ExportTimeZone_Name", "Configuration.Export_OfficeExchange_ExportTimeZone_Desc")]
        [SettingsSection("CalendarTimezone")]
        public string ExportTimeZone { get; set; }

        /// <summary>
        /// Carries the same ContactOptions section label as the property below.
        /// </summary>
        [Localization("Configuration.Export_OfficeExchange_PrimaryContactType_Name", "Configuration.Export_OfficeExchange_PrimaryContactType_Desc")]
        [SettingsSection("ContactOptions")]
        public PrimaryContactType ExchangeWsPrimaryContactType { get; set; }

        [Localization("Configuration.Export_OfficeExchange_ExcludeGroupGALContactAliases_Name", "Configuration.Export_OfficeExchange_ExcludeGroupGALContactAliases_Desc")]
        [SettingsSection("ContactOptions")]
        public bool ExcludeGroupGALContactAliases { get; set; }
    }
}
