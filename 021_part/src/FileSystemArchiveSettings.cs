/*
 * Holds the options for migrating file-system mail archives as property-grid properties backed by
 * private fields. These cover the archive format, how the destination label or folder is chosen,
 * the label text, the special folder names and whether missing message IDs are generated. The
 * constructor also stores a MigrationContext and an overload flag, and SetEnabled replaces that
 * flag afterwards.
 */
using System.Windows.Forms;
using mireza.Common;
using mireza.Common.UI;

using mireza.Migration.Core;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

// file system archive settings
sealed class FileSystemArchiveSettings
{
    private MigrationContext _connector;
    private bool _overload;
    /// <summary>
    /// The two enum fields have no initializer, so each starts at its enum's zero value.
    /// </summary>
    private FileSystemArchiveFormatType _formatType;
    private FileSystemArchiveDestinationFolderType _destinationFolderType;

    private string _archiveLabel = "Mail Archive";
    private bool _autoGenerateMissingIds;
    /// <summary>
    /// Starts with four folder names. The getter hands out this same list instance, so an editor or
    /// caller that changes it changes these settings directly. The setter swaps in a whole new
    /// list, and null is accepted.
    /// </summary>
    private List<string> _specialFolderNames = new List<string> { "Migrated Folders", "Migrated Emails", "Imported Folders", "Exported Archived Messages" };

    public FileSystemArchiveSettings(bool overload, MigrationContext connector)
    {
        // Sets the message-ID option to true through its property, matching its
        // DefaultValue(true). Without this step the bool field would start false.
        FileSystemArchiveAutoMessageIds = true;
        _overload = overload;
        _connector = connector;
    }

    /// <summary>
    /// Replaces only the overload flag. The connector and all property values stay as they are.
    /// </summary>
    public void SetEnabled(bool overload)
    {
        _overload = overload;
    }

    [TypeConverter(typeof(StringListTypeConverter))]
    [Editor(typeof(PropertyEditor<StringListProperty, ImapNameValuePairForm, List<string>>), typeof(UITypeEditor))]
    [Category("Message Options")]
    [DisplayName("Special Folder Names")]
    [Description("The names of the special folders. Leave a folder name empty to exclude it from the migration, or if it does not exist.")]
    public List<string> FileSystemArchiveSpecialFolderNames
    {
        get { return _specialFolderNames; }
        set { _specialFolderNames = value; }
    }

    [DefaultValue(true)]
    [Category("Message Options")]
    [DisplayName("Auto Generate Missing Message Ids")]
    [Description("Use automatically generated message IDs for any messages that do not contain a message ID")]
    public bool FileSystemArchiveAutoMessageIds
    {
        get { return _autoGenerateMissingIds; }
        set { _autoGenerateMissingIds = value; }
    }


    [Category("Mail Archive Options")]
    [DisplayName("Archive Label Method")]
    [DefaultValue(FileSystemArchiveDestinationFolderType.Label)]
    [TypeConverter(typeof(CommonEnumConverter))]
    [Description("Select the way to specify the destination label or folder")]
    public FileSystemArchiveDestinationFolderType FileSystemArchiveDestinationFolderType
    {
        get { return _destinationFolderType; }
        set { _destinationFolderType = value; }
    }

    [DefaultValue("Mail Archive")]
    [Category("Mail Archive Options")]
    [DisplayName("Archive Label")]
    [Description("The label/category that will be applied to migrated FileSystemArchive messages when labelling/categories are enabled.")]
    public string FileSystemArchiveLabel
    {
        get { return _archiveLabel; }
        set { _archiveLabel = value; }
    }

    [Category("Mail Archive Options")]
    [DisplayName("Mail Archive Format Type")]
    [DefaultValue(FileSystemArchiveFormatType.Auto)]
    [TypeConverter(typeof(CommonEnumConverter))]
    [Description("Select the format type")]
    public FileSystemArchiveFormatType FileSystemArchiveFormatType
    {
        get { return _formatType; }
        set { _formatType = value; }
    }
}
