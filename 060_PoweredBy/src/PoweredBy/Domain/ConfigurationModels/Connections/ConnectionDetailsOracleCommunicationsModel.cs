/*
 * Describes the source-side connection settings for an Oracle Communications server as a
 * serializable model whose properties carry attributes for required checks, pattern checks,
 * localized labels and hashing. Each property is tied by ConnectionConfigMap to a key with
 * PlatformConnectionType.Source. The same key strings appear on the ConfigurationMap properties of
 * OracleCommunicationsExport and OracleCommunicationsExportAdvanced, so the keys, not the property
 * names, are what these models share. The address, port and admin properties line up with the
 * basic export model. StartTls, AuthenticationType and the test account line up with the advanced
 * one.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Connections
{
    [Serializable]
    public class ConnectionDetailsOracleCommunicationsModel : ConnectionsDetailsBase
    {
        /// <summary>
        /// The pattern accepts either a run of lowercase letters, digits, hyphens and dots, or four
        /// groups of one to three digits, each optionally followed by a colon and one to five
        /// digits. It has no scheme part, unlike the Scalix address pattern.
        /// </summary>
        [LocalizedRequired]
        [LocalizedRegularExpression("^(([a-z0-9\\-\\.]+)|(\\d{1,3}.\\d{1,3}.\\d{1,3}.\\d{1,3}))(:[0-9]{1,5})?$")]
        [Localization(
            "Configuration.Export_OracleCommunications_ServerAddress_Name",
            "Configuration.Export_OracleCommunications_ServerAddress_Description")]
        [IsHashed]
        [ConnectionConfigMap("OracleCommunicationsServerAddress", PlatformConnectionType.Source)]
        public string? ServerAddress { get; set; }

        [LocalizedRequired]
        [Localization(
            "Configuration.Export_OracleCommunications_Port_Name",
            "Configuration.Export_OracleCommunications_Port_Description")]
        [IsHashed]
        [ConnectionConfigMap("OracleCommunicationsServerPort", PlatformConnectionType.Source)]
        public int Port { get; set; }

        /// <summary>
        /// The pattern has two alternatives. The first is a full local@domain form. The second is a
        /// bare local part with no @, so a plain account name also passes.
        /// </summary>
        [LocalizedRequired]
        [Localization(
            "Configuration.Export_OracleCommunications_AdminName_Name",
            "Configuration.Export_OracleCommunications_AdminName_Description")]
        [LocalizedRegularExpression("(^[a-zA-Z0-9!#$%&'*+\\/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+\\/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$)|((^[a-zA-Z0-9!#\\/$%&'*+=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#\\/$%&'*+=?^_`{|}~-]+)*)$)")]
        [IsHashed]
        [ConnectionConfigMap("OracleCommunicationsAdminName", PlatformConnectionType.Source)]
        public string? AdminName { get; set; }

        /// <summary>
        /// This is the only property here marked IsHashed(true). The other hashed properties use
        /// the parameterless form.
        /// </summary>
        [LocalizedRequired]
        [Localization(
            "Configuration.Export_OracleCommunications_AdminPassword_Name",
            "Configuration.Export_OracleCommunications_AdminPassword_Description")]
        [IsHashed(true)]
        [ConnectionConfigMap("OracleCommunicationsAdminPassword", PlatformConnectionType.Source)]
        public string? AdminPassword { get; set; }

        /// <summary>
        /// This uses the same two-form pattern as AdminName. Unlike the admin credentials, TestName
        /// and TestPassword carry no IsHashed attribute.
        /// </summary>
        [LocalizedRequired]
        [Localization(
            "Configuration.Export_OracleCommunications_TestName_Name",
            "Configuration.Export_OracleCommunications_TestName_Description")]
        [LocalizedRegularExpression("(^[a-zA-Z0-9!#$%&'*+\\/=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#$%&'*+\\/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$)|((^[a-zA-Z0-9!#\\/$%&'*+=?^_`{|}~-]+(?:\\.[a-zA-Z0-9!#\\/$%&'*+=?^_`{|}~-]+)*)$)")]
        [ConnectionConfigMap("OracleCommunicationsTestName", PlatformConnectionType.Source)]
        public string? TestName { get; set; }

        [LocalizedRequired]
        [Localization(
            "Configuration.Export_OracleCommunications_TestPassword_Name",
            "Configuration.Export_OracleCommunications_TestPassword_Description")]
        [ConnectionConfigMap("OracleCommunicationsTestPassword", PlatformConnectionType.Source)]
        public string? TestPassword { get; set; }

        /// <summary>
        /// This setting is not marked required. As a plain bool it defaults to false. Its key,
        /// OracleCommunicationsSSL, is also used by the nullable StartTls in the advanced export
        /// model.
        /// </summary>
        [Localization(
            "Configuration.Export_OracleCommunications_StartTls_Name",
            "Configuration.Export_OracleCommunications_StartTls_Description")]
        [IsHashed]
        [ConnectionConfigMap("OracleCommunicationsSSL", PlatformConnectionType.Source)]
        public bool StartTls { get; set; }

        /// <summary>
        /// This setting is also optional. When it is not set, it holds the default value of
        /// ImapAuthentication. Its key matches AuthenticationType in the advanced export model.
        /// </summary>
        [Localization(
            "Configuration.Export_OracleCommunications_AuthenticationType_Name",
            "Configuration.Export_OracleCommunications_AuthenticationType_Description")]
        [IsHashed]
        [ConnectionConfigMap("OracleCommunicationsAuthentication", PlatformConnectionType.Source)]
        public ImapAuthentication AuthenticationType { get; set; }
    }
}
