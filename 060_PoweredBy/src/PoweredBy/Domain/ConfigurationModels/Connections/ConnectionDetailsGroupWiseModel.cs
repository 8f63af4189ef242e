/*
 * Describes the GroupWise export connection as a serializable set of plain auto-properties whose
 * behaviour comes from their attributes. ConnectionConfigMap ties each property to a
 * GroupwiseAgentSetting key for the Export connection type. SettingsSection sorts the properties
 * into server details, trusted application, legacy and account archive groups. LocalizedRequired,
 * LocalizedRegularExpression, LocalizedRange and IntegerOnly supply the validation markers, and
 * LocalizationAttribute names the display text keys. Code that reads these attributes decides how
 * each value is stored, checked and shown, so the setters accept any value themselves.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using System;
using PoweredBy.Common.Enums;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Domain.Common;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Connections
{
    /// <summary>
    /// Marked Serializable for formatters that require the attribute, so any property added here
    /// must also be of a type those formatters can handle.
    /// </summary>
    [Serializable()]
    public class ConnectionDetailsGroupWiseModel : ConnectionsDetailsBase
    {
        /// <summary>
        /// The parameterless constructor leaves every property at its default value, so required
        /// strings stay null and both ports stay 0 until a caller or deserializer assigns them.
        /// </summary>
        public ConnectionDetailsGroupWiseModel()
        {
        }

        /// <summary>
        /// GroupWiseVersion is the only property here without a ConnectionConfigMap, so it has no
        /// GroupwiseAgentSetting key to map to, and it carries neither a required nor a pattern
        /// check.
        /// </summary>
        [IsHashed]
		[SettingsSection(GroupwiseAgentSetting.ServerDetails)]
		[LocalizationAttribute("Configuration.GroupWiseSettings_ServerAddress_Name", "Configuration.GroupWiseSettings_GroupWiseVersion_Description")]
        public GroupWiseVersion GroupWiseVersion { get; set; }

        /// <summary>
        /// ServerAddress must be present and must match the
        /// RegularExpression.GroupWiseServerConnection pattern, but both checks live in attributes,
        /// so the property itself still accepts null or any other string.
        /// </summary>
        [IsHashed]
		[ConnectionConfigMap(GroupwiseAgentSetting.ServerAddressKey, PlatformConnectionType.Export)]
		[SettingsSection(GroupwiseAgentSetting.ServerDetails)]
		[LocalizedRequired]
        [LocalizedRegularExpression(RegularExpression.GroupWiseServerConnection)]
		[LocalizationAttribute("Configuration.GroupWiseSettings_ServerAddress_Name", "Configuration.GroupWiseSettings_ServerAddress_Description")]
        public string ServerAddress { get; set; }

        /// <summary>
        /// UserName is required but has no pattern check, and it maps to its own agent key in the
        /// same ServerDetails section as the address and password.
        /// </summary>
        [IsHashed]
		[ConnectionConfigMap(GroupwiseAgentSetting.UserNameKey, PlatformConnectionType.Export)]
		[SettingsSection(GroupwiseAgentSetting.ServerDetails)]
		[LocalizedRequired]
		[LocalizationAttribute("Configuration.GroupWiseSettings_UserName_Name", "Configuration.GroupWiseSettings_UserName_Description")]
        public string UserName { get; set; }
		
		/// <summary>
		/// In this class IsHashed(true) appears only here and on TrustedAppKey, while every other
		/// hashed property uses the parameterless form, so whatever code reads the flag sees these
		/// two values differently from the rest.
		/// </summary>
		[IsHashed(true)]
		[ConnectionConfigMap(GroupwiseAgentSetting.PasswordKey, PlatformConnectionType.Export)]
		[SettingsSection(GroupwiseAgentSetting.ServerDetails)]
		[LocalizedRequired]
		[LocalizationAttribute("Configuration.GroupWiseSettings_Password_Name", "Configuration.GroupWiseSettings_Password_Description")]
        public string Password { get; set; }

        /// <summary>
        /// TrustedAppName and TrustedAppKey together form the TrustedApplication section, and both
        /// are required.
        /// </summary>
        [IsHashed]
		[ConnectionConfigMap(GroupwiseAgentSetting.TrustedAppName, PlatformConnectionType.Export)]
		[LocalizedRequired]
		[SettingsSection(GroupwiseAgentSetting.TrustedApplication)]
		[LocalizationAttribute("Configuration.GroupWiseSettings_TrustedAppName_Name", "Configuration.GroupWiseSettings_TrustedAppName_Description")]
        public string TrustedAppName { get; set; }

        /// <summary>
        /// TrustedAppKey must also match the RegularExpression.Base64Encoded pattern, so a key
        /// containing characters outside that pattern fails validation even when it is present.
        /// </summary>
        [IsHashed(true)]
		[ConnectionConfigMap(GroupwiseAgentSetting.TrustedAppKey, PlatformConnectionType.Export)]
		[SettingsSection(GroupwiseAgentSetting.TrustedApplication)]
		[LocalizedRequired]
		[LocalizedRegularExpression(RegularExpression.Base64Encoded)]
		[LocalizationAttribute("Configuration.GroupWiseSettings_TrustedAppKey_Name", "Configuration.GroupWiseSettings_TrustedAppKey_Description")]
        public string TrustedAppKey { get; set; }

        /// <summary>
        /// AdminDomainPath has no LocalizedRequired, so it is the one optional value in the
        /// LegacySettings section.
        /// </summary>
        [IsHashed]
		[ConnectionConfigMap(GroupwiseAgentSetting.AdminDomainPath, PlatformConnectionType.Export)]
		[SettingsSection(GroupwiseAgentSetting.LegacySettings)]
		[LocalizationAttribute("Configuration.GroupWiseSettings_AdminDomainPath_Name", "Configuration.GroupWiseSettings_AdminDomainPath_Description")]
        public string AdminDomainPath { get; set; }

        /// <summary>
        /// Domain shares the LegacySettings section with AdminDomainPath, but it is required and
        /// must match RegularExpression.Domain.
        /// </summary>
        [IsHashed]
		[ConnectionConfigMap(GroupwiseAgentSetting.Domain, PlatformConnectionType.Export)]
		[SettingsSection(GroupwiseAgentSetting.LegacySettings)]
		[LocalizedRegularExpression(RegularExpression.Domain)]
		[LocalizedRequired]
		[LocalizationAttribute("Configuration.GroupWiseSettings_Domain_Name", "Configuration.GroupWiseSettings_Domain_Description")]
        public string Domain { get; set; }

        /// <summary>
        /// The section is named by the literal "AccountArchiveSettings" rather than a
        /// GroupwiseAgentSetting constant, and the property name differs from its ArchiveMigration
        /// key, so both need checking by hand when either side changes.
        /// </summary>
        [IsHashed]
		[ConnectionConfigMap(GroupwiseAgentSetting.ArchiveMigration, PlatformConnectionType.Export)]
		[SettingsSection("AccountArchiveSettings")]
		[LocalizedRequired]
		[LocalizationAttribute("Configuration.GroupWiseSettings_AccountArchiveProcessing_Name", "Configuration.GroupWiseSettings_AccountArchiveProcessing_Description")]
        public ArchiveMigration AccountArchiveProcessing { get; set; }

		/// <summary>
		/// Being an int, the port is 0 when unset. LocalizedRange is applied without arguments, so
		/// any bounds come from that attribute's own definition rather than from this property.
		/// </summary>
		[IsHashed]
		[ConnectionConfigMap(GroupwiseAgentSetting.GroupWiseServerPort, PlatformConnectionType.Export)]
		[SettingsSection(GroupwiseAgentSetting.ServerDetails)]
		[LocalizedRange]
		[IntegerOnly]
		[LocalizationAttribute("Configuration.GroupWiseSetting_GroupWiseServerPort_Name", "Configuration.GroupWiseSettings_GroupWiseServerPort_Description")]
		public int GroupWiseServerPort { get; set; }

		/// <summary>
		/// The admin port copies the server port's section and validation attributes but maps to
		/// its own GroupWiseAdminPort key. GroupWiseSettingsAdvanced maps the same two port keys
		/// without any checks.
		/// </summary>
		[IsHashed]
		[ConnectionConfigMap(GroupwiseAgentSetting.GroupWiseAdminPort, PlatformConnectionType.Export)]
		[SettingsSection(GroupwiseAgentSetting.ServerDetails)]
		[LocalizedRange]
		[IntegerOnly]
		[LocalizationAttribute("Configuration.GroupWiseSetting_GroupWiseAdminPort_Name", "Configuration.GroupWiseSettings_GroupWiseAdminPort_Description")]
		public int GroupWiseAdminPort { get; set; }
	}
}
