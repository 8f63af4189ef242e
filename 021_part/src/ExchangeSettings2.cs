/*
 * Holds the connection, credential, retry and timeout options for an Exchange Web Services
 * migration, along with the Microsoft Graph settings for Office 365 Groups and the
 * SharePoint/OneDrive settings, as properties that a property grid lays out by their Category,
 * DisplayName and Description attributes. Nearly every property passes straight through to a
 * private field, and the field's initializer gives the starting value. SharePointAdminUrl is the
 * one property with logic. Its getter reads SharePointHybrid, ExchangeWsDomainName and
 * ExchangeWsAdminName, so the derived URL depends on those being set before the first read. Its
 * setter rejects input that is not https and shows an error dialog.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using mireza.Common;
using mireza.Common.UI;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using System.ComponentModel;
using System.Drawing.Design;
using mireza.Migration.SharePoint.Common;

/// <summary>
/// Field initializers set the starting values, not the DefaultValue attributes. In a property grid
/// the attribute only decides which value shows as unchanged and what Reset restores.
/// </summary>
sealed class ExchangeSettings2
{
    /// <summary>
    /// Starts false, so SharePointAdminUrl derives a URL on read unless hybrid mode is switched on.
    /// </summary>
    bool _sharePointHybrid;
    
    /// <summary>
    /// Starts at the same URL that the DefaultValue on ExchangeWsAutoDiscoveryUrl names, so an
    /// untouched grid shows it as not modified.
    /// </summary>
    string _autoDiscoveryUrl = "https://autodiscover-s.outlook.com/autodiscover/autodiscover.svc";
    /// <summary>
    /// These start as empty strings rather than null. The SharePointAdminUrl getter tests the
    /// domain and admin names with IsNullOrEmpty, so empty means not entered yet.
    /// </summary>
    string _adminName = string.Empty;
    string _adminPassword = string.Empty;
    string _domainName = string.Empty;
    string _publicFolderUserName = string.Empty;
    /// <summary>
    /// Also works as a cache. Once the getter derives a value it is stored here and is not
    /// recomputed while it stays non-empty.
    /// </summary>
    string _sharePointAdminUrl = string.Empty;
    string _testUserName = string.Empty;
    /// <summary>
    /// The retry counts and the three timeout fields start at the values that their properties'
    /// DefaultValue attributes name. No range is checked on any of them, so zero or negative values
    /// are stored as given.
    /// </summary>
    int _sharePointRetryCount = 10;
    int _graphRetryCount = 10;
    int _sharePointTimeout = 1800000;
    int _graphTimeout = 1800000;
    int _retryCount = 10;
    int _timeout = 1200000;
    /// <summary>
    /// Held as a long while the timeouts are ints, so this property accepts a wider range.
    /// </summary>
    long _maxWaitTime = 1200000;
    /// <summary>
    /// These two enum fields have no initializer, so each starts at its enum's zero value.
    /// </summary>
    ExchangeCredentialMethod _credentialMethod;
    ExchangeWSAuthenticationMethod _authenticationMethod;
    bool _useLoggedInCredentials;

    string _directEwsUrl = string.Empty;
    /// <summary>
    /// Both start true, matching the DefaultValue(true) on their properties.
    /// </summary>
    bool _includePublicFoldersList = true;
    bool _anchorMailbox = true;
    /// <summary>
    /// No initializer, so this starts at the enum's zero value.
    /// </summary>
    ExchangeVersion _requestVersion;
    /// <summary>
    /// The Graph client id, client secret and test group email start empty, and none of them is
    /// checked in this class.
    /// </summary>
    string _graphClientId = string.Empty;
    string _graphClientSecret = string.Empty;
    string _office365GroupEmail = string.Empty;
    

    public ExchangeSettings2()
    {
    }

    [Category("Account Details")]
    [DisplayName("Exchange Request Version")]
    [DefaultValue(ExchangeVersion.Exchange2010Sp2)]
    [Description("The schema request version to use for communication with Exchange Web Services. Ignored for Exchange, as this is inferred from the platform selection.")]
    public ExchangeVersion ExchangeWsRequestVersion
    {
        get { return _requestVersion; }
        set { _requestVersion = value; }
    }

    [Category("Account Details")]
    [DisplayName("Autodiscovery Service URL")]
    [DefaultValue("https://autodiscover-s.outlook.com/autodiscover/autodiscover.svc")]
    [Description("The URL for the Exchange Auto Discovery Service to use when resolving addresses to use for the migration. Used if the direct Exchange EWS URL is not present. Should be used in preference to a direct EWS URL where possible.")]
    public string ExchangeWsAutoDiscoveryUrl
    {
        get { return _autoDiscoveryUrl; }
        set { _autoDiscoveryUrl = value; }
    }

    [Category("Account Details")]
    [DisplayName("Direct Exchange EWS URL")]
    [DefaultValue("")]
    [Description("The optional direct Exchange EWS server URL if the server for all users is known and constant. Used in preference of the Autodiscovery URL if present. Usually, autodiscovery should be used.")]
    public string ExchangeWsDirectEWSUrl
    {
        get { return _directEwsUrl; }
        set { _directEwsUrl = value; }
    }

    [Category("Account Details")]
    [DisplayName("Admin Details")]
    [Description("The email address of an administrator (for Office 365), or an email or username in the form 'domain\\user name' (for on-premise installations), setup to perform migrations.")]
    public string ExchangeWsAdminName
    {
        get { return _adminName; }
        set { _adminName = value; }
    }

    /// <summary>
    /// PasswordPropertyText only makes the property grid mask the text. The value is kept and
    /// returned as an ordinary string.
    /// </summary>
    [Category("Account Details")]
    [PasswordPropertyText(true)]
    [Description("The password for the specified admin account.")]
    [DisplayName("Admin Password")]
    public string ExchangeWsAdminPassword
    {
        get { return _adminPassword; }
        set { _adminPassword = value; }
    }

    [Category("Account Details")]
    [DisplayName("Domain Name")]
    [Description("The domain name of the Exchange domain.  This should be the internet domain of the Exchange system, not the local domain name.")]
    public string ExchangeWsDomainName
    {
        get { return _domainName; }
        set { _domainName = value; }
    }

    [Category("Office 365 Groups")]
    [DisplayName("Client Id")]
    [Description("Client Id can be obtained by registering an application under 'App registrations'\u00A0in Azure Active Directory (see documentation).")]
    public string MicrosoftGraphClientId { get { return _graphClientId; } set { _graphClientId = value; } }

    [Category("Office 365 Groups")]
    [DisplayName("Client Secret")]
    [PasswordPropertyText(true)]
    [Description("Client secret can be obtained by registering an application under 'App registrations'\u00A0in Azure Active Directory (see documentation).")]
    public string MicrosoftGraphClientSecret { get { return _graphClientSecret; } set { _graphClientSecret = value; } }
    
    [Category("Office 365 Groups")]
    [DisplayName("Test Office 365 Group Email")]
    [Description("The email address of a Office 365 Group that already exists")]
    public string Office365GroupEmail { get { return _office365GroupEmail; } set { _office365GroupEmail = value; } }

    [Category("Office 365 Groups")]
    [DisplayName("Retry Count")]
    [DefaultValue(10)]
    [Description("The number of times an operation will be attempted before failing.")]
    public int MicrosoftGraphRetryCount
    {
        get { return _graphRetryCount; }
        set { _graphRetryCount = value; }
    }

    [Category("Office 365 Groups")]
    [DisplayName("Timeout")]
    [DefaultValue(1800000)]
    [Description("The timeout for operations with the server.")]
    public int MicrosoftGraphTimeout
    {
        get { return _graphTimeout; }
        set { _graphTimeout = value; }
    }

    [Category("OneDrive for Business/SharePoint")]
    [DisplayName("SharePoint Admin Url")]
    [Description("The Url for the SharePoint admin center. Eg  https://tenant-admin.sharepoint.com")]
    public string SharePointAdminUrl
    {
        // Reading can change state. When not in hybrid mode and the stored URL is empty, the
        // getter derives a URL and stores it, so the first read after a domain or admin name is
        // entered fixes the value.
        get
        {
            // In hybrid mode the entered URL is returned untouched, even when empty, so a custom
            // admin URL is never replaced by a derived one.
            if (SharePointHybrid) return _sharePointAdminUrl;

            if (string.IsNullOrEmpty(_sharePointAdminUrl))
            {
                // Derivation needs at least one of the domain name or admin name, and the other
                // may be empty when both are passed on. With both empty, the stored empty or null
                // value is returned unchanged.
                if (!string.IsNullOrEmpty(ExchangeWsDomainName) || !string.IsNullOrEmpty(ExchangeWsAdminName))
                {
                    // The result is cached in the field. Later changes to the domain or admin name
                    // do not alter it unless the URL is first cleared to empty or null.
                    _sharePointAdminUrl = OneDriveHelper.GetSharePointAdminUrl(ExchangeWsDomainName, ExchangeWsAdminName);
                }
            }
            return _sharePointAdminUrl;
        }
        set
        {
            if (!string.IsNullOrEmpty(value) && !value.ToLower().StartsWith("https://"))
            {
                MessageBoxEx.Show(
                    "The SharePoint admin URL must start with 'https://':\r\nhttps://mytenant-admin.sharepoint.com",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                // The rejected value is dropped and the previous URL is kept. No exception is
                // thrown, so the grid treats this as a normal set.
                return;
            }
            _sharePointAdminUrl = value?.TrimEnd('/');
        }
    }

    [Category("OneDrive for Business/SharePoint")]
    [DisplayName("Hybrid Environment")]
    [Description("Allows a custom 'SharePoint Admin Url' and 'SharePoint My Sites Url' to be entered for Hybrid migration (see documentation).")]
    [DefaultValue(false)]
    public bool SharePointHybrid
    {
        // Changing this does not touch _sharePointAdminUrl. A URL derived earlier stays stored
        // when hybrid mode is switched on, and a hybrid URL stays when it is switched off.
        get { return _sharePointHybrid; }
        set { _sharePointHybrid = value; }
    }

    [Category("OneDrive for Business/SharePoint")]
    [DisplayName("Retry Count")]
    [DefaultValue(10)]
    [Description("The number of times an operation will be attempted before failing.")]
    public int SharePointRetryCount
    {
        get { return _sharePointRetryCount; }
        set { _sharePointRetryCount = value; }
    }

    [Category("OneDrive for Business/SharePoint")]
    [DisplayName("Timeout")]
    [DefaultValue(1800000)]
    [Description("The timeout that will apply to communications with the SharePoint server.")]
    public int SharePointTimeout
    {
        get { return _sharePointTimeout; }
        set { _sharePointTimeout = value; }
    }

    [Category("Account Details")]
    [DisplayName("Test User Name")]
    [Description("The email of a non-admin user within the system to test Impersonation or Delegation. Specify a primary SMTP email address or just the part before the '@' symbol and the domain name will be appended.  This user must have an active mailbox.")]
    public string ExchangeWsTestUserName
    {
        get { return _testUserName; }
        set { _testUserName = value; }
    }

    [Category("Account Details")]
    [DisplayName("Public Folder User Name")]
    [Description("The primary SMTP email address of the user that will be used when migrating Public Folders. This user must have an active mailbox.")]
    public string ExchangeWsPublicFolderUserName
    {
        get { return _publicFolderUserName; }
        set { _publicFolderUserName = value; }
    }

    [Category("Account Details")]
    [DisplayName("Authentication Method")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [DefaultValue(ExchangeWSAuthenticationMethod.Basic)]
    [Description("Choose the authetication type that will be used with the server. For Office 365 this should be set to 'Basic'.")]
    public ExchangeWSAuthenticationMethod ExchangeWsAuthenticationMethod
    {
        get { return _authenticationMethod; }
        set { _authenticationMethod = value; }
    }

    [Category("Account Details")]
    [DisplayName("Use Workstation Credentials")]
    [DefaultValue(false)]
    [Description("Use the credentials of the logged in user of the workstation to perform migrations rather than the provided username and password. The admin username and password is still required for auto-discovery.")]
    public bool ExchangeWsUseLoggedInCredentials
    {
        get { return _useLoggedInCredentials; }
        set { _useLoggedInCredentials = value; }
    }

    [Category("Account Details")]
    [DisplayName("Credential Method")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [DefaultValue(ExchangeCredentialMethod.Impersonation)]
    [Description("Choose whether to use Impersonation (recommended) or the user credentials when Impersonation cannot be used.")]
    public ExchangeCredentialMethod ExchangeWsCredentialMethod
    {
        get { return _credentialMethod; }
        set { _credentialMethod = value; }
    }

    [Category("Transfer Settings")]
    [DisplayName("Retry Count")]
    [DefaultValue(10)]
    [Description("The number of times an operation will be attempted before failing.")]
    public int ExchangeWsRetryCount
    {
        get { return _retryCount; }
        set { _retryCount = value; }
    }

    [Category("Transfer Settings")]
    [DisplayName("Max Wait Time")]
    [DefaultValue(120000)]
    [Description("Specify the maximum time that a wait operation can wait between exponential backoff retry attempts.")]
    public long ExchangeWsMaxWaitTime
    {
        get { return _maxWaitTime; }
        set { _maxWaitTime = value; }
    }

    [Category("Transfer Settings")]
    [DisplayName("Timeout")]
    [DefaultValue(1200000)]
    [Description("The timeout that will apply to communications with the Exchange server.")]
    public int ExchangeWsTimeout
    {
        get { return _timeout; }
        set { _timeout = value; }
    }

    [Category("Transfer Settings")]
    [DisplayName("Use X-AnchorMailbox Header")]
    [DefaultValue(true)]
    [Description("When using application impersonation, use the X-AnchorMailbox header to improve performance.")]
    public bool ExchangeWsAnchorMailbox
    {
        get { return _anchorMailbox; }
        set { _anchorMailbox = value; }
    }

    [Category("Public Folders")]
    [DisplayName("Include Public Folders in User List")]
    [DefaultValue(true)]
    [Description("Specifies whether Public Folders will be obtained when getting a user list.")]
    public bool ExchangeWsIncludePublicFoldersList
    {
        get { return _includePublicFoldersList; }
        set { _includePublicFoldersList = value; }
    }
}
