/*
 * Holds the main PST export settings and links, via IConfigurationModel with
 * PstExportAdvancedSettingsModel, to the advanced ones in AdvancedSettings. Every other property
 * lives in the "PSTArchiveOptions" section and carries name and description keys. Only
 * PstArchiveLabel is marked LocalizedRequired. No property has an initializer, so the lists start
 * null and the flags start false.
 */
using System.Collections.Generic;
using PoweredBy.Localization;
using PoweredBy.Localization.Attributes;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class PstExportSettingsModel : IConfigurationModel<PstExportAdvancedSettingsModel>
    {
        [LocalizationAttribute("Configuration.Export_Pst_ArchiveNaming_Name", "Configuration.Export_Pst_ArchiveNaming_Description")]
        [SettingsSection("PSTArchiveOptions")]
        public PstArchiveNaming PstArchiveNaming { get; set; }

        [LocalizationAttribute("Configuration.Export_Pst_IncludeFolderWithMissingContainerClass_Name", "Configuration.Export_Pst_IncludeFolderWithMissingContainerClass_Description")]
        [SettingsSection("PSTArchiveOptions")]
        public bool PstIncludeFolderWithMissingContainerClass { get; set; }

        /// <summary>
        /// The only required field in this model; no pattern limits its text.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Pst_ArchiveLabel_Name", "Configuration.Export_Pst_ArchiveLabel_Description")]
        [LocalizedRequired]
        [SettingsSection("PSTArchiveOptions")]
        public string PstArchiveLabel { get; set; }

        /// <summary>
        /// Same NameValueStringPair list type as SpecialFolderNames in the Oracle Communications
        /// advanced model.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Pst_SpecialFolderNames_Name", "Configuration.Export_Pst_SpecialFolderNames_Description")]
        [SettingsSection("PSTArchiveOptions")]
        public List<NameValueStringPair> PstSpecialFolderNames { get; set; }

        [LocalizationAttribute("Configuration.Export_Pst_AutoGenMissingMessageIds_Name", "Configuration.Export_Pst_AutoGenMissingMessageIds_Description")]
        [SettingsSection("PSTArchiveOptions")]
        public bool PstAutoGenMissingMessageIds { get; set; }

        [LocalizationAttribute("Configuration.Export_Pst_AllowDrafts_Name", "Configuration.Export_Pst_AllowDrafts_Description")]
        [SettingsSection("PSTArchiveOptions")]
        public bool PstAllowDrafts { get; set; }

        [LocalizationAttribute("Configuration.Export_Pst_ExcludedItemTypes_Name", "Configuration.Export_Pst_ExcludedItemTypes_Description")]
        [SettingsSection("PSTArchiveOptions")]
        public List<string> PstExcludedItemTypes { get; set; }

        /// <summary>
        /// A plain string with no pattern, so this model does not check the encoding name.
        /// </summary>
        [LocalizationAttribute("Configuration.Export_Pst_Encoding_Name", "Configuration.Export_Pst_Encoding_Description")]
        [SettingsSection("PSTArchiveOptions")]
        public string PstEncoding { get; set; }

        [LocalizationAttribute("Configuration.Export_Pst_AllowDuplicateMessages_Name", "Configuration.Export_Pst_AllowDuplicateMessages_Description")]
        [SettingsSection("PSTArchiveOptions")]
        public bool PstAllowDuplicateMessages { get; set; }

        

        /// <summary>
        /// Carries no attributes, unlike every other property here.
        /// </summary>
        public PstExportAdvancedSettingsModel AdvancedSettings { get; set; }
        
    }
}
