using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;

using mireza.Common.UI;
using mireza.Common;
using mireza.Migration.Core;
using System.Drawing.Design;

/// <summary>
/// Settings object shown in a property grid; each attribute set controls the category, label, help
/// text, editor and converter the grid uses for that property.
/// </summary>
internal sealed class PstArchiveOptions
{
    private bool _exportOnly;
    private MigrationContext _main;
    /// <summary>
    /// The field starts as "Archived" but the DefaultValue attribute on PstArchiveLabel says "PST
    /// Archive", so the grid treats the starting value as changed and shows it in bold.
    /// </summary>
    private string _pstArchiveLabel = "Archived";
    private PstArchiveNaming _pstArchiveNaming = PstArchiveNaming.OriginalLabelAndFolderStructure;
    /// <summary>
    /// Entries are upper case, so any comparison against folder display names has to ignore case or
    /// upper-case the name first for these to match.
    /// </summary>
    private List<string> _specialTitles = new List<string> { "IPM_ROOT", "INBOX", "DELETED ITEMS", "SENT ITEMS", "PERSONAL FOLDERS", "OUTBOX", "DRAFTS", "ARCHIVE", "CONFLICTS", "SYNC ISSUES" };
    private bool _autoGenIds = true;
    private bool _allowDuplicates = true;
    private string _pstEncoding = "Windows-1252";
    private List<string> _excludedClasses = new List<string>();
    /// <summary>
    /// Filled once per instance from the shared defaults; PstExtendedMapiProperties hands out this
    /// same list, so edits made through the grid change it in place.
    /// </summary>
    private List<ExtendedMapiPropertyName> _extendedMapiPropertyNames = ExtendedMapiPropertyDefinitions.GetDefaultExtendedMapiPropertyNames();
    private string _pstArchive2AnywhereUri = string.Empty;
    private string _pstArchive2AnywhereApiKey = string.Empty;
    private int _pstArchive2AnywhereRetry = 3;
    /// <summary>
    /// Milliseconds, so 120000 is two minutes.
    /// </summary>
    private int _pstArchive2AnywhereTimeout = 120000;
    private StubArchiveType _pstArchive2AnywhereType = StubArchiveType.None;
    private bool _allowUnsent = false;
    private bool _pstMissingFolderClass = false;

    /// <summary>
    /// The main context is kept but never read by any member of this class.
    /// </summary>
    public PstArchiveOptions(bool exportOnly, MigrationContext main)
    {
        _exportOnly = exportOnly;
        _main = main;
    }

    /// <summary>
    /// Only updates the flag; nothing else here reads or acts on it.
    /// </summary>
    public void SetEnabled(bool exportOnly)
    { 
        _exportOnly = exportOnly;
    }

    [DefaultValue(PstArchiveNaming.OriginalLabelAndFolderStructure)]
    [Category("PST Archive Options")]
    [Description("The folder structure and/or label/catogories that will be applied to migrated archive messages.")]
    [DisplayName("Archive Label Method")]
    [TypeConverter(typeof(CommonEnumConverter))]
    public PstArchiveNaming PstArchiveNaming
    {
        get { return _pstArchiveNaming; }
        set { _pstArchiveNaming = value; }
    }

	[Category("PST Archive Options")]
	[DefaultValue(false)]
	[DisplayName("Include Folders with missing Container Class")]
	[Description("Include a folder in the Export even if it is missing a Folder Container Class.")]
    public bool PstIncludeFolderWithMissingContainerClass
    {
        get { return _pstMissingFolderClass; }
        set { _pstMissingFolderClass = value; }
    }

    [DefaultValue("PST Archive")]
    [DisplayName("Archive Label")]
    [Description("The label/category that will be applied to migrated PST messages when labelling/categories are enabled.")]
    [Category("PST Archive Options")]
    public string PstArchiveLabel
    {
        get { return _pstArchiveLabel; }
        set { _pstArchiveLabel = value; }
    }

    /// <summary>
    /// No DefaultValue attribute is given, so the grid cannot reset this list or tell that it was
    /// changed.
    /// </summary>
    [Category("PST Archive Options")]
    [Description("The display names of the special PST folders.")]
    [DisplayName("PST Special Folder Names")]
	[Editor(typeof(PropertyEditor<StringListProperty, FolderNameValuePairForm, List<string>>), typeof(UITypeEditor))]
	[TypeConverter(typeof(StringListTypeConverter))]
    public List<string> PstSpecialFolderNames
    {
        // Returns the live list, not a copy; callers that modify it change the stored setting.
        get { return _specialTitles; }
        set { _specialTitles = value; }
    }

    [DefaultValue(true)]
    [DisplayName("Auto-Generate Missing Message IDs")]
    [Category("PST Archive Options")]
    [Description("Auto generate message Ids for messages that have none in PST archives.")]
    public bool PstAutoGenMissingMessageIds
    {
        get { return _autoGenIds; }
        set { _autoGenIds = value; }
    }

