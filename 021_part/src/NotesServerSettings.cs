using mireza.Common.UI;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

/// <summary>
/// Class NotesServerSettings.
/// </summary>
[DefaultProperty("NotesServerAddress")]
internal sealed class NotesServerSettings
{
    /// <summary>
    /// Domino server settings for a property grid. The fields are initialized to the same values as
    /// the DefaultValue attributes, so a new instance shows as unmodified. The exception is
    /// NotesResourceViews, which has no DefaultValue and so always shows as set. Setters store
    /// values as given, with no trimming or validation. The leading tabs in category names put
    /// server details first, then the resource and user database groups, then Windows Login.
    /// </summary>
    private string _notesServerAddress = string.Empty;
    private string _notesIDPath = string.Empty;
    private string _notesAdminUsername = string.Empty;
    private string _notesAdminPassword = string.Empty;
    private string _notesUserDatabase = "names.nsf";
    private string _notesUserView = "$VIMPeople";
    private string _notesResourceDatabase = string.Empty;
    /// <summary>
    /// "InternetAddress" matches the DefaultValue on NotesImportNameField, which is backed by this
    /// field.
    /// </summary>
    private string _notesUsernameVariable = "InternetAddress";
    /// <summary>
    /// The backslash in "Notices\\Cancellations" is a single backslash at runtime. The grid keeps
    /// this list instance, so edits change it in place unless the editor assigns a new list.
    /// </summary>
    private List<string> _notesResourceView = new List<string> { "Resource Appointments", "Notices\\Cancellations", "Calendar" };
    private string _notesWindowsUserName = string.Empty;
    private string _notesWindowsPassword = string.Empty;

    /// <summary>
    /// Gets or sets the NotesServerAddress.
    /// </summary>
    [DisplayName("Server Address")]
    [Category("\t\tServer Details")]
    [Description("The IP address, hostname or name of the Domino server to connect to.")]
    [DefaultValue("")]
    public string NotesServerAddress { get { return _notesServerAddress; } set { _notesServerAddress = value; } }

    /// <summary>
    /// Gets or sets the notes ID path.
    /// </summary>
    [DisplayName("ID File Path")]
    [Description("The path to the Administrator's Notes ID file.")]
    [Category("\t\tServer Details")]
    [DefaultValue("")]
    [Editor(typeof(FileLocationEditor), typeof(UITypeEditor))]
    public string NotesIdPath { get { return _notesIDPath; } set { _notesIDPath = value; } }

    /// <summary>
    /// Gets or sets the Administrators username.
    /// </summary>
    [Category("\t\tServer Details")]
    [DisplayName("Admin Name")]
    [DefaultValue("")]
    [Description("The username of an Administrative user with permission to read all databases.")]
    public string NotesAdminUsername { get { return _notesAdminUsername; } set { _notesAdminUsername = value; } }

    /// <summary>
    /// Gets or sets the administrators password.
    /// </summary>
    [Description("The password of the Administrative user with permission to read all databases.")]
    [PasswordPropertyText(true)]
    [DefaultValue("")]
    [DisplayName("Admin Password")]
    [Category("\t\tServer Details")]
    public string NotesAdminPassword { get { return _notesAdminPassword; } set { _notesAdminPassword = value; } }

    /// <summary>
    /// Gets or sets the name of the resource database.
    /// </summary>
    [DisplayName("Resource Database")]
    [Description("The name of the Notes resource database on the server. Specify just the name and not the path. If there are no resources, leave this empty.")]
    [Category("\tResource Database Details")]
    [DefaultValue("")]
    public string NotesResourceDatabase { get { return _notesResourceDatabase; } set { _notesResourceDatabase = value; } }

    /// <summary>
    /// Gets or sets the views of the resource database.
    /// </summary>
    [Description("The names of the views within the resource database that contains resource information.")]
    [TypeConverter(typeof(StringListTypeConverter))]
    [DisplayName("Resource Views")]
    [Editor(typeof(PropertyEditor<StringListProperty, StringForm, List<string>>), typeof(UITypeEditor))]
    [Category("\tResource Database Details")]
    public List<string> NotesResourceViews { get { return _notesResourceView; } set { _notesResourceView = value; } }

    /// <summary>
    /// Gets or sets the notes user database - usually 'names.nsf'.
    /// </summary>
    [Description("The name of the Notes user database on the server. Specify just the name and not the path (usually just 'names.nsf').")]
    [Category("\tUser Database Details")]
    [DefaultValue("names.nsf")]
    [DisplayName("User Database")]
    public string NotesUserDatabase { get { return _notesUserDatabase; } set { _notesUserDatabase = value; } }

    /// <summary>
    /// Gets or sets the notes user view (default $VIMPeople).
    /// </summary>
    [Description("The name of the view within the user database that contains user information (usually '$VIMPeople').")]
    [DefaultValue("$VIMPeople")]
    [Category("\tUser Database Details")]
    [DisplayName("User View")]
    public string NotesUserView { get { return _notesUserView; } set { _notesUserView = value; } }
    /// <summary>
    /// Gets or sets the notes username variable.
    /// </summary>
    [DefaultValue("InternetAddress")]
    [DisplayName("Import Name Attribute")]
    [Description("The name of the Domino attribute used to generate the import name within the user list. Falls back on 'ShortName' if empty.")]
    [Category("\tUser Database Details")]
    public string NotesImportNameField { get { return _notesUsernameVariable; } set { _notesUsernameVariable = value; } }
    /// <summary>
    /// Gets or sets the notes windows username.
    /// </summary>
    [DisplayName("Windows Username")]
    [Category("Windows Login")]
    [Description("The full username (including domain if required) of the Windows user that will be used to run the Notes client.")]
    [DefaultValue("")]
    public string NotesWindowsUserName { get { return _notesWindowsUserName; } set { _notesWindowsUserName = value; } }
    /// <summary>
    /// Gets or sets the notes windows password.
    /// </summary>
    [Category("Windows Login")]
    [DisplayName("Windows Password")]
    [PasswordPropertyText(true)]
    [DefaultValue("")]
    [Description("The password for the Windows user that will run the Notes client.")]
    public string NotesWindowsPassword { get { return _notesWindowsPassword; } set { _notesWindowsPassword = value; } }
}
