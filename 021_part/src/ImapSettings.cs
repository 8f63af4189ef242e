/*
 * Describes an IMAP source server for a property grid: address and port, TLS, whether admin or
 * user credentials are used, the admin and test-user credentials, and the connect and read
 * timeouts. Each property is an auto-property whose initializer or type default matches its
 * DefaultValue attribute, so a fresh instance shows every value as unchanged. DefaultProperty
 * makes the grid select ImapServerAddress first.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using mireza.Common;
using mireza.Common.UI;
using mireza.Migration.Core;

// server settings for IMAP
[DefaultProperty("ImapServerAddress")]
sealed class ImapSettings
{
    public ImapSettings()
    {
    }

    [DefaultValue("")]
    [Category("Server Details")]
    [DisplayName("Server Address")]
    [Description("The IP address, hostname or name of the IMAP server to connect to.")]
    public string ImapServerAddress { get; set; } = string.Empty;

    /// <summary>
    /// 143 is the standard IMAP port, on which the Start TLS option upgrades the same connection.
    /// Toggling ImapSSL leaves this port unchanged.
    /// </summary>
    [DefaultValue(143)]
    [Category("Server Details")]
    [DisplayName("Server Port")]
    [Description("The IMAP port number to connect to.")]
    public int ImapServerPort { get; set; } = 143;

    [DefaultValue(false)]
    [Category("Server Details")]
    [DisplayName("Start TLS")]
    [Description("Set to true to attempt to use secure communications with the IMAP server.")]
    public bool ImapSSL { get; set; }

    [DefaultValue(ImapAuthentication.AdminCredentials)]
    [Category("Server Details")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [DisplayName("Authentication Type")]
    [Description("Choose whether to use admin or user credentials to authenticate to the IMAP server.")]
    public ImapAuthentication ImapAuthentication { get; set; } = ImapAuthentication.AdminCredentials;

    /// <summary>
    /// The admin name and password are only needed when ImapAuthentication is AdminCredentials, but
    /// no member here checks that pairing. Both start empty.
    /// </summary>
    [DefaultValue("")]
    [Category("Server Details")]
    [DisplayName("Admin Name")]
    [Description("Specify an admin name or email address to connect to the IMAP server. Only required if using admin credentials for 'Authentication Type'.")]
    public string ImapAdminName { get; set; } = string.Empty;

    /// <summary>
    /// PasswordPropertyText only masks the value in the grid. It is held as a plain string.
    /// </summary>
    [DefaultValue("")]
    [Category("Server Details")]
    [DisplayName("Admin Password")]
    [PasswordPropertyText(true)]
    [Description("Specify the admin password to connect to the IMAP server. Only required if using admin credentials for 'Authentication Type'.")]
    public string ImapAdminPassword { get; set; } = string.Empty;

    [DefaultValue("")]
    [DisplayName("Test Name")]
    [Category("Test Details")]
    [Description("Specify a test email address or username to connect to test connections to the IMAP server.")]
    public string ImapTestName { get; set; } = string.Empty;

    /// <summary>
    /// The test password is only needed when user credentials are chosen. Like the other strings,
    /// it starts empty rather than null.
    /// </summary>
    [DefaultValue("")]
    [Category("Test Details")]
    [DisplayName("Test Password")]
    [PasswordPropertyText(true)]
    [Description("Specify the password for the test user to connect to test connections to the IMAP server if user passwords are to be used.")]
    public string ImapTestPassword { get; set; } = string.Empty;

    /// <summary>
    /// Both timeouts are whole seconds, per their descriptions. Any int is stored, including zero
    /// or negative values.
    /// </summary>
    [DefaultValue(30)]
    [Category("Timeouts")]
    [DisplayName("Connect Timeout")]
    [Description("The server connect timeout in seconds.")]
    public int ImapServerConnectTimeout { get; set; } = 30;

    [DefaultValue(30)]
    [Category("Timeouts")]
    [DisplayName("Read Timeout")]
    [Description("The server read timeout in seconds.")]
    public int ImapServerReadTimeout { get; set; } = 30;
}
