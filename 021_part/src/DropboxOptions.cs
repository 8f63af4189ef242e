/*
 * Holds Dropbox migration settings, with Category, DisplayName, Description and DefaultValue
 * attributes for a property grid. Each numeric setter keeps a value only inside its allowed range.
 * Otherwise it shows an error box through MessageBoxEx and returns, so the field keeps its
 * previous value and nothing is thrown.
 */
using mireza.Common;
using System.ComponentModel;
using System.Windows.Forms;

internal sealed class DropboxOptions
{
    private bool sendEmailNotification;
    /// <summary>
    /// Milliseconds: 7200000 is 120 minutes. It must match the DefaultValue attribute below, or a
    /// property grid shows the default as changed.
    /// </summary>
    private int batchTimeoutCheck = 7200000;
    private int maximumResultsPerRequest = 1000;
    private int folderBatchSize = 500;
    private int fileBatchSize = 1000;

    [Description("Warning : When set to 'True' Email Notifications will be sent to users when files/folders have updated.")]
    [DefaultValue(false)]
    [DisplayName("File Modified Notification")]
    [Category("Notifications")]
    public bool DropboxSendEmailNotification
    {
        get
        {
            return this.sendEmailNotification;
        }
        set
        {
            this.sendEmailNotification = value;
        }
    }

    [Category("Dropbox Options")]
    [Description("Number of folders to send in each create folder batch request.")]
    [DisplayName("Folder Batch Size")]
    [DefaultValue(500)]
    public int DropboxFolderBatchSize
    {
        get
        {
            return this.folderBatchSize;
        }
        set
        {
            // The range 100 to 3000 is inclusive. 3000 is kept, while 99 or 3001 brings up the
            // error box and the size stays at its old value, for example 500.
            if (value >= 100 && value <= 3000)
            {
                this.folderBatchSize = value;
                return;
            }
            MessageBoxEx.Show(StringDecoder.alt(-1608958170), StringDecoder.alt(-1609027528), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    [Description("Number of files to send in each file batch request. Maximum (1000) files.")]
    [Category("Dropbox Options")]
    [DefaultValue(1000)]
    [DisplayName("File Batch Size")]
    public int DropboxFileBatchSize
    {
        get
        {
            return this.fileBatchSize;
        }
        set
        {
            // Allows 1 to 1000, so zero and negatives are rejected. The rejection message is
            // formatted with the 1000 limit.
            if (value >= 1 && value <= 1000)
            {
                this.fileBatchSize = value;
                return;
            }
            MessageBoxEx.Show(string.Format(StringDecoder.alt(-1608958215), 1000), StringDecoder.alt(-1609027528), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    [Category("Dropbox Options")]
    [DisplayName("Batch Complete Timeout Check")]
    [DefaultValue(7200000)]
    [Description("The maximum period of time used to check if a batch has completed. 7200000 msec (120 minutes) default.")]
    public int DropboxBatchTimeoutCheck
    {
        get
        {
            return this.batchTimeoutCheck;
        }
        set
        {
            // There is only a lower bound of 900000 ms (15 minutes). Any larger int, up to
            // int.MaxValue, is accepted.
            if (value >= 900000)
            {
                this.batchTimeoutCheck = value;
                return;
            }
            MessageBoxEx.Show(string.Format(StringDecoder.alt(-1608958265), 900000), StringDecoder.alt(-1609027528), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    [Description("The maximum number of items to return per a Dropbox request.")]
    [Category("Dropbox Options")]
    [DisplayName("Maximum Results Per Request")]
    [DefaultValue(1000)]
    public int DropboxMaximumResultsPerRequest
    {
        get
        {
            return this.maximumResultsPerRequest;
        }
        set
        {
            // The range 100 to 1000 is inclusive. 1000 is also the value formatted into the
            // rejection message.
            if (value >= 100 && value <= 1000)
            {
                this.maximumResultsPerRequest = value;
                return;
            }
            MessageBoxEx.Show(string.Format(StringDecoder.alt(-1608958300), 1000), StringDecoder.alt(-1609027528), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }
}
