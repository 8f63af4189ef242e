using mireza.Migration.Core;

namespace PoweredBy.Domain.Connections.ParameterModels;

/// <summary>
/// Parameter model for Oracle Communications connection settings
/// Contains connection parameters with default values for immediate use
/// </summary>
public class OracleCommunicationsSettingsParams : IPlatformConnectionSettingsParams
{
    /// <summary>
    /// Strings default to empty rather than null, so the domain check and mappers see empty text on
    /// unset fields.
    /// </summary>
    public string AdminPassword { get; set; } = string.Empty;
    public string AdminUsername { get; set; } = string.Empty;
    public ImapAuthentication AuthenticationType { get; set; }
    public string ServerAddress { get; set; } = string.Empty;
    public int ServerPort { get; set; }
    public bool StartTls { get; set; }
    public string TestPassword { get; set; } = string.Empty;
    public string TestUsername { get; set; } = string.Empty;
}
