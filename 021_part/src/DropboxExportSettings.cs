using System.ComponentModel;
using mireza.Common;
using mireza.Migration.Core;

/// <summary>
/// Export settings for a Dropbox source, shown through the attributed properties below. The
/// DefaultValue attributes match the field initialisers.
/// </summary>
internal sealed class DropboxExportSettings
{
    private MigrationContext _migrationContext;

    private bool _panelDropboxOptionsVisible;

    private DocumentEmailSharingType _dropboxDocumentSharingType = DocumentEmailSharingType.ACLResolvableEmail;
    private int _dropboxMaximumResultsPerRequest = 1000;

    /// <summary>
    ///     Initializes a new instance of the <see cref="DropboxExportSettings" /> class.
    /// </summary>
    /// <param name="panelDropboxOptionsVisible">if set to <c>true</c> the dropbox options are enabled.</param>
    /// <param name="migrationContext">The migration context.</param>
    public DropboxExportSettings(bool panelDropboxOptionsVisible, MigrationContext migrationContext)
    {
        _panelDropboxOptionsVisible = panelDropboxOptionsVisible;
        _migrationContext = migrationContext;
    }

    /// <summary>
    ///     Sets whether the dropbox options are enabled.
    /// </summary>
    public void SetIsEnabled(bool visible)
    {
        _panelDropboxOptionsVisible = visible;
    }

    /// <summary>
    ///     Gets or sets the type of the dropbox document sharing.
    /// </summary>
    /// <value>
    ///     The type of the dropbox document sharing.
    /// </value>
    [Category("Document Options")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [DefaultValue(DocumentEmailSharingType.ACLResolvableEmail)]
    [DisplayName("Dropbox Document Sharing")]
    [Description("Choose whether the document should be shared as per the source file ACLs if they can be resolved to email addresses (see documentation).")]
    public DocumentEmailSharingType DropboxDocumentSharingType { get => _dropboxDocumentSharingType; set => _dropboxDocumentSharingType = value; }

    /// <summary>
    ///     Gets or sets the dropbox maximum results per request.
    /// </summary>
    /// <value>
    ///     The dropbox maximum results per request.
    /// </value>
    [DefaultValue(1000)]
    [Category("Dropbox Options")]
    [DisplayName("Maximum Results Per Request")]
    [Description("The maximum number of items to return per a list folder request.")]
    public int DropboxMaximumResultsPerRequestExport
    {
        get => _dropboxMaximumResultsPerRequest;
        set
        {
            // Both bounds are exclusive, so only 101 to 1999 is stored. For example, 100 or 2000
            // is rejected. An out-of-range value shows a message box and keeps the previous value;
            // no exception is thrown.
            if (value > 100 && value < 2000)
            {
                _dropboxMaximumResultsPerRequest = value;
            }
            else
            {
                MessageBoxEx.Show("The apps specific password is invalid. Please correct then save settings again.", @"ZenroVo - Invalid Settings",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
    }
}