    [DefaultValue(true)]
    [DisplayName("Allow Duplicate Messages")]
    [Category("PST Archive Options")]
    [Description("Allow migration of duplicate messages when they may have been copied to multiple folders.")]
    public bool PstAllowDuplicateMessages
    {
        get { return _allowDuplicates; }
        set { _allowDuplicates = value; }
    }

    [DisplayName("Migrate Drafts")]
    [Category("PST Archive Options")]
    [DefaultValue(false)]
    [Description("Allow migration of unsent messages. Some fields, such as Message-ID, To and From may be automatically populated to allow migration to the destination system")]
    public bool PstAllowDrafts
    {
        get { return _allowUnsent; }
        set { _allowUnsent = value; }
    }

    /// <summary>
    /// Matching is exact, so a class listed here excludes only that class string and not classes
    /// that extend it.
    /// </summary>
    [Category("PST Archive Options")]
    [DisplayName("Excluded Item Classes")]
    [Description("Specify the list of item classes that will not be processed as part of a migration. Exact matches are made on the value specified here.")]
	[Editor(typeof(PropertyEditor<StringListProperty, StringForm, List<string>>), typeof(UITypeEditor))]
	[TypeConverter(typeof(StringListTypeConverter))]
    public List<string> PstExcludedItemTypes
    {
        get { return _excludedClasses; }
        set { _excludedClasses = value; }
    }

    /// <summary>
    /// The value is an encoding name stored as text; it is not checked here, so an unknown name
    /// only shows up where it is resolved into an encoding.
    /// </summary>
    [DefaultValue("Windows-1252")]
	[DisplayName("PST Encoding")]
	[Category("PST Archive Options")]
    [Description("Specify the encoding that the PST's have been created using.")]
	[TypeConverter(typeof(SystemEncodingConverter))]
    public string PstEncoding
    {
        get { return _pstEncoding; }
        set { _pstEncoding = value; }
    }

    [Description("Specify the list of custom Mapi properties to migrate (valid when migrating to Exchange/Office 365 only).")]
    [DisplayName("Extended Mapi Properties")]
    [Category("Mapi Properties Options")]
    [TypeConverter(typeof(StringListTypeConverter))]
    [Editor(typeof(PropertyEditor<ExtendedMapiPropertyListProperty, CustomMapiPropertyForm, List<ExtendedMapiPropertyName>>), typeof(UITypeEditor))]
    public List<ExtendedMapiPropertyName> PstExtendedMapiProperties
    {
        get { return _extendedMapiPropertyNames; }
        set { _extendedMapiPropertyNames = value; }
    }

    [Category("Archive2Anywhere")]
    [DisplayName("Archive Type")]
    [Description("The type of the archive that will be processed from Archive2Anywhere.")]
    [DefaultValue(StubArchiveType.None)]
    [TypeConverter(typeof(CommonEnumConverter))]
    public StubArchiveType PstArchive2AnywhereType
    {
        get { return _pstArchive2AnywhereType; }
        set { _pstArchive2AnywhereType = value; }
    }

    [Category("Archive2Anywhere")]
    [DefaultValue("")]
    [Description("The URL that will be used to make requests to re-hydrate email stubs from Archive2Anywhere.")]
    [DisplayName("Server URL")]
    public string PstArchive2AnywhereUri
    {
        get { return _pstArchive2AnywhereUri; }
        set { _pstArchive2AnywhereUri = value; }
    }

    [Category("Archive2Anywhere")]
    [Description("The API key required for calling the Archive2Anywhere endpoint.")]
    [DefaultValue("")]
    [DisplayName("API Key")]
    public string PstArchive2AnywhereApiKey
    {
        get { return _pstArchive2AnywhereApiKey; }
        set { _pstArchive2AnywhereApiKey = value; }
    }

    [Description("The number of times to retry rehydrating a stub before failing.")]
    [DefaultValue(3)]
    [Category("Archive2Anywhere")]
    [DisplayName("Retry Count")]
    public int PstArchive2AnywhereRetry
    {
        get { return _pstArchive2AnywhereRetry; }
        // Any int is accepted; a zero or negative count is not rejected here.
        set { _pstArchive2AnywhereRetry = value; }
    }

    [Description("The time (in milliseconds) before a connection will fail.")]
    [Category("Archive2Anywhere")]
    [DefaultValue(120000)]
	[DisplayName("Timeout")]
    public int PstArchive2AnywhereTimeout
    {
        get { return _pstArchive2AnywhereTimeout; }
        // Any int is accepted, including zero or negative values.
        set { _pstArchive2AnywhereTimeout = value; }
    }
}
