using mireza.Common;
using System;
using System.ComponentModel;
using System.Linq;
using ZenroVo.Properties;

/// <summary>
/// Connection settings for a GroupWise server, shown in a property grid. A leading tab in a
/// category name sorts that category first, because the grid orders categories alphabetically and
/// the tab sorts before letters. Every string setter trims its value and passes null through, so a
/// property can hold null after assignment even though its field starts empty. Only the server port
/// is range-checked; the admin port accepts any integer.
/// </summary>
[DefaultProperty("ServerAddress")]
internal sealed class GroupWiseConnectionSettings
{
    #region Fields
    /// <summary>
    /// Whether the system address book is used.
    /// </summary>
    private bool _Value;
    /// <summary>
    /// String fields start empty rather than null, so an unset instance never returns null.
    /// </summary>
    private string _serverAddress = string.Empty;
    private string _trustedAppName = string.Empty;
    private string _trustedAppKey = string.Empty;
    private string _username = string.Empty;
    private string _password = string.Empty;
    private string _domain = string.Empty;
    private string _adminDomainpath = string.Empty;
    private string _treeName = string.Empty;
    /// <summary>
    /// 1677 matches the DefaultValue on GroupWiseServerPort; keep the two in step.
    /// </summary>
    private int _serverPort = 1677;
    /// <summary>
    /// 9710 matches the DefaultValue on GroupWiseAdminPort; keep the two in step.
    /// </summary>
    private int _adminPort = 9710;
    #endregion

    #region Constructors

    /// <summary>
    /// Sets the address book flag explicitly to false, the same value as its DefaultValue.
    /// </summary>
    public GroupWiseConnectionSettings()
    {
        this.GroupWiseUsersFromSystemAddressBook = false;
    }
    #endregion
    #region Properties
    /// <summary>
    /// Gets or sets the groupwise server address.
    /// </summary>
    [Category("\tServer Details")]
    [DisplayName("Address")]
    [Description("The hostname or IP address of the GroupWise server.")]
    public string GroupWiseServerAddress { get { return _serverAddress; } set { _serverAddress = value?.Trim(); } }
    /// <summary>
    /// Gets or sets the port to use to access Groupwise - default = 1677.
    /// </summary>
    [Description("The port number of the GroupWise server that a GroupWise Client can connect to (from 1024 to 65535).")]
    [DefaultValue(1677)]
    [Category("\tServer Details")]
    [DisplayName("Port")]
    public int GroupWiseServerPort
    {
        get { return _serverPort; }
        set
        {
            // The range 1024..65535 is inclusive at both ends. Values below 1024, such as 80, are
            // rejected. Rejected values leave the previous port unchanged.
            if (value < 1024 || value > 65535)
            {
                // The property grid catches exceptions from a setter and shows the message to the
                // user, so this text is what the user reads.
                throw new Exception(string.Format(Resources.GroupWiseForm_InvalidPortNumber, value));
            }

            _serverPort = value;
        }
    }

    /// <summary>
    /// Gets or sets the groupwise domain.
    /// </summary>
    [Description("The DN of the GroupWise domain object in the following format: dom1.groupwise.server. Either this or the 'Domain Path' below can be used to connect to the GroupWise domain.")]
    [Category("GroupWise 6.5.6 to 2012 Details")]
    [DisplayName("Domain DN")]
    public string GroupWiseDomain { get { return _domain; } set { _domain = value?.Trim(); } }
    /// <summary>
    /// Gets or sets the groupwise domain path.
    /// </summary>
    [Description("The path to the GroupWise domain. The path can be either a mapped drive or a UNC path. Either this or the 'Domain DN' above can be used to connect to the GroupWise domain.")]
    [Category("GroupWise 6.5.6 to 2012 Details")]
    [DisplayName("Domain Path")]
    public string GroupwiseAdminDomainPath { get { return _adminDomainpath; } set { _adminDomainpath = value?.Trim(); } }

    /// <summary>
    /// Gets or sets the tree name.
    /// </summary>
    [Description("The tree name that should be used. This setting is optional and if not specified, the current tree will be used.")]
    [DisplayName("Tree Name")]
    [Category("GroupWise 6.5.6 to 2012 Details")]
    public string GroupWiseTreeName { get { return _treeName; } set { _treeName = value?.Trim(); } }

    /// <summary>
    /// Gets or sets the admin/REST API port.
    /// </summary>
    [Category("GroupWise 2014 Details")]
    [Description("The port number that the GroupWise admin/REST API is available on")]
    [DefaultValue(9710)]
    [DisplayName("Admin/REST API Port")]
    public int GroupWiseAdminPort { get { return _adminPort; } set { _adminPort = value; } }

    /// <summary>
    /// Gets or sets the groupwise username.
    /// </summary>
    [Description("The name of a mail enabled admin user within the GroupWise system, used to test connections and to obtain user lists.")]
    [Category("Authentication Details")]
    [DisplayName("Admin Name")]
    public string GroupwiseUserName
    {
        get { return _username; }
        set
        {
            // Rejects any name containing a backslash, for example "DOMAIN\admin". It warns the
            // user and returns without assigning, so the previous name is kept.
            if (value != null && value.Contains("\\"))
            {
                MessageBoxEx.Show(Resources.GroupWiseServerSettings_GroupwiseUserName_ValidationError, Resources.Warning, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            // Assigned only after the backslash check passes. Null is stored as null.
            _username = value?.Trim();
        }
    }
    /// <summary>
    /// Gets or sets the groupwise password.
    /// </summary>
    [Category("Authentication Details")]
    [PasswordPropertyText(true)]
    [DisplayName("Password")]
    [Description("The password of a enabled admin user within the post office domain, used to test connections and to obtain user lists.")]
    public string GroupwisePassword { get { return _password; } set { _password = value?.Trim(); } }
    /// <summary>
    /// Gets or sets the name of the groupwise trusted app.
    /// </summary>
    [Description("The trusted application name that has been allocated to this program. The trusted application entry must be created in GroupWise prior to use.")]
    [Category("Trusted Application")]
    [DisplayName("Name")]
    public string GroupWiseTrustedAppName { get { return _trustedAppName; } set { _trustedAppName = value?.Trim(); } }

    /// <summary>
    /// Gets or sets the groupwise trusted app key.
    /// </summary>
    [DisplayName("Key")]
    [Category("Trusted Application")]
    [Description("The trusted application key as provided when registering the trusted application. The key should be entered exactly as provided.")]
    public string GroupWiseTrustedAppKey { get { return _trustedAppKey; } set { _trustedAppKey = value?.Trim(); } }

    /// <summary>
    /// Gets or sets a value indicating whether to use the system address book or query NDS.
    /// </summary>
    [Description("Use the system address book, rather than querying NDS for the GroupWise user list. This can be used in a multi-tree environment where full access to NDS is not available.")]
    [Category("GroupWise 6.5.6 to 2012 Details")]
    [DisplayName("Use System Address Book")]
    [DefaultValue(false)]
    public bool GroupWiseUsersFromSystemAddressBook { get { return _Value; } set { _Value = value; } }
    #endregion
}
