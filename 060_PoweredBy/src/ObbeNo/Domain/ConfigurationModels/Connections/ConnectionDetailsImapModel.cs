/*
 * Declares the settings for an IMAP export connection on top of ConnectionsDetailsBase, with no
 * logic of its own. Every property maps to an Imap* config key through ConnectionConfigMap with
 * PlatformConnectionType.Export, and attributes add localization keys, required markers, patterns
 * and hashing flags. The admin and test credential pairs use the same name pattern but differ in
 * their hashing and secret markers.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Connections;

[Serializable]
public class ConnectionDetailsImapModel : ConnectionsDetailsBase
{
    public ConnectionDetailsImapModel()
        : base()
    { }

    /// <summary>
    /// The host branch allows only lower-case letters, digits, hyphens and dots, with an optional
    /// ":port" of one to five digits: "imap.contoso.com:993" passes, but "IMAP.Contoso.com" fails.
    /// </summary>
    [LocalizedRequired]
    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_Imap_ServerAddress_Name", "Configuration.Export_Imap_ServerAddress_Description")]
    [LocalizedRegularExpression(@"^(([a-z0-9\-\.]+)|(\d{1,3}.\d{1,3}.\d{1,3}.\d{1,3}))(:[0-9]{1,5})?$")]
    [IsHashed]
    [ConnectionConfigMap("ImapServerAddress", PlatformConnectionType.Export)]
    public string? ServerAddress { get; set; }

    /// <summary>
    /// Kept apart from any ":port" suffix that ServerAddress may also carry; the two values are
    /// stored under separate keys.
    /// </summary>
    [LocalizedRequired]
    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_Imap_Port_Name", "Configuration.Export_Imap_Port_Description")]
    [IsHashed]
    [ConnectionConfigMap("ImapServerPort", PlatformConnectionType.Export)]
    public int Port { get; set; }

    [LocalizedRequired]
    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_Imap_AdminName_Name", "Configuration.Export_Imap_AdminName_Description")]
    [LocalizedRegularExpression(@"(^[a-zA-Z0-9!#$%&'*+\/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+\/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$)|((^[a-zA-Z0-9!#\/$%&'*+=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#\/$%&'*+=?^_`{|}~-]+)*)$)")]
    [IsHashed]
    [ConnectionConfigMap("ImapAdminName", PlatformConnectionType.Export)]
    public string? AdminName { get; set; }

    /// <summary>
    /// Marked IsHashed(true), but unlike TestPassword not WriteOnlySecret.
    /// </summary>
    [LocalizedRequired]
    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_Imap_AdminPassword_Name", "Configuration.Export_Imap_AdminPassword_Description")]
    [IsHashed(true)]
    [ConnectionConfigMap("ImapAdminPassword", PlatformConnectionType.Export)]
    public string? AdminPassword { get; set; }

    /// <summary>
    /// The property is named StartTls but maps to the config key "ImapSSL", so a search for one
    /// name will not find the other.
    /// </summary>
    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_Imap_StartTls_Name", "Configuration.Export_Imap_StartTls_Description")]
    [IsHashed]
    [ConnectionConfigMap("ImapSSL", PlatformConnectionType.Export)]
    public bool StartTls { get; set; }

    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_Imap_AuthenticationType_Name", "Configuration.Export_Imap_AuthenticationType_Description")]
    [IsHashed]
    [ConnectionConfigMap("ImapAuthentication", PlatformConnectionType.Export)]
    public ImapAuthentication AuthenticationType { get; set; }

    /// <summary>
    /// Uses the same pattern as AdminName, but neither test field carries IsHashed.
    /// </summary>
    [LocalizedRequired]
    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_Imap_TestName_Name", "Configuration.Export_Imap_TestName_Description")]
    [LocalizedRegularExpression(@"(^[a-zA-Z0-9!#$%&'*+\/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+\/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$)|((^[a-zA-Z0-9!#\/$%&'*+=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#\/$%&'*+=?^_`{|}~-]+)*)$)")]
    [ConnectionConfigMap("ImapTestName", PlatformConnectionType.Export)]
    public string? TestName { get; set; }

    /// <summary>
    /// The only WriteOnlySecret in this class; it is also not hashed.
    /// </summary>
    [LocalizedRequired]
    [PoweredBy.Localization.Attributes.Localization("Configuration.Export_Imap_TestPassword_Name", "Configuration.Export_Imap_TestPassword_Description")]
    [ConnectionConfigMap("ImapTestPassword", PlatformConnectionType.Export)]
    [WriteOnlySecret]
    public string? TestPassword { get; set; }
}
