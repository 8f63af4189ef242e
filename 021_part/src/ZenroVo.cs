/*
 * Holds the user-editable option sets for reports, for BoxSettings and for ZimbraSettings, plus
 * the About dialog. Each settings class is a bag of properties whose attributes (DisplayName,
 * Category, Description, DefaultValue, Browsable, Editor, TypeConverter) tell a property-grid
 * editor how to show and edit them. Starting values come from field and property initializers, not
 * from DefaultValue, which only tells the grid what counts as unchanged. ReportSettings is the
 * only class with setter logic: its report format and user-report flag are coupled. AboutForm
 * builds its controls in InitializeComponent, offers an installer download named after the running
 * assembly version, and mirrors a registry flag through a checkbox.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using System.Windows.Forms;
using System.ServiceModel;
using System.Data.SQLite;
using System.IO;
using System.Data;
using PoweredBy.ResultsProvider;
using mireza.Common;
using mireza.Migration.Core;
using Autofac;
using NLog;
using PoweredBy.Common;
using mireza.Common.UI;
using mireza.Migration.Imap;
using MaterialSkin;
using MaterialSkin.Controls;

/// <summary>
/// Report, output and notification options. DefaultProperty makes NotificationSendEmail the
/// property a grid selects first when an instance is shown.
/// </summary>
[DefaultProperty("NotificationSendEmail")]
internal sealed class ReportSettings
{
    /// <summary>
    /// Has no initializer, so it starts at the enum's zero value; the DefaultValue(Pdf) on
    /// ReportFormatType does not assign it.
    /// </summary>
    private ReportFormatType _reportFormat;
    private bool _produceUserReports;

    private bool _playSound;
    private bool _recordDocIds;
    private bool _recordAll;
    private bool _produceInProgressCsvReports;
    /// <summary>
    /// These true initializers match the DefaultValue(true) on their properties, so a grid shows
    /// the fresh values as unchanged rather than modified.
    /// </summary>
    private bool _produceReports = true;
    private bool _launchReportViewer = true;
    private string _customImagePath = "";

    public ReportSettings()
    {
        // Goes through the ProduceUserReports setter, so this false is ignored if the current
        // format is already Pdf; it only takes effect for a non-Pdf starting format.
        ProduceUserReports = false;

        PlaySound = false;

        RecordDocumentIds = false;

        RecordAllResults = false;

        ProduceInProgressCsvReports = false;
    }

    /// <summary>
    /// The initializer gives the real starting value; DefaultValue only drives the grid's reset and
    /// bold-when-changed display.
    /// </summary>
    [DisplayName("Save Results")]
    [Category("Output Options")]
    [Description("Save results to disk at the end of a migration run. Can take some time with large migrations.")]
    [DefaultValue(true)]
    public bool SaveResultsToDisk { get; set; } = true;

    [Category("Output Options")]
    [Description(
        "Write CSV report files as each user migration completes rather than at the end of all migrations.")]
    [DisplayName("In Progress CSV Reports")]
    [DefaultValue(false)]
    [Browsable(true)]
    public bool ProduceInProgressCsvReports
    {
        get => _produceInProgressCsvReports; set => _produceInProgressCsvReports = value;
    }

    [Category("Output Options")]
    [DefaultValue(true)]
    [Description(
        "Save results to disk at the end of a migration run when a migration has been cancelled.  This option does not override the main 'Auto Save' option")]
    [DisplayName("Save Results on Cancel")]
    public bool SaveResultsOnCancel { get; set; } = true;

    [Category("Output Options")]
    [DefaultValue(false)]
    [Description(
        "If true, record both successes and failures in the results files otherwise just record failures (default and recommended). Overall statistics for success and failure are always available.")]
    [DisplayName("Record Successes")]
    [Browsable(false)]
    public bool RecordAllResults
    {
        get => _recordAll; set => _recordAll = value;
    }

    /// <summary>
    /// Each instance gets its own list seeded with three Name/Value pairs; Name is the message text
    /// to match and Value its replacement in user reports. The custom editor and converter let the
    /// grid edit the list as a whole.
    /// </summary>
    [TypeConverter(typeof(StringListTypeConverter))]
    [Category("Output Options")]
    [Editor(
        typeof(PropertyEditor<NameValuePairListProperty, CustomNameValuePairForm, List<NameValueStringPair>>),
        typeof(System.Drawing.Design.UITypeEditor))]
    [DisplayName("Error Reason Modifications")]
    [Description("Specify replacement values for error messages in user reports")]
    public List<NameValueStringPair> ResultReplacements { get; set; } =
        new List<NameValueStringPair>()
        {
            new NameValueStringPair()
            {
                Name = "Insufficient Storage Available.",
                Value = "Not enough storage space at destination."
            },
            new NameValueStringPair()
            {
                Name = "Warning: no access to tag * on server",
                Value = "No access to a tag on the server."
            },
            new NameValueStringPair()
            {
                Name = "The recipient address",
                Value = "Recipient is not valid"
            }
        };
    [DefaultValue(false)]
    [Category("Output Options")]
    [DisplayName("Record Document Mappings")]
    [Description("If true, write a CSV file containing document mappings for migrated Drive items.")]
    public bool RecordDocumentIds
    {
        get => _recordDocIds; set => _recordDocIds = value;
    }

    [Description(
        "Send email notifications to the email addresses specified in 'Notification Email Addresess' when a migration completes.  The admin account for the destination platform is used to send the notification.")]
    [DefaultValue(true)]
    [Category("Notification Settings")]
    [DisplayName("Send Email Notifications")]
    public bool NotificationSendEmail { get; set; } = true;

    /// <summary>
    /// Starts as an empty list per instance, edited through the generic string-list PropertyEditor.
    /// </summary>
    [Editor(typeof(PropertyEditor<StringListProperty, StringForm, List<string>>), typeof(System.Drawing.Design.UITypeEditor))]
    [TypeConverter(typeof(StringListTypeConverter))]
    [Description("Provide a list of email addresses to send email notifications to.")]
    [Category("Notification Settings")]
    [DisplayName("Notification Email Addresses")]
    public List<String> NotificationEmailAddresses { get; set; } = new List<string>();

    [Category("Notification Settings")]
    [DefaultValue(true)]
    [Description("Flash the Windows taskbar when the migration process completes")]
    [DisplayName("Flash Taskbar")]
    public Boolean FlashTaskbar { get; set; } = true;

    [DisplayName("Play Sound")]
    [Description("Play a sound when the migration process completes")]
    [DefaultValue(false)]
    [Category("Notification Settings")]
    public Boolean PlaySound
    {
        get => _playSound;
        set => _playSound = value;
    }

    /// <summary>
    /// Empty by default; WindowsFileNameConverter supplies how the grid converts and offers the
    /// sound name.
    /// </summary>
    [TypeConverterAttribute(typeof(WindowsFileNameConverter))]
    [DisplayName("Sound Name")]
    [Description("The sound to play when the migration process completes")]
    [Category("Notification Settings")]
    public String WavFileName { get; set; } = "";

    [DisplayName("Report format")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [Description("Format of the report file")]
    [DefaultValue(mireza.Common.ReportFormatType.Pdf)]
    [Category("Reports")]
    public ReportFormatType ReportFormatType
    {
        get { return _reportFormat; }
        // Pdf forces user reports on. Example: with ProduceUserReports false, assigning Pdf stores
        // Pdf and then sets ProduceUserReports to true; assigning any other format leaves the flag
        // as it was.
        set
        {
            _reportFormat = value;
            if (value == mireza.Common.ReportFormatType.Pdf) ProduceUserReports = true;
        }
    }

    [DefaultValue(true)]
    [DisplayName("Create Migration Report")]
    [Description("Create PDF report(s) when the migration completes. This process can take some time.")]
    [Category("Reports")]
    [Browsable(true)]
    public bool ProduceReports
    {
        get => _produceReports;
        set => _produceReports = value;
    }

    [Browsable(true)]
    [Category("Reports")]
    [DisplayName("Create User Reports")]
    [Description(
        "When producing PDF reports, create individual reports for each migrated user. If 'False' user reports are created as part of the main migration report and if 'True' as individual documents.")]
    [DefaultValue(false)]
    public bool ProduceUserReports
    {
        get => _produceUserReports;
        // While the format is Pdf, a false assignment returns early and the flag stays true; true
        // is always stored. Example: format Pdf, set false, read back true. Switch to a non-Pdf
        // format first and false is stored. Whichever order the two properties are set in, Pdf
        // ends with user reports on.
        set
        {
            if (ReportFormatType == mireza.Common.ReportFormatType.Pdf && !value)
                return;
            _produceUserReports = value;
        }
    }

    [Description("Attempt to automatically launch the created PDF or HTML reports.")]
    [DefaultValue(true)]
    [DisplayName("Launch Report Viewer")]
    [Browsable(true)]
    [Category("Reports")]
    public bool LaunchReportViewer
    {
        get => _launchReportViewer;
        set => _launchReportViewer = value;
    }

    /// <summary>
    /// ImageFileNameEditor gives the grid a file-picking editor; an empty path is the stated
    /// default.
    /// </summary>
    [Editor(typeof(ImageFileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Category("Report Customisation")]
    [DefaultValue("")]
    [Description("Specify the path to an image file which can optionally replace the default one in reports.")]
    [DisplayName("Image Path")]
    [Browsable(true)]
    public string CustomImagePath
    {
        get => _customImagePath; set => _customImagePath = value;
    }

    [DisplayName("Report Title")]
    [Category("Report Customisation")]
    [Description("Specify a report title that can be used instead of the default.")]
    [DefaultValue("")]
    [Browsable(true)]
    public string CustomReportTitle { get; set; } = "";
}

/// <summary>
/// Account and transfer values with no setter logic; every string starts empty except the redirect
/// URI, whose initializer matches its DefaultValue.
/// </summary>
internal sealed class BoxSettings
{
    public BoxSettings()
    {
    }

    [Category("Account Details")]
    [Description("Client Id can be obtained by creating an app in the Box app creation page (see documentation).")]
    [DisplayName("Client ID")]
    public string BoxClientId { get; set; } = "";
    [Description("Client secret can be obtained by creating an app in the Box app creation page (see documentation).")]
    [Category("Account Details")]
    [DisplayName("Client Secret")]
    public string BoxClientSecret { get; set; } = "";
    [Category("Account Details")]
    [Description("Redirect URI entered in Box API console.")]
    [DisplayName("Redirect URI")]
    [DefaultValue("https://callback.example/callback")]
    public string BoxRedirectUri { get; set; } = "https://callback.example/callback";
    [DisplayName("Admin Email")]
    [Description("Admin Email")]
    [Category("Account Details")]
    public string BoxAdminEmail { get; set; } = "";
    /// <summary>
    /// Edited through WebBrowserEditor instead of a plain text box.
    /// </summary>
    [Description("Authorisation Code")]
    [Platform(MigrationPlatformExport.Box)]
    [DisplayName("Authorisation Code")]
    [Category("Account Details")]
    [Editor(typeof(WebBrowserEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public string BoxAuthorisationCode { get; set; } = "";
    [Description("The login email address of a non-admin user within the system to test. This user must have the active status in Box.")]
    [Category("Account Details")]
    [DisplayName("Test User Name")]
    public string BoxTestUserName { get; set; } = "";
    /// <summary>
    /// The retry count and timeout initializers match their DefaultValue attributes, so the grid
    /// treats the starting numbers as unchanged.
    /// </summary>
    [DefaultValue(10)]
    [Category("Transfer Settings")]
    [DisplayName("Retry Count")]
    [Description("The number of times an operation will be attempted before failing.")]
    public int BoxRetryCount { get; set; } = 10;
    [DefaultValue(1800000)]
    [Description("The timeout that will apply to communications with the Exchange server.")]
    [DisplayName("Timeout")]
    [Category("Transfer Settings")]
    public int BoxTimeout { get; set; } = 1800000;
}

/// <summary>
/// Mailbox export options grouped by item type. Every property is a plain get/set over a private
/// field, and each field's initial value matches its DefaultValue attribute.
/// </summary>
internal sealed class ZimbraSettings
{
    private bool _migrateIncomingAppointments;
    private bool _migrateIncomingTasks;
    private bool _exportAllGroupMembers = true;
    private bool _migrateIncomingContacts;
    private bool _migrateIncomingEmailFolders;
    private bool _migrateCategories = true;
    private bool _useMetaDataDate;

    public ZimbraSettings()
    {
    }


    /// <summary>
    /// Four properties share the display name "Migrate Incoming Shared Folders"; the grid tells
    /// them apart only by their Category.
    /// </summary>
    [Category("Calendar Options")]
    [Description("Migrate folders that have been shared with the user being migrated.")]
    [DisplayName("Migrate Incoming Shared Folders")]
    [DefaultValue(false)]
    public bool ZimbraIncomingAppointmentFolders
    {
        get => _migrateIncomingAppointments; set => _migrateIncomingAppointments = value;
    }

    [DefaultValue(false)]
    [Category("Task Options")]
    [DisplayName("Migrate Incoming Shared Folders")]
    [Description("Migrate folders that have been shared with the user being migrated.")]
    public bool ZimbraIncomingTaskFolders
    {
        get => _migrateIncomingTasks; set => _migrateIncomingTasks = value;
    }

    [DefaultValue(true)]
    [DisplayName("Migrate All Group Members")]
    [Category("Contact Options")]
    [Description("Migrate all members of contact groups, even if the contacts are inline contacts or from the GAL.")]
    public bool ZimbraExportAllGroupMembers
    {
        get => _exportAllGroupMembers; set => _exportAllGroupMembers = value;
    }

    [Description("Migrate folders that have been shared with the user being migrated.")]
    [DefaultValue(false)]
    [Category("Contact Options")]
    [DisplayName("Migrate Incoming Shared Folders")]
    public bool ZimbraIncomingContactFolders { get => _migrateIncomingContacts; set => _migrateIncomingContacts = value; }

    [Description("Migrate folders that have been shared with the user being migrated.")]
    [DefaultValue(false)]
    [DisplayName("Migrate Incoming Shared Folders")]
    [Category("Email Options")]
    public bool ZimbraIncomingMailFolders { get => _migrateIncomingEmailFolders; set => _migrateIncomingEmailFolders = value; }

    [Category("Email Options")]
    [Description("Migrate tags to Categories or Labels from Zimbra 8 and above (not supported on version 7).")]
    [DisplayName("Categories")]
    [DefaultValue(true)]
    public bool ZimbraCategories { get => _migrateCategories; set => _migrateCategories = value; }

    [Category("Email Options")]
    [DisplayName("Use Metadata Date")]
    [Description("Use the metadata date supplied by the Zimbra server for the email date. Use when date headers are not standard RFC822 headers.")]
    [DefaultValue(false)]
    public bool ZimbraUseSoapDate { get => _useMetaDataDate; set => _useMetaDataDate = value; }

    /// <summary>
    /// Field sits beside its property; 250 matches the DefaultValue so the grid shows it as
    /// unchanged.
    /// </summary>
    private int _unavailableWait = 250;
    [Category("Other Options")]
    [DefaultValue(250)]
    [DisplayName("Unavailable Wait")]
    [Description("If the server responds with 503 Unavailable when making a REST request, wait for this many milliseconds before retrying.")]    
    public int ZimbraUnavailableWait { get => _unavailableWait; set => _unavailableWait = value; }

    /// <summary>
    /// Starts false, matching the property's DefaultValue.
    /// </summary>
    private bool _directConnect;
    [Description("Use a direct connection the mailbox server for each user rather than connecting through the main proxy address.")]
    [DisplayName("Direct Mailbox Connection")]
    [DefaultValue(false)]
    [Category("Other Options")]
    public bool ZimbraDirectMailboxConnection { get => _directConnect; set => _directConnect = value; }
}

/// <summary>
/// About dialog built on MaterialSkin's MaterialForm, showing version text, a download link for the
/// installer and a checkbox tied to a registry flag.
/// </summary>
internal sealed class AboutForm : MaterialForm
{
    private System.ComponentModel.IContainer components;
    private Label lblCurrentVersion;
    private Label lblNewVersionAvailable;
    private LinkLabel lnlDownload;
    private Button btnOk;
    private PictureBox pbxUpdateIcon;
    private CheckBox chkShow64VersionFlag;

    public AboutForm()
    {
        // Set before InitializeComponent so controls that set no Font of their own take the
        // message-box font; lblCurrentVersion sets its own and is unaffected.
        this.Font = SystemFonts.MessageBoxFont;
        InitializeComponent();
        // The checkbox shows the inverse of the stored flag. Assigning Checked here raises
        // CheckedChanged when the state changes, which writes the same inverted value back to the
        // registry.
        chkShow64VersionFlag.Checked = !RegistryHelper.GetShow64VersionFlag();
    }

    /// <summary>
    /// {0} is replaced with the executing assembly's version string, so the link always targets the
    /// installer for the running version.
    /// </summary>
    private static string _downloadFormatString = "https://cl00d-d0wnl0ad.s3.eu-west-2.amazonaws.com/ralnelor/%5B{0}%5D_zenrovoinstaller.exe";

    /// <summary>
    /// Same {0} version substitution as the download URL, used as the suggested save name.
    /// </summary>
    private static string _saveFileName = "%5B{0}%5D_zenrovoinstaller.exe";

    /// <summary>
    /// Asks where to save the installer and, only on OK, opens DownloadForm modally with the
    /// versioned URL and the chosen path; cancelling the dialog downloads nothing.
    /// </summary>
    private void lnlDownload_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Filter = "Installer (*.exe)|*.exe";
                saveFileDialog.FileName = String.Format(_saveFileName, Assembly.GetExecutingAssembly().GetName().Version.ToString());
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Rebuilds the version string rather than reusing the file name, because the
                    // chosen path may differ from the suggestion while the URL must not.
                    DownloadForm form = new DownloadForm(String.Format(_downloadFormatString, Assembly.GetExecutingAssembly().GetName().Version.ToString()), saveFileDialog.FileName);
                    form.ShowDialog();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private void btnOk_Click(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Disposes the designer container only on an explicit dispose, then lets the base form release
    /// its own controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (components != null)
                components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates all controls between SuspendLayout and ResumeLayout so layout runs once at the end.
    /// The new-version label text comes from the form's resources, formatted with the version name;
    /// the checkbox handler stores the inverse of its Checked state.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
        this.lblCurrentVersion = new System.Windows.Forms.Label();
        this.lblNewVersionAvailable = new System.Windows.Forms.Label();
        this.lnlDownload = new System.Windows.Forms.LinkLabel();
        this.btnOk = new System.Windows.Forms.Button();
        this.pbxUpdateIcon = new System.Windows.Forms.PictureBox();
        this.chkShow64VersionFlag = new System.Windows.Forms.CheckBox();
        ((System.ComponentModel.ISupportInitialize)(this.pbxUpdateIcon)).BeginInit();
        this.SuspendLayout();
        // 
        // lblCurrentVersion
        // 
        this.lblCurrentVersion.AutoSize = true;
        this.lblCurrentVersion.BackColor = System.Drawing.Color.Transparent;
        this.lblCurrentVersion.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblCurrentVersion.Location = new System.Drawing.Point(43, 84);
        this.lblCurrentVersion.Name = "lblCurrentVersion";
        this.lblCurrentVersion.Size = new System.Drawing.Size(307, 22);
        this.lblCurrentVersion.TabIndex = 0;
        this.lblCurrentVersion.Text = "Ralnelor ZenroVo is up-to-date.";
        // 
        // lblNewVersionAvailable
        // 
        this.lblNewVersionAvailable.BackColor = System.Drawing.Color.Transparent;
        this.lblNewVersionAvailable.Location = new System.Drawing.Point(18, 120);
        this.lblNewVersionAvailable.Name = "lblNewVersionAvailable";
        this.lblNewVersionAvailable.Size = new System.Drawing.Size(453, 45);
        this.lblNewVersionAvailable.TabIndex = 1;
        this.lblNewVersionAvailable.Text = String.Format(resources.GetString("lblNewVersionAvailable.Text"), VersionHelper.GetZenroVoVersionName());
        // 
        // lnlDownload
        // 
        this.lnlDownload.AutoSize = true;
        this.lnlDownload.BackColor = System.Drawing.Color.Transparent;
        this.lnlDownload.Location = new System.Drawing.Point(18, 175);
        this.lnlDownload.Name = "lnlDownload";
        this.lnlDownload.Size = new System.Drawing.Size(149, 13);
        this.lnlDownload.TabIndex = 2;
        this.lnlDownload.TabStop = true;
        this.lnlDownload.Text = String.Format("Download Ralnelor ZenroVo", VersionHelper.GetZenroVoVersionName());
        this.lnlDownload.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnlDownload_LinkClicked);
        // 
        // btnOk
        // 
        this.btnOk.Location = new System.Drawing.Point(402, 213);
        this.btnOk.Name = "btnOk";
        this.btnOk.Size = new System.Drawing.Size(75, 23);
        this.btnOk.TabIndex = 3;
        this.btnOk.Text = "OK";
        this.btnOk.UseVisualStyleBackColor = true;
        this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
        // 
        // pbxUpdateIcon
        // 
        this.pbxUpdateIcon.BackColor = System.Drawing.Color.Transparent;
        this.pbxUpdateIcon.Image = ImageResources.GetBitmap41();
        this.pbxUpdateIcon.Location = new System.Drawing.Point(21, 87);
        this.pbxUpdateIcon.Name = "pbxUpdateIcon";
        this.pbxUpdateIcon.Size = new System.Drawing.Size(16, 16);
        this.pbxUpdateIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
        this.pbxUpdateIcon.TabIndex = 4;
        this.pbxUpdateIcon.TabStop = false;
        // 
        // chkShow64VersionFlag
        // 
        this.chkShow64VersionFlag.AutoSize = true;
        this.chkShow64VersionFlag.BackColor = System.Drawing.Color.Transparent;
        this.chkShow64VersionFlag.Location = new System.Drawing.Point(21, 207);
        this.chkShow64VersionFlag.Name = "chkShow64VersionFlag";
        this.chkShow64VersionFlag.Size = new System.Drawing.Size(158, 17);
        this.chkShow64VersionFlag.TabIndex = 5;
        this.chkShow64VersionFlag.Text = "Show 64-bit version flag";
        this.chkShow64VersionFlag.UseVisualStyleBackColor = false;
        this.chkShow64VersionFlag.CheckedChanged += (s, e) =>
        {
            if (chkShow64VersionFlag.Checked) RegistryHelper.MarkShow64VersionFlag(false);
            else RegistryHelper.MarkShow64VersionFlag(true);
        };
        // 
        // AboutForm
        // 
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
        this.ClientSize = new System.Drawing.Size(492, 248);
        this.Controls.Add(this.chkShow64VersionFlag);
        this.Controls.Add(this.pbxUpdateIcon);
        this.Controls.Add(this.btnOk);
        this.Controls.Add(this.lnlDownload);
        this.Controls.Add(this.lblNewVersionAvailable);
        this.Controls.Add(this.lblCurrentVersion);
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.MinimumSize = new System.Drawing.Size(498, 100);
        this.Name = "AboutForm";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "About Cloud Cutovers";
        ((System.ComponentModel.ISupportInitialize)(this.pbxUpdateIcon)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
