/*
 * Holds the SharePoint on-premise export options edited in a property grid. These cover how
 * migrated documents are shared, how many items each export batch request returns, and which extra
 * document-library BaseTemplate IDs to export. Only the batch-size setter validates its input, and
 * it rejects out-of-range values with an error dialog instead of an exception.
 */
using System.Windows.Forms;
using mireza.Common;
using mireza.Common.UI;
using mireza.Migration.Core;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

sealed class SharePointOnPremiseSettings
{
    /// <summary>
    /// Starts at 500, inside the 100 to 5000 range that the setter enforces.
    /// </summary>
    int batchSizeExport = 500;

    DocumentEmailSharingType documentSharingType = DocumentEmailSharingType.ReuseSourcePermissions;

    /// <summary>
    /// The getter hands out this same list, so edits made through it change the settings directly.
    /// The setter accepts any list, including null.
    /// </summary>
    List<string> baseTemplateIds = new List<string>();

    public SharePointOnPremiseSettings()
    {
    }

    [DefaultValue(DocumentEmailSharingType.ReuseSourcePermissions)]
    [DisplayName("Document Sharing")]
    [Category("Document Options")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [Description("Choose whether the document should be shared as per the source file ACLs if they can be resolved to email addresses (see documentation).")]
    public DocumentEmailSharingType SharePointOnPremiseDocumentSharingType
    {
        get { return this.documentSharingType; }
        set { this.documentSharingType = value; }
    }

    // Export Only
    [DefaultValue(500)]
    [Category("Document Options")]
    [DisplayName("Export Batch Size")]
    [Description("The maximum number of items to return per a OneDrive batch file/folder request.")]
    public int SharePointOnPremiseBatchSizeExport
    {
        get { return this.batchSizeExport; }
        set
        {
            // Both bounds are inclusive: 100 and 5000 are accepted, while 99 or 5001 bring up the
            // dialog.
            if (value < 100 || value > 5000)
            {
                MessageBoxEx.Show(
                    "The Document Export Batch Size must be an integer between 100 and 5000 items.",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                // On rejection the previous batch size is kept and no exception is raised, so the
                // grid shows the old value again.
                return;
            }
            this.batchSizeExport = value;
        }            
    }

    ///<summary>
    /// Additional BaseTemplate (sharepoint) IDs to export
    /// (101, 109 and 700 are added by default)
    /// </summary>
    [TypeConverter(typeof(StringListTypeConverter))]
    [Editor(typeof(PropertyEditor<StringListProperty, StringForm, List<string>>), typeof(UITypeEditor))]
    [Category("Document Options")]
    [DisplayName("Document Library BaseTemplate IDs")]
    [Description("Additional document library BaseTemplate IDs to export. BaseTemplate IDs 101, 109 and 700 are exported by default.")]
    public List<string> SharePointOnPremiseDocumentLibraryBaseTemplateExport
    {
        get { return this.baseTemplateIds; }
        set { this.baseTemplateIds = value; }
    }
}
