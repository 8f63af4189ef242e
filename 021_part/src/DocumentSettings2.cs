/*
 * Exposes one setting, how a document is shared by email, for display in a property grid. The
 * attributes give its category, label and help text, and a converter for showing the enum values.
 */
using Autofac;
using mireza.Common;
using mireza.Migration.Core;
using NLog;

internal sealed class DocumentSettings2
{
    /// <summary>
    /// Starts at DEFAULT, the same value the DefaultValue attribute names, so a grid treats an
    /// untouched setting as unchanged.
    /// </summary>
    private DocumentEmailSharingType documentSharingType = DocumentEmailSharingType.DEFAULT;

    public DocumentSettings2()
    {
    }

    [System.ComponentModel.Category("Document Options")]
    [System.ComponentModel.TypeConverter(typeof(CommonEnumConverter))]
    [System.ComponentModel.DefaultValue(DocumentEmailSharingType.DEFAULT)]
    [System.ComponentModel.Description("Choose whether the document should be shared as per the source file ACLs if they can be resolved to email addresses (see documentation).")]
    [System.ComponentModel.DisplayName("Box Document Sharing")]
    public DocumentEmailSharingType BoxDocumentSharingType
    {
        get
        {
            return this.documentSharingType;
        }
        set
        {
            this.documentSharingType = value;
        }
    }
}
