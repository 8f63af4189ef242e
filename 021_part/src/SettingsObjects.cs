/*
 * Holds the connection and test settings for a Scalix server, a Dropbox team account and a
 * personal Outlook account, each as a plain property bag. System.ComponentModel attributes group
 * the properties into categories and give them display names, descriptions and defaults, so that a
 * property grid or similar editor can show them. The objects share no state and need no call
 * order, because each property only reads or writes its own backing field. The Scalix string
 * setters trim their input, but the Dropbox and Outlook setters store values exactly as given.
 */
using System;
using System.ComponentModel;
using mireza.Migration.Core;

#region Scalix settings

/// <summary>
/// Edits Scalix server details and a test account, and trims every string property when it is set.
/// </summary>
[DefaultProperty("Server Address")]
internal sealed class ScalixSettings
{
  /// <summary>
  /// Starts at the enum's default value, because no initializer is given, and the DefaultValue
  /// attribute on the property does not assign it.
  /// </summary>
  private ConnectionProtocol m_ScalixConnectionProtocol;
  private string m_ScalixServerAddress = string.Empty;
  private string m_ScalixServerNames = string.Empty;
  /// <summary>
  /// Starts at 80, which matches the DefaultValue(80) attribute on the property, so the editor
  /// first shows the port as unchanged from its default.
  /// </summary>
  private int m_ScalixServerPort = 80;
  private string m_ScalixUsername = string.Empty;
  private string m_ScalixPassword = string.Empty;
  private string m_ScalixTestUsername = string.Empty;
  
  [Category( "Server Details" )]
  [DisplayName( "Server Address" )]
  [Description( "The hostname or IP address of the Scalix server." )]
  public string ScalixServerAddress
  {
    get { return m_ScalixServerAddress; }
    // Null is kept as null rather than trimmed, so a later reader can get null even though the
    // field starts empty; for example, "  mail.local " is stored as "mail.local".
    set { m_ScalixServerAddress = value == null ? null : value.Trim(); }
  }

  
  [Description( "A comma separated list of server names that are to be searched when retrieving users." )]
  [Category( "Server Details" )]
  [DisplayName( "Server Names")]
  public string ScalixServerNames
  {
    get { return m_ScalixServerNames; }
    set { m_ScalixServerNames = value == null ? null : value.Trim(); }
  }

  [Category( "Server Details" )]
  [DefaultValue( ConnectionProtocol.HTTP )]
  [Description( "Choose whether to use a secure, HTTPS encrypted connection, or a default unsecure HTTP connection." )]
  [DisplayName( "Connection Protocol" )]
  public ConnectionProtocol ScalixConnectionProtocol
  {
    get { return m_ScalixConnectionProtocol; }
    set { m_ScalixConnectionProtocol = value; }
  }

  [Category( "Server Details" )]
  [DefaultValue( 80 )]
  [DisplayName( "Port" )]
  [Description( "The port number of the server." )]
  public int ScalixServerPort
  {
    get { return m_ScalixServerPort; }
    set { m_ScalixServerPort = value; }
  }

  [Category( "Server Details" )]
  [Description( "The name of an mboxadmin enabled user within the Scalix system." )]
  [DisplayName( "Admin User Name" )]
  public string ScalixUsername
  {
    get { return m_ScalixUsername; }
    set { m_ScalixUsername = value == null ? null : value.Trim(); }
  }

  [DisplayName( "Password" )]
  [Description( "The password for the specified user name." )]
  [Category( "Server Details" )]
  [PasswordPropertyText( true )]
  public string ScalixPassword
  {
    get { return m_ScalixPassword; }
    // The password is trimmed like the other strings, so any leading or trailing spaces a user
    // types are dropped before the value is stored.
    set { m_ScalixPassword = value == null ? null : value.Trim(); }
  }
  
  [Category( "Test Settings" )]
  [DisplayName( "Test Email Address" )]
  [Description( "The full email address of a user within the system other than the admin user (used for testing connections)." )]
  public string ScalixTestUsername
  {
    get { return m_ScalixTestUsername; }
    set { m_ScalixTestUsername = value == null ? null : value.Trim(); }
  }

}

