using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;
/// <summary>
/// Connection and admin details for an IMAP source. The ConfigurationMap keys tie each property to
/// its stored setting name.
/// </summary>
public class ImapExport
{
    /// <summary>
    /// Gets or sets the server address.
    /// </summary>
    /// <value>The server address.</value>
    [ConfigurationMap( "ImapServerAddress" )]
    public string? ServerAddress { get; set; } = null!;

    /// <summary>
    /// Gets or sets the server port.
    /// </summary>
    /// <value>The server port.</value>
    [ConfigurationMap( "ImapServerPort" )]
    public int Port { get; set; }

    /// <summary>
    /// Gets or sets the name of the admin.
    /// </summary>
    /// <value>The name of the admin.</value>
    [ConfigurationMap( "ImapAdminName" )]
    public string? AdminName { get; set; } = null!;

    /// <summary>
    /// Gets or sets the admin password.
    /// </summary>
    /// <value>The admin password.</value>
    [ConfigurationMap( "ImapAdminPassword" )]
    public string? AdminPassword { get; set; }
}
