/*
 * Describes the Lotus Notes export connection as a serializable set of auto-properties, each tied
 * by ConnectionConfigMap to a LotusNotesAgentSetting key for the Export connection type.
 * SettingsSection groups the properties into server details, client authorization, Windows
 * authorization, resource database and user database sections. The validation and display text
 * keys come only from attributes, so the properties themselves do no checking.
 * LotusNotesSettingsExport maps the same agent keys for its subset of these values.
 */
using System;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Common.Enums;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Connections
{
    /// <summary>
    /// Serializable so formatters that require the attribute can serialize the whole model,
    /// including the LogonType value.
    /// </summary>
    [Serializable()]
    public class ConnectionDetailsLotusNotesModel : ConnectionsDetailsBase
    {
        /// <summary>
        /// After construction every property holds its default value, so required values such as
        /// ServerAddress and IdFile stay null until they are assigned.
        /// </summary>
        public ConnectionDetailsLotusNotesModel()
        {
        }

        /// <summary>
        /// ServerAddress is both required and pattern-checked against
        /// RegularExpression.LotusNotesServerConnection.
        /// </summary>
        [IsHashed]
		[ConnectionConfigMap(LotusNotesAgentSetting.ServerAddress, PlatformConnectionType.Export)]
		[SettingsSection(LotusNotesAgentSetting.ServerDetails)]
		[LocalizedRequired]
		[LocalizedRegularExpression(RegularExpression.LotusNotesServerConnection)]
		[LocalizationAttribute("Configuration.Export_LotusNotes_ServerAddress_Name", "Configuration.Export_LotusNotes_ServerAddress_Description")]
        public string ServerAddress { get; set; }

        /// <summary>
        /// IdFile also carries a File attribute that names the same LotusNotesAgentSetting.IdFile
        /// key, with SettingsType.Install and a separate description key ending in _API, so this
        /// value is described both as a connection setting and as a file setting.
        /// </summary>
        [IsHashed]
		[ConnectionConfigMap(LotusNotesAgentSetting.IdFile, PlatformConnectionType.Export)]
		[SettingsSection(LotusNotesAgentSetting.ServerDetails)]
		[File(LotusNotesAgentSetting.IdFile, SettingsType.Install, "Configuration.Export_LotusNotes_IdFile_Description_API")]
		[LocalizedRequired]
		[LocalizationAttribute("Configuration.Export_LotusNotes_IdFile_Name", "Configuration.Export_LotusNotes_IdFile_Description")]
        public string IdFile { get; set; }

        /// <summary>
        /// The property is named LotusAdminName but maps to the LotusAdminUsername key;
        /// LotusNotesSettingsExport uses the same pairing, so any rename must keep both mappings
        /// aligned.
        /// </summary>
        [IsHashed]
		[ConnectionConfigMap(LotusNotesAgentSetting.LotusAdminUsername, PlatformConnectionType.Export)]
		[SettingsSection(LotusNotesAgentSetting.ClientAuthorizationSettings)]
		[LocalizedRequired]
		[LocalizationAttribute("Configuration.Export_LotusNotes_AdminName_Name", "Configuration.Export_LotusNotes_AdminName_Description")]
        public string LotusAdminName { get; set; }

		/// <summary>
		/// IsHashed(true) appears only on the two password properties in this class, while the
		/// other hashed properties use the parameterless form.
		/// </summary>
		[IsHashed(true)]
		[ConnectionConfigMap(LotusNotesAgentSetting.LotusAdminPassword, PlatformConnectionType.Export)]
		[SettingsSection(LotusNotesAgentSetting.ClientAuthorizationSettings)]
		[LocalizedRequired]
		[LocalizationAttribute("Configuration.Export_LotusNotes_AdminPassword_Name", "Configuration.Export_LotusNotes_AdminPassword_Description")]
        public string LotusAdminPassword { get; set; }

        /// <summary>
        /// LotusNotesLogonType is the only property in this class without IsHashed, and it sits in
        /// the WindowsAuthorizationSettings section alongside the Windows user name and password.
        /// </summary>
        [ConnectionConfigMap(LotusNotesAgentSetting.LotusNotesLogonType, PlatformConnectionType.Export)]
		[SettingsSection(LotusNotesAgentSetting.WindowsAuthorizationSettings)]
		[LocalizedRequired]
		[LocalizationAttribute("Configuration.Export_LotusNotes_LogonType_Name", "Configuration.Export_LotusNotes_LogonType_Description")]
        public LogonType LotusNotesLogonType { get; set; }
		
		/// <summary>
		/// The Windows user name is marked required whatever the chosen LotusNotesLogonType is,
		/// because none of the attributes here links the two values.
		/// </summary>
		[IsHashed]
		[ConnectionConfigMap(LotusNotesAgentSetting.LotusWindowsUserName, PlatformConnectionType.Export)]
		[SettingsSection(LotusNotesAgentSetting.WindowsAuthorizationSettings)]
		[LocalizedRequired]
		[LocalizationAttribute("Configuration.Export_LotusNotes_WindowsUsername_Name", "Configuration.Export_LotusNotes_WindowsUsername_Description")]
        public string LotusWindowsUserName { get; set; }
		
		[IsHashed(true)]
		[ConnectionConfigMap(LotusNotesAgentSetting.LotusWindowsPassword, PlatformConnectionType.Export)]
		[SettingsSection(LotusNotesAgentSetting.WindowsAuthorizationSettings)]
		[LocalizedRequired]
		[LocalizationAttribute("Configuration.Export_LotusNotes_WindowsPassword_Name", "Configuration.Export_LotusNotes_WindowsPassword_Description")]
        public string LotusWindowsPassword { get; set; }

        /// <summary>
        /// ResourceDatabase and UserDatabase each have their own section and no LocalizedRequired,
        /// so either may be left empty.
        /// </summary>
        [IsHashed]
		[ConnectionConfigMap(LotusNotesAgentSetting.ResourceDatabase, PlatformConnectionType.Export)]
		[SettingsSection(LotusNotesAgentSetting.ResourceDatabaseDetails)]
		[LocalizationAttribute("Configuration.Export_LotusNotes_ResourceDatabase_Name", "Configuration.Export_LotusNotes_ResourceDatabase_Description")]
        public string ResourceDatabase { get; set; }

        [IsHashed]
		[ConnectionConfigMap(LotusNotesAgentSetting.UserDatabase, PlatformConnectionType.Export)]
		[SettingsSection(LotusNotesAgentSetting.UserDatabaseDetails)]
		[LocalizationAttribute("Configuration.Export_LotusNotes_UserDatabase_Name", "Configuration.Export_LotusNotes_UserDatabase_Description")]
		public string UserDatabase { get; set; }
	}
}