#endregion

#region Dropbox settings

/// <summary>
/// Edits Dropbox account and transfer settings, and stores each value exactly as given without
/// trimming or checking.
/// </summary>
internal sealed class DropboxSettings2
{
  private string m_DropboxTeamMemberFileAccessToken = string.Empty;
  /// <summary>
  /// Starts at 10, which matches the DefaultValue(10) attribute on DropboxRetryCount.
  /// </summary>
  private int m_DropboxRetryCount = 10;
  /// <summary>
  /// The starting value here is the one used until the property is set, whatever number the
  /// DefaultValue attribute on DropboxTimeout gives.
  /// </summary>
  private int m_DropboxTimeout = 180000;
  private string m_DropboxTeamFolderOwner = string.Empty;
  private string m_DropboxTestUserName = string.Empty;

  /// <summary>
  /// PasswordPropertyText is not applied, so an editor can show the access token in plain text.
  /// </summary>
  [Category( "Account Details" )]
  [Description( "File access token can be obtained by creating an app in the Dropbox app creation page (see documentation)." )]
  [DisplayName( "File Access Token" )]
  public string DropboxTeamMemberFileAccessToken
  {
    get { return m_DropboxTeamMemberFileAccessToken; }
    set { m_DropboxTeamMemberFileAccessToken = value; }
  }

  [Category( "Transfer Settings" )]
  [Description( "The number of times an operation will be attempted before failing." )]
  [DefaultValue( 10 )]
  [DisplayName( "Retry Count" )]
  public int DropboxRetryCount
  {
    get { return m_DropboxRetryCount; }
    set { m_DropboxRetryCount = value; }
  }

  [Category( "Transfer Settings" )]
  [Description( "The timeout that will apply to communications with the Dropbox server." )]
  [DisplayName( "Timeout" )]
  [DefaultValue( 1800000 )]
  public int DropboxTimeout
  {
    get { return m_DropboxTimeout; }
    set { m_DropboxTimeout = value; }
  }

  [DisplayName( "Team Folders Owner" )]
  [Category( "Account Details" )]
  [Description( "The email address of the user who will take ownership of 'Team Folders' in the destination (see documentation)." )]
  public string DropboxTeamFolderOwner
  {
    get { return m_DropboxTeamFolderOwner; }
    set { m_DropboxTeamFolderOwner = value; }
  }

  [Category( "Account Details" )]
  [Description( "The login email address of a non-admin user within the system to test.  This user must have the active status in Dropbox." )]
  [DisplayName( "Test User Name" )]
  public string DropboxTestUserName
  {
    get { return m_DropboxTestUserName; }
    set { m_DropboxTestUserName = value; }
  }
}

#endregion

#region Outlook account settings

/// <summary>
/// Edits the sign-in details for a personal Outlook account.
/// </summary>
[DefaultProperty( "ImapAdminName" )]
internal sealed class OutlookAccountSettings
{
  /// <summary>
  /// Both fields start as empty strings, which equal their DefaultValue("") attributes, so a new
  /// object shows both as unchanged from their defaults.
  /// </summary>
  private string m_ConsumerOutlookName = string.Empty;
  private string m_ConsumerOutlookPassword = string.Empty;

  [Category( "Authentication Details" )]
  [Description( "Specify the email address of a personal Outlook account" )]
  [DefaultValue( "" )]
  [DisplayName( "Email Address" )]
  public string ConsumerOutlookName
  {
    get { return m_ConsumerOutlookName; }
    set { m_ConsumerOutlookName = value; }
  }

  /// <summary>
  /// PasswordPropertyText(true) tells a property grid to mask the value as it is typed and shown.
  /// </summary>
  [PasswordPropertyText( true )]
  [Description( "Specify the password for the personal Outlook account. Note that you will have to generate a one-time password if 2 Factor Authentication is enabled on the account." )]
  [Category( "Authentication Details" )]
  [DefaultValue( "" )]
  [DisplayName( "Password" )]
  public string ConsumerOutlookPassword
  {
    get { return m_ConsumerOutlookPassword; }
    set { m_ConsumerOutlookPassword = value; }
  }
}

#endregion
