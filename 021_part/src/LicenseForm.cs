/*
 * Shows a licence key, checks it against a server on a worker thread and lists the licensed source
 * and destination platforms with their expiry. On load, the key comes from the registry and
 * VerifyLicense starts on a new thread, which sends every UI change back through Invoke.
 * PrepareForVerification first disables Save and clears the grid. Then either LicenseDetailsLoader
 * fills the status and grid, or ErrorReporter shows the exception message in red, and finally
 * OnVerificationFinished re-enables Save. The key is written to the registry only after the server
 * returns data with a platform list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using mireza.Common;
using mireza.Common.UI;
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;
using MaterialSkin.Controls;
using LicenseException = mireza.Common.LicenseException;

internal sealed class LicenseForm : MaterialForm
{
    private IContainer components;

    private TextBox txtRegistrationKey;

    private Button btnSave;

    private GroupBox grpLicense;

    private Button btnCancel;

    private Label lblStatus;

    private GroupBox grpStatus;

    private GroupBox grpDetails;

    private DataGridView gridPlatforms;

    private BindingSource bindingPlatforms;

    private DataGridViewTextBoxColumn colSource;

    private DataGridViewTextBoxColumn colDestination;

    private DataGridViewTextBoxColumn colExpiry;

    public LicenseForm()
    {
        // Set before InitializeComponent, so the bold 10pt status font built just after uses this
        // same font family.
        this.Font = SystemFonts.MessageBoxFont;
        InitializeComponent();
        this.lblStatus.Font = new Font(this.Font.FontFamily, 10f, FontStyle.Bold);
        this.gridPlatforms.DoubleBuffered(true);
    }

    public string GetLicenseKeyText()
    {
        return this.txtRegistrationKey.Text.Trim();
    }

    /// <summary>
    /// A null or empty value leaves the current text unchanged; only the deselect runs.
    /// </summary>
    public void SetLicenseKeyText(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            this.txtRegistrationKey.Text = value.Trim();
        }

        this.txtRegistrationKey.DeselectAll();
    }

    private void OnFormLoad(object sender, EventArgs e)
    {
        this.LoadLicense();
    }

    private void LoadLicense()
    {
        this.SetLicenseKeyText(RegistryHelper.GetLicenseKey());
        // The server check runs on its own thread so the form stays responsive while it waits.
        new Thread(this.VerifyLicense).Start();
    }

    private void VerifyLicense()
    {
        this.Invoke(new MethodInvoker(this.PrepareForVerification));
        try
        {
            var loader = new LicenseDetailsLoader();
            loader.owner = this;
            // An empty key throws here and lands in the catch block, so its message appears in the
            // status label and no server call is made.
            if (string.IsNullOrEmpty(this.GetLicenseKeyText()))
            {
                throw new LicenseException(StringDecoder.alt(-1609000604));
            }

            loader.verifier = new ServerLicenseVerifier(new MemoryCacheProvider());
            loader.data = loader.verifier.GetLicenseData(this.GetLicenseKeyText());
            if (loader.data == null || loader.data.Platforms == null)
            {
                throw new LicenseException(StringDecoder.alt(-1609000656));
            }

            // Sorts by expiry, latest first; for example, ticks 500, 900, 700 become 900, 700,
            // 500, and the grid shows rows in that order because the loader adds them in sequence.
            loader.data.Platforms = loader.data.Platforms.OrderByDescending(x => x.ExpiryTicks).ToList();
            // Reached only when the server returned data with platforms, so a key that fails
            // either check is never written.
            RegistryHelper.WriteLicenseKey(this.GetLicenseKeyText());
            this.Invoke(new MethodInvoker(loader.PopulateLicenseDetails));
        }
        catch (Exception exception)
        {
            var reporter = new ErrorReporter();
            reporter.owner = this;
            reporter.error = exception;
            // The form may have been closed, or never shown, while the worker ran; Invoke needs a
            // live handle, so UI updates are skipped then.
            if (!this.IsDisposed && this.IsHandleCreated)
            {
                this.Invoke(new MethodInvoker(reporter.ShowError));
            }
        }
        finally
        {
            // Runs on both the success and error paths, so Save is enabled again whatever the
            // outcome.
            if (!this.IsDisposed && this.IsHandleCreated)
            {
                this.Invoke(new MethodInvoker(this.OnVerificationFinished));
            }
        }
    }

    private void OnSaveClick(object sender, EventArgs e)
    {
        object[] arguments = new object[3];
        arguments[0] = this;
        arguments[1] = sender;
        arguments[2] = e;
        AppResources.CreateStoreView().xb(AppResources.OpenManifestResource(), "['d?OYd2id", arguments);
    }

    private void OnGridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
    {
        // Index 2 is colExpiry, the third column added. Expiry ticks earlier than
        // DateTime.UtcNow.Ticks colour the cell DarkRed, and all others DarkGreen. Both the normal
        // and selection colours are set so the colour stays visible when the row is selected.
        if (e.ColumnIndex == 2)
        {
            PlatformData platformData = (PlatformData) this.bindingPlatforms[e.RowIndex];
            if (DateTime.UtcNow.Ticks > platformData.ExpiryTicks)
            {
                this.gridPlatforms.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.ForeColor = Color.DarkRed;
                this.gridPlatforms.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.SelectionForeColor = Color.DarkRed;
                return;
            }
            else
            {
                this.gridPlatforms.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.ForeColor = Color.DarkGreen;
                this.gridPlatforms.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.SelectionForeColor = Color.DarkGreen;
            }
        }
    }

    /// <summary>
    ///     Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Windows Forms Designer generated code

    /// <summary>
    ///     Required method for Designer support - do not modify
    ///     the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new Container();
        var dataGridViewCellStyle1 = new DataGridViewCellStyle();
        var dataGridViewCellStyle2 = new DataGridViewCellStyle();
        var dataGridViewCellStyle3 = new DataGridViewCellStyle();
        var componentResourceManager = new ComponentResourceManager(typeof (LicenseForm));
        this.txtRegistrationKey = new TextBox();
        this.btnSave = new Button();
        this.grpLicense = new GroupBox();
        this.btnCancel = new Button();
        this.lblStatus = new Label();
        this.grpStatus = new GroupBox();
        this.grpDetails = new GroupBox();
        this.gridPlatforms = new DataGridView();
        this.colSource = new DataGridViewTextBoxColumn();
        this.colDestination = new DataGridViewTextBoxColumn();
        this.colExpiry = new DataGridViewTextBoxColumn();
        this.bindingPlatforms = new BindingSource(this.components);
        this.grpLicense.SuspendLayout();
        this.grpStatus.SuspendLayout();
        this.grpDetails.SuspendLayout();
        ((ISupportInitialize) this.gridPlatforms).BeginInit();
        ((ISupportInitialize) this.bindingPlatforms).BeginInit();
        this.SuspendLayout();
        this.txtRegistrationKey.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.txtRegistrationKey.BackColor = Color.White;
        this.txtRegistrationKey.Font = new Font(StringDecoder.alt(-1609000683), 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
        this.txtRegistrationKey.ForeColor = Color.Black;
        this.txtRegistrationKey.Location = new Point(6, 20);
        this.txtRegistrationKey.Multiline = true;
        this.txtRegistrationKey.Name = StringDecoder.alt(-1609000700);
        this.txtRegistrationKey.Size = new Size(800, 61);
        this.txtRegistrationKey.TabIndex = 0;
        this.txtRegistrationKey.TabStop = false;
        this.btnSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.btnSave.Location = new Point(667, 435);
        this.btnSave.Name = StringDecoder.alt(-1608998878);
        this.btnSave.Size = new Size(75, 26);
        this.btnSave.TabIndex = 2;
        this.btnSave.Text = StringDecoder.alt(-1609000708);
        this.btnSave.UseVisualStyleBackColor = true;
        this.btnSave.Click += new EventHandler(this.OnSaveClick);
        this.grpLicense.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.grpLicense.BackColor = Color.White;
        this.grpLicense.Controls.Add(this.txtRegistrationKey);
        this.grpLicense.Location = new Point(12, 67);
        this.grpLicense.Name = StringDecoder.alt(-1609000728);
        this.grpLicense.Size = new Size(812, 87);
        this.grpLicense.TabIndex = 2;
        this.grpLicense.TabStop = false;
        this.grpLicense.Text = StringDecoder.alt(-1609000744);
        this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.btnCancel.Location = new Point(749, 435);
        this.btnCancel.Name = StringDecoder.alt(-1608997402);
        this.btnCancel.Size = new Size(75, 26);
        this.btnCancel.TabIndex = 3;
        this.btnCancel.Text = StringDecoder.alt(-1608997878);
        this.btnCancel.UseVisualStyleBackColor = true;
        this.btnCancel.Click += delegate(object sender, EventArgs e) { this.Close(); };
        this.lblStatus.AutoSize = true;
        this.lblStatus.ForeColor = SystemColors.ControlText;
        this.lblStatus.Location = new Point(8, 23);
        this.lblStatus.Name = StringDecoder.alt(-1609000758);
        this.lblStatus.Size = new Size(119, 13);
        this.lblStatus.TabIndex = 12;
        this.lblStatus.Text = StringDecoder.alt(-1609000800);
        this.grpStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.grpStatus.BackColor = Color.White;
        this.grpStatus.Controls.Add(this.lblStatus);
        this.grpStatus.Location = new Point(12, 158);
        this.grpStatus.Name = StringDecoder.alt(-1609000831);
        this.grpStatus.Size = new Size(812, 53);
        this.grpStatus.TabIndex = 3;
        this.grpStatus.TabStop = false;
        this.grpStatus.Text = StringDecoder.alt(-1609000847);
        this.grpDetails.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.grpDetails.BackColor = Color.White;
        this.grpDetails.Controls.Add(this.gridPlatforms);
        this.grpDetails.Location = new Point(12, 216);
        this.grpDetails.Name = StringDecoder.alt(-1609000857);
        this.grpDetails.Size = new Size(812, 212);
        this.grpDetails.TabIndex = 13;
        this.grpDetails.TabStop = false;
        this.grpDetails.Text = StringDecoder.alt(-1609000873);
        this.gridPlatforms.AllowUserToAddRows = false;
        this.gridPlatforms.AllowUserToDeleteRows = false;
        dataGridViewCellStyle1.BackColor = Color.WhiteSmoke;
        dataGridViewCellStyle1.ForeColor = SystemColors.ControlText;
        dataGridViewCellStyle1.Padding = new Padding(0, 5, 0, 5);
        dataGridViewCellStyle1.SelectionBackColor = Color.WhiteSmoke;
        dataGridViewCellStyle1.SelectionForeColor = SystemColors.ControlText;
        dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
        this.gridPlatforms.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
        this.gridPlatforms.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.gridPlatforms.AutoGenerateColumns = false;
        this.gridPlatforms.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        this.gridPlatforms.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
        this.gridPlatforms.BackgroundColor = SystemColors.ControlLightLight;
        this.gridPlatforms.BorderStyle = BorderStyle.Fixed3D;
        this.gridPlatforms.CellBorderStyle = DataGridViewCellBorderStyle.None;
        this.gridPlatforms.Columns.AddRange(new DataGridViewColumn[] {this.colSource, this.colDestination, this.colExpiry});
        this.gridPlatforms.DataSource = this.bindingPlatforms;
        dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle2.BackColor = SystemColors.Window;
        dataGridViewCellStyle2.Font = new Font(StringDecoder.alt(-1609016862), 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
        dataGridViewCellStyle2.ForeColor = SystemColors.ControlText;
        dataGridViewCellStyle2.SelectionBackColor = SystemColors.Window;
        dataGridViewCellStyle2.SelectionForeColor = SystemColors.ControlText;
        dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
        this.gridPlatforms.DefaultCellStyle = dataGridViewCellStyle2;
        this.gridPlatforms.GridColor = SystemColors.ControlLightLight;
        this.gridPlatforms.Location = new Point(6, 19);
        this.gridPlatforms.Name = StringDecoder.alt(-1609000912);
        this.gridPlatforms.ReadOnly = true;
        this.gridPlatforms.RowHeadersVisible = false;
        dataGridViewCellStyle3.BackColor = Color.White;
        dataGridViewCellStyle3.ForeColor = Color.Black;
        dataGridViewCellStyle3.Padding = new Padding(0, 5, 0, 5);
        dataGridViewCellStyle3.SelectionBackColor = Color.White;
        dataGridViewCellStyle3.SelectionForeColor = Color.Black;
        dataGridViewCellStyle3.WrapMode = DataGridViewTriState.True;
        this.gridPlatforms.RowsDefaultCellStyle = dataGridViewCellStyle3;
        this.gridPlatforms.RowTemplate.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
        this.gridPlatforms.RowTemplate.Height = 28;
        this.gridPlatforms.Size = new Size(800, 187);
        this.gridPlatforms.TabIndex = 1;
        this.gridPlatforms.TabStop = false;
        this.gridPlatforms.CellFormatting += new DataGridViewCellFormattingEventHandler(this.OnGridCellFormatting);
        this.colSource.DataPropertyName = StringDecoder.alt(-1608997314);
        this.colSource.FillWeight = 130f;
        this.colSource.HeaderText = StringDecoder.alt(-1608997314);
        this.colSource.Name = StringDecoder.alt(-1609000920);
        this.colSource.ReadOnly = true;
        this.colDestination.DataPropertyName = StringDecoder.alt(-1608997300);
        this.colDestination.FillWeight = 130f;
        this.colDestination.HeaderText = StringDecoder.alt(-1608997300);
        this.colDestination.Name = StringDecoder.alt(-1609000946);
        this.colDestination.ReadOnly = true;
        this.colExpiry.DataPropertyName = StringDecoder.alt(-1608998951);
        this.colExpiry.FillWeight = 80f;
        this.colExpiry.HeaderText = StringDecoder.alt(-1608998970);
        this.colExpiry.Name = StringDecoder.alt(-1608998951);
        this.colExpiry.ReadOnly = true;
        this.bindingPlatforms.DataSource = typeof (PlatformData);
        this.AutoScaleMode = AutoScaleMode.None;
        this.BackColor = Color.White;
        this.ClientSize = new Size(837, 471);
        this.Controls.Add(this.grpDetails);
        this.Controls.Add(this.grpStatus);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.grpLicense);
        this.Controls.Add(this.btnSave);
        this.Icon = (Icon) componentResourceManager.GetObject(StringDecoder.alt(-1608995668));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = StringDecoder.alt(-1608998988);
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = StringDecoder.alt(-1609000744);
        this.Load += new EventHandler(this.OnFormLoad);
        this.grpLicense.ResumeLayout(false);
        this.grpLicense.PerformLayout();
        this.grpStatus.ResumeLayout(false);
        this.grpStatus.PerformLayout();
        this.grpDetails.ResumeLayout(false);
        ((ISupportInitialize) this.gridPlatforms).EndInit();
        ((ISupportInitialize) this.bindingPlatforms).EndInit();
        this.ResumeLayout(false);
    }

    #endregion

    /// <summary>
    /// Runs on the UI thread before each check: it clears old rows so a failed check shows no stale
    /// platforms, and resets a red colour left by an earlier error.
    /// </summary>
    private void PrepareForVerification()
    {
        this.txtRegistrationKey.DeselectAll();
        this.btnSave.Enabled = false;
        this.bindingPlatforms.Clear();
        this.lblStatus.ForeColor = SystemColors.ControlText;
        this.lblStatus.Text = StringDecoder.alt(-1609000800);
    }

    private void OnVerificationFinished()
    {
        this.btnSave.Enabled = true;
    }

    /// <summary>
    /// Carries results from the worker thread to the UI thread: VerifyLicense fills the fields,
    /// then Invoke runs PopulateLicenseDetails, which reads them.
    /// </summary>
    private sealed class LicenseDetailsLoader
    {
        public ServerLicenseVerifier verifier;

        /// <summary>The licence data the server returned for the key.</summary>
        public DomainLicenseData data;

        public LicenseForm owner;

        public LicenseDetailsLoader()
        {
        }

        internal void PopulateLicenseDetails()
        {
            this.owner.lblStatus.Text = string.Format(StringDecoder.alt(-1609000509), this.data.Domain, this.data.UsedCount, this.data.MaxCount);
            foreach (PlatformData platformData in this.data.Platforms)
            {
                PlatformData details = new PlatformData();
                // Platform codes missing from ServerPlatformMap get a fixed fallback text instead
                // of a lookup failure.
                details.Destination = PlatformDataConstants.ServerPlatformMap.ContainsKey(platformData.Destination) ? PlatformDataConstants.ServerPlatformMap[platformData.Destination] : StringDecoder.alt(-1609000557);
                details.Source = PlatformDataConstants.ServerPlatformMap.ContainsKey(platformData.Source) ? PlatformDataConstants.ServerPlatformMap[platformData.Source] : StringDecoder.alt(-1609000557);
                details.ExpiryTicks = platformData.ExpiryTicks;
                // When the detail field equals one fixed string, a fixed suffix is appended to
                // that side's display name.
                if (StringDecoder.alt(-1609000575).Equals(platformData.DetailSource))
                {
                    details.Source += StringDecoder.alt(-1609000591);
                }

                if (StringDecoder.alt(-1609000575).Equals(platformData.DetailDestination))
                {
                    details.Destination += StringDecoder.alt(-1609000591);
                }

                // New PlatformData objects are added, so the display names never change the
                // server's objects in data.
                this.owner.bindingPlatforms.Add(details);
            }
        }
    }

    /// <summary>
    /// Holds the caught exception so ShowError, run on the UI thread, can show its message in dark
    /// red; PrepareForVerification restores the label colour on the next run.
    /// </summary>
    private sealed class ErrorReporter
    {
        public Exception error;

        public LicenseForm owner;

        public ErrorReporter()
        {
        }

        internal void ShowError()
        {
            this.owner.lblStatus.ForeColor = Color.DarkRed;
            this.owner.lblStatus.Text = this.error.Message;
        }
    }
}
