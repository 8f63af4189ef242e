/*
 * Adds export settings to the advanced model: an export time zone, a PowerShell init script for
 * getting users, a primary contact type and a flag for excluding group GAL contact aliases.
 */
using PoweredBy.Localization.Attributes;
using mireza.Migration.Core;

namespace PoweredBy.Web.Models.Configuration
{
    /// <summary>
    /// Abstract, so only derived export models can be created.
    /// </summary>
    public abstract class BaseOfficeExchangeAdvancedExportModel : BaseOfficeExchangeAdvancedModel
    {
        /// <summary>
        /// Each Localization attribute pairs a display-name key with a description key, using the
        /// _Name and _Desc suffixes on a shared prefix.
        /// </summary>
        [Localization("Configuration.Export_OfficeExchange_ExportTimeZone_Name", "Configuration.Export_OfficeExchange_ExportTimeZone_Desc")]
        public string ExportTimeZone { get; set; }

        [Localization("Configuration.Export_OfficeExchange_PowershellGetUserInitScript_Name", "Configuration.Export_OfficeExchange_PowershellGetUserInitScript_Desc")]
        public string PowershellGetUserInitScript { get; set; }

        [Localization("Configuration.Export_OfficeExchange_PrimaryContactType_Name", "Configuration.Export_OfficeExchange_PrimaryContactType_Desc")]
        public PrimaryContactType ExchangeWsPrimaryContactType { get; set; }

        [Localization("Configuration.Export_OfficeExchange_ExcludeGroupGALContactAliases_Name", "Configuration.Export_OfficeExchange_ExcludeGroupGALContactAliases_Desc")]
        public bool ExcludeGroupGALContactAliases { get; set; }
    }
}
