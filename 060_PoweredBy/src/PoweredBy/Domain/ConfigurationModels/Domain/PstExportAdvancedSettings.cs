/*
 * Holds advanced PST export options: a list of extended MAPI property names and the settings for a
 * stub archive target (type, URI, key, retry count and timeout). Unlike the Office classes, it has
 * no base class and no ConfigurationMap keys, only localization keys and section names.
 */
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;
using FluentValidation;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
namespace PoweredBy.Domain.ConfigurationModels.Domain
{
	public class PstExportAdvancedSettings
	{
		/// <summary>
		/// Stays null until assigned; nothing here creates an empty list.
		/// </summary>
		[Localization("Configuration.Export_Pst_PstExtendedMapiProperties_Name", "Configuration.Export_Pst_PstExtendedMapiProperties_Description")]
		[SettingsSection("MapiPropertiesOptions")]
		public List<ExtendedMapiPropertyName> PstExtendedMapiProperties {get;set;}

		[Localization("Configuration.Export_Pst_PstArchive2AnywhereType_Name", "Configuration.Export_Pst_PstArchive2AnywhereType_Description")]
		[SettingsSection("Archive2AnywhereOptions")]
		public StubArchiveType? PstArchive2AnywhereType {get;set;}

		[Localization("Configuration.Export_Pst_PstArchive2AnywhereUri_Name", "Configuration.Export_Pst_PstArchive2AnywhereUri_Description")]
		[SettingsSection("Archive2AnywhereOptions")]
		public string PstArchive2AnywhereUri {get;set;}

		[Localization("Configuration.Export_Pst_PstArchive2AnywhereApiKey_Name", "Configuration.Export_Pst_PstArchive2AnywhereApiKey_Description")]
		[SettingsSection("Archive2AnywhereOptions")]
		public string PstArchive2AnywhereApiKey {get;set;}

		/// <summary>
		/// No range is declared here and PstExportAdvancedSettingsValidator has no rules, so retry
		/// and timeout accept any integer. The class states no unit for the timeout.
		/// </summary>
		[Localization("Configuration.Export_Pst_PstArchive2AnywhereRetry_Name", "Configuration.Export_Pst_PstArchive2AnywhereRetry_Description")]
		[SettingsSection("Archive2AnywhereOptions")]
		public int? PstArchive2AnywhereRetry {get;set;}

		[Localization("Configuration.Export_Pst_PstArchive2AnywhereTimeout_Name", "Configuration.Export_Pst_PstArchive2AnywhereTimeout_Description")]
		[SettingsSection("Archive2AnywhereOptions")]
		public int? PstArchive2AnywhereTimeout {get;set;}
	}
}
