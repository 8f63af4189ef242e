/*
 * Holds the account and transfer options for Dropbox migrations as plain properties. Each property
 * is backed by a private field and carries attributes that a property grid uses for its label,
 * help text and grouping. Getters and setters store and return values unchanged, with no
 * validation, so empty or null strings pass straight through. The authorisation code names
 * WebBrowserEditor as its UI editor, and the retry count declares a default that matches its field
 * initialiser.
 */
using System.ComponentModel;
using System.Drawing.Design;
using mireza.Common.UI;
using mireza.Migration.Core;

/// <summary>
///     The settings for migrating to and from Dropbox.
/// </summary>
internal sealed class DropboxSettings
{
    private string authorisationCode = string.Empty;

    private string adminEmail = string.Empty;

    private string domain = string.Empty;

    /// <summary>
    /// Starts at 20 to agree with the DefaultValue on DropboxRetryCount. A property grid compares
    /// against that attribute to decide whether to show the value as changed and what Reset
    /// restores, so the two numbers must be changed together.
    /// </summary>
    private int retryCount = 20;

    private string testUserName = string.Empty;

    private string testTeamFolder = string.Empty;

    /// <summary>
    ///     Initializes a new instance of the <see cref="DropboxSettings"/> class.
    /// </summary>
    public DropboxSettings()
    {
    }

    /// <summary>
    /// Through the Editor attribute, a property grid opens WebBrowserEditor for this value instead
    /// of offering only plain text entry.
    /// </summary>
    [DisplayName("Authorisation Code")]
    [Description("Authorisation Code returned from Dropbox when authorising ZenroVo.")]
    [Platform(MigrationPlatformImport.Dropbox)]
    [Editor(typeof (WebBrowserEditor), typeof (UITypeEditor))]
    [Category("Account Details")]
    public string DropboxAuthorisationCode
    {
        get
        {
            return this.authorisationCode;
        }

        set
        {
            this.authorisationCode = value;
        }
    }

    [Description("Team Admin Email Address")]
    [Category("Account Details")]
    [DisplayName("Admin Email")]
    public string DropboxAdminEmail
    {
        get
        {
            return this.adminEmail;
        }

        set
        {
            this.adminEmail = value;
        }
    }

    [Description("Domain name specified when registering ZenroVo")]
    [Category("Account Details")]
    [DisplayName("Domain")]
    public string DropboxDomain
    {
        get
        {
            return this.domain;
        }

        set
        {
            this.domain = value;
        }
    }

    [Description("The number of times an operation will be attempted before failing.")]
    [Category("Transfer Settings")]
    [DefaultValue(20)]
    [DisplayName("Retry Count")]
    public int DropboxRetryCount
    {
        get
        {
            return this.retryCount;
        }

        // Any int is stored, including zero or negative values; what such a count means is left to
        // the code that reads it.
        set
        {
            this.retryCount = value;
        }
    }

    [DisplayName("Test User Name")]
    [Category("Account Details")]
    [Description("The login email address of a non-admin user within the system to test.  This user must have the active status in Dropbox.")]
    public string DropboxTestUserName
    {
        get
        {
            return this.testUserName;
        }

        set
        {
            this.testUserName = value;
        }
    }

    [Description("Name of a team folder to test")]
    [Category("Account Details")]
    [DisplayName("Test Team Folder")]
    public string DropboxTestTeamFolder
    {
        get
        {
            return this.testTeamFolder;
        }

        set
        {
            this.testTeamFolder = value;
        }
    }
}
