/*
 * Holds the settings for an IMAP connection: the server address and port, the STARTTLS flag and
 * the test credentials.
 */
namespace PoweredBy.Domain.Connections.ParameterModels;

public class ImapSettingsParams : IPlatformConnectionSettingsParams
{
    public ImapSettingsParams() { }

    public string ServerAddress { get; set; } = string.Empty;
    /// <summary>
    /// No default is assigned, so the port reads 0 until it is set.
    /// </summary>
    public int ServerPort { get; set; }
    public bool StartTls { get; set; }
    public string TestPassword { get; set; } = string.Empty;
    public string TestUsername { get; set; } = string.Empty;
}
