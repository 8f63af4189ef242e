using System.ComponentModel;

/// <summary>
/// Credentials of a personal Yahoo account.
/// </summary>
[DefaultProperty("ImapAdminName")]
internal sealed class YahooCredentials
{
    /// <summary>
    /// Fields start empty, and the setters store values untrimmed and unchecked, so null can be
    /// stored.
    /// </summary>
    private string _consumerYahooName = string.Empty;
    private string _consumerYahooPassword = string.Empty;

    /// <summary>
    /// Gets or sets the email address of the account.
    /// </summary>
    [DisplayName("Email Address")]
    [Category("Authentication Details")]
    [Description("Specify the email address of a personal Yahoo account")]
    [DefaultValue("")]
    public string ConsumerYahooName { get { return _consumerYahooName; } set { _consumerYahooName = value; } }

    /// <summary>
    /// Gets or sets the password of the account.
    /// </summary>
    [DisplayName("Password")]
    [Description("Specify the password for the personal Yahoo account. Note that you will have to generate a one-time password if 2 Factor Authentication is enabled on the account.")]
    [PasswordPropertyText(true)]
    [Category("Authentication Details")]
    [DefaultValue("")]
    public string ConsumerYahooPassword { get { return _consumerYahooPassword; } set { _consumerYahooPassword = value; } }
}
