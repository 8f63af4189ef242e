/*
 * Holds the Google-side account, service-account and transfer settings, edited through a property
 * grid that reads the display, category, description and default attributes. Email setters accept
 * null, empty or valid addresses. An invalid address shows an error box and keeps the old value.
 * The batch count setter throws for values above 100, and the other setters store what they get.
 */
using System;
using System.ComponentModel;
using mireza.Common;
using mireza.Common.UI;
using mireza.Migration.Core;

/// <summary>
/// Makes the domain name the property selected first in the grid.
/// </summary>
[DefaultProperty("GMailDomain")]
internal sealed class MigrationSettings3
{
    #region Constructor

    /// <summary>
    /// Stored by the constructor and read nowhere else in this class.
    /// </summary>
    private readonly bool initialized;

    public MigrationSettings3(bool initialized)
    {
        this.initialized = initialized;
    }

    #endregion

    #region Fields

    private string domainName = String.Empty;
    private string gmailAdminName = String.Empty;
    private string gmailTestName = String.Empty;
    private string gmailServiceAccountEmail = String.Empty;
    private string gmailCertificatePath = String.Empty;
    /// <summary>
    /// Milliseconds; 3,600,000 ms is one hour, matching the DefaultValue on GMailTimeout.
    /// </summary>
    private int gmailTimeout = 3_600_000;
    private int gmailRetryCount = 20;
    /// <summary>
    /// Must match the DefaultValue attribute of the property, otherwise the grid shows this
    /// starting value as changed.
    /// </summary>
    private int gmailMaxBatchCount = 10;
    private bool gmailRemoveExpect100;
    private bool traceGoogleLibrary;
    private bool gmailUseGzip = true;
    private bool gmailUseSSL = true;

    #endregion

    #region Properties

    [DisplayName("Domain Name")]
    [Category("Account Details")]
    [Description("The name of the domain that is being transferred to Google Apps.  This can be either a primary or secondary domain.")]
    public string GMailDomain
    {
        get => this.domainName;
        // Trims surrounding spaces, so " example.org " is stored as "example.org"; null stays
        // null.
        set => this.domainName = value?.Trim();
    }

    [DisplayName("Admin Email")]
    [Category("Account Details")]
    [Description("The Google Apps admin email that will be used to perform email migration and user creation (this must be a primary domain administrator account).")]
    public string GMailAdminName
    {
        get => this.gmailAdminName;
        set
        {
            // Validation runs on the untrimmed value, and trimming happens only after it passes;
            // null is stored as null.
            if (string.IsNullOrEmpty(value) || StringUtil.IsValidEmail(value))
            {
                this.gmailAdminName = value?.Trim();
                return;
            }

            // Shown instead of throwing, so an invalid entry leaves the previous address
            // unchanged.
            MessageBoxEx.Show(IndieGwmStrings.EmailAddressInvalid, IndieGwmStrings.InvalidInput, System.Windows.Forms.MessageBoxButtons.OK,
                              System.Windows.Forms.MessageBoxIcon.Error);
        }
    }

    [DisplayName("Test User Email")]
    [Category("Account Details")]
    [Description("The Google Apps email address that will be used to test connections (this user must have an account in the domain specified above).")]
    public string GMailTestName
    {
        get => this.gmailTestName;
        set
        {
            // Same rule as GMailAdminName: empty clears, a valid address is trimmed and stored,
            // and anything else only shows the error.
            if (string.IsNullOrEmpty(value) || StringUtil.IsValidEmail(value))
            {
                this.gmailTestName = value?.Trim();
                return;
            }

            MessageBoxEx.Show(IndieGwmStrings.EmailAddressInvalid, IndieGwmStrings.InvalidInput, System.Windows.Forms.MessageBoxButtons.OK,
                              System.Windows.Forms.MessageBoxIcon.Error);
        }
    }

    [DisplayName("Service Account Email Address")]
    [Category("Service Account Details")]
    [Description("Your service account Email address, available after setting up a service account as described in the documentation.")]
    public string ImportGoogleServiceAccountEmail
    {
        get => this.gmailServiceAccountEmail;
        set
        {
            // Same validation and trimming as the other email properties.
            if (string.IsNullOrEmpty(value) || StringUtil.IsValidEmail(value))
            {
                this.gmailServiceAccountEmail = value?.Trim();
                return;
            }

            MessageBoxEx.Show(IndieGwmStrings.EmailAddressInvalid, IndieGwmStrings.InvalidInput, System.Windows.Forms.MessageBoxButtons.OK,
                              System.Windows.Forms.MessageBoxIcon.Error);
        }
    }

    [DisplayName("Private Key Path")]
    [Category("Service Account Details")]
    [Description("The location of your service account private key. Please provide the full path.")]
    [Editor(typeof(FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public string ImportGoogleCertificatePath
    {
        get => this.gmailCertificatePath;
        set => this.gmailCertificatePath = value;
    }

    [DisplayName("Timeout")]
    [Category("Transfer Settings")]
    [Description("The timeout (in milliseconds) that will be used for all calls to the Google Apps services. This should be set to a high value to ensure large transfers can be made, unless there is a specific reason to change it, the default value should be retained.")]
    [DefaultValue(3600000)]
    public int GMailTimeout
    {
        get => this.gmailTimeout;
        set => this.gmailTimeout = value;
    }

    [DisplayName("Maximum Batch Count")]
    [Category("Transfer Settings")]
    [Description("The count of (non-mail) items that will be sent in a single request. Maximum 100.")]
    [DefaultValue(10)]
    public int GMailMaxBatchCount
    {
        get => this.gmailMaxBatchCount;
        set
        {
            // Only values above 100 are rejected: 150 throws, 100 and lower are stored.
            if (value > 100)
            {
                throw new Exception(Messages.BatchCountTooHigh.FormatWith(value));
            }

            this.gmailMaxBatchCount = value;
        }
    }

    [DisplayName("Retry Count")]
    [Category("Transfer Settings")]
    [Description("The number of times a failed transfer will be attempted before aborting.")]
    [DefaultValue(20)]
    public int GMailRetryCount
    {
        get => this.gmailRetryCount;
        set => this.gmailRetryCount = value;
    }

    [DisplayName("Gzip Transfers")]
    [Category("Transfer Settings")]
    [Description("Gzip all transfers before sending to Google Apps (ensure that zlib.x86.dll is present in the application directory).")]
    [DefaultValue(true)]
    public bool GMailUseGzip
    {
        get => this.gmailUseGzip;
        set => this.gmailUseGzip = value;
    }

    [DisplayName("Use SSL")]
    [Category("Transfer Settings")]
    [Description("Use SSL for transfers to Google Apps where possible.")]
    [DefaultValue(true)]
    [Browsable(false)]
    public bool GMailUseSSL
    {
        get => this.gmailUseSSL;
        set => this.gmailUseSSL = value;
    }

    [DisplayName("Modify Request")]
    [Category("Transfer Settings")]
    [Description("Remove the 'Expect-100' header from requests (required for use behind some proxies).")]
    [DefaultValue(false)]
    public bool GMailRemoveExpect100
    {
        get => this.gmailRemoveExpect100;
        set => this.gmailRemoveExpect100 = value;
    }

    [DisplayName("Trace Google Requests")]
    [Category("Transfer Settings")]
    [Description("Do NOT enable for normal migrations. Perform detailed tracing from within Google libraries, only valid when trace level is 'Trace'.")]
    [DefaultValue(false)]
    [Browsable(false)]
    public bool TraceGoogleLibrary
    {
        get => this.traceGoogleLibrary;
        set => this.traceGoogleLibrary = value;
    }
    #endregion
}
