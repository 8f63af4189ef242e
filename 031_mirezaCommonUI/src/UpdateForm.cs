/*
 * An update notice dialog that shows the current and new version numbers. It offers links to
 * download an installer or a patch and to open the release page. Each download link asks for a
 * save path, prefilled with a file name built from the version, and then shows a DownloadForm for
 * that URL and path. Both the Close button and any other way of closing return Cancel when the
 * auto-check box is ticked and OK otherwise.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using static mireza.Common.UI.Common.UI;  // UI is a resource class: its nested Ressources
using Label = System.Windows.Forms.Label;

namespace mireza.Common.UI;

public class UpdateForm : MaterialSkin.Controls.MaterialForm
{
    private string _installerUrl;
    private string _patchUrl;
    private string _installerFilename;
    private string _patchFilename;
    private IContainer components;
    private System.Windows.Forms.Label _labelStatus;
    private Label _labelCurVersionCaption;
    private Label _labelNewVersionCaption;
    private LinkLabel _linkLabelInstDownload;
    private Button _btnNewVersionClose;
    private Label _labelCurVersion;
    private Label _labelNewVersion;
    private CheckBox _checkboxAutoCheck;
    private LinkLabel _linkLabelInfoGitHub;
    private PictureBox _pictureBoxPatch;
    private PictureBox _pictureBoxGitHub;
    private PictureBox _pictureBoxInstaller;
    private LinkLabel _linkLabelPatchDownload;

    public UpdateForm(string ver)
    {
        Font = SystemFonts.MessageBoxFont;
        InitializeComponent();

        // The message text is to be localized, 
        // thus we cannot make it bold at design time.
        _labelStatus.Font = new Font(_labelStatus.Font, FontStyle.Bold);
        // Both URLs share the same layout under UrlDownload. For ver "2.0", each URL ends in
        // "/v2.0/" followed by a file name with the suffix "_v2.0" and its extension. The default
        // save names are those same file names.
        _installerUrl = Ressources.UrlDownload + $"/v{ver}/ZenroVoDSetup_v{ver}.exe";
        _patchUrl = Ressources.UrlDownload + $"/v{ver}/ZenroVoDPatch_v{ver}.zip";
        _installerFilename = $"ZenroVoDSetup_v{ver}.exe";
        _patchFilename = $"ZenroVoDPatch_v{ver}.zip";

        // The three link labels get the skin's default link colors.
        MaterialSkin.MaterialSkinManager.SetDefaultLinkColors(new LinkLabel[]{
            _linkLabelInstDownload, _linkLabelInfoGitHub, _linkLabelPatchDownload});
    }

    public string CurrentVersion
    {
        set { _labelCurVersion.Text = value; }
    }

    public string NewVersion
    {
        set { _labelNewVersion.Text = value; }
    }

    public bool AutoCheck
    {
        set { _checkboxAutoCheck.Checked = value; }
    }

    /// <summary>
    /// Exposed so that callers can set the status text, which the constructor has already made
    /// bold.
    /// </summary>
    public Label LabelStatus
    {
        get { return _labelStatus; }
        set { _labelStatus = value; }
    }

    #region Callbacks

    private void btnNewVersionClose_Click(object sender, EventArgs e)
    {
        // The checkbox is created hidden, so its state is whatever AutoCheck last set.
        if (_checkboxAutoCheck.Checked)
            DialogResult = DialogResult.Cancel;
        else
            DialogResult = DialogResult.OK;
        Close();
    }

    /// <summary>
    /// This repeats the Close button's rule, so closing from the title bar or in code gives the
    /// same DialogResult.
    /// </summary>
    private void UpdateForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (_checkboxAutoCheck.Checked)
            DialogResult = DialogResult.Cancel;
        else
            DialogResult = DialogResult.OK;
    }

    private void linkLabelInfoGitHub_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            // Any exception from starting the process is caught and ignored.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Ressources.UrlHomeGitHub));
        }
        catch (Exception)
        {
        }
    }

    private void linkLabelInstDownload_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            // The save dialog is disposed when the block ends. The download runs in its own modal
            // form only if the user confirms a path.
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                // The file name field is prefilled with the default installer name, and the user
                // can change it.
                dlg.Filter = "All files (*.*)|*.*";
                dlg.FileName = _installerFilename;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    DownloadForm downloadForm = new DownloadForm(_installerUrl, dlg.FileName);
                    downloadForm.ShowDialog();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private void linkLabelPatchDownload_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "All files (*.*)|*.*";
                dlg.FileName = _patchFilename;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // This uses the same flow as the installer link, but with the patch URL and
                    // patch file name.
                    DownloadForm downloadForm = new DownloadForm(_patchUrl, dlg.FileName);
                    downloadForm.ShowDialog();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    #endregion

    /// <summary>
    /// Disposes the designer's component container, if one exists, before disposing the base form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(UpdateForm));
        _labelStatus = new Label();
        _labelCurVersionCaption = new Label();
        _labelNewVersionCaption = new Label();
        _linkLabelInstDownload = new LinkLabel();
        _btnNewVersionClose = new Button();
        _labelCurVersion = new Label();
        _labelNewVersion = new Label();
        _checkboxAutoCheck = new CheckBox();
        _linkLabelInfoGitHub = new LinkLabel();
        _pictureBoxGitHub = new PictureBox();
        _pictureBoxPatch = new PictureBox();
        _pictureBoxInstaller = new PictureBox();
        _linkLabelPatchDownload = new LinkLabel();
        ((ISupportInitialize)_pictureBoxGitHub).BeginInit();
        ((ISupportInitialize)_pictureBoxPatch).BeginInit();
        ((ISupportInitialize)_pictureBoxInstaller).BeginInit();
        SuspendLayout();
        // 
        // _labelStatus
        // 
        _labelStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        _labelStatus.BackColor = Color.Transparent;
        _labelStatus.Location = new Point(8, 73);
        _labelStatus.Name = "_labelStatus";
        _labelStatus.Padding = new Padding(10, 0, 0, 0);
        _labelStatus.Size = new Size(626, 31);
        _labelStatus.TabIndex = 0;
        _labelStatus.Text = "_labelStatus";
        _labelStatus.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // _labelCurVersionCaption
        // 
        _labelCurVersionCaption.AutoSize = true;
        _labelCurVersionCaption.BackColor = Color.Transparent;
        _labelCurVersionCaption.Location = new Point(13, 149);
        _labelCurVersionCaption.Name = "_labelCurVersionCaption";
        _labelCurVersionCaption.Size = new Size(67, 13);
        _labelCurVersionCaption.TabIndex = 1;
        _labelCurVersionCaption.Text = "Current version:";
        // 
        // _labelNewVersionCaption
        // 
        _labelNewVersionCaption.AutoSize = true;
        _labelNewVersionCaption.BackColor = Color.Transparent;
        _labelNewVersionCaption.Location = new Point(13, 124);
        _labelNewVersionCaption.Name = "_labelNewVersionCaption";
        _labelNewVersionCaption.Size = new Size(76, 13);
        _labelNewVersionCaption.TabIndex = 2;
        _labelNewVersionCaption.Text = "New version:";
        // 
        // _linkLabelInstDownload
        // 
        _linkLabelInstDownload.ActiveLinkColor = Color.Blue;
        _linkLabelInstDownload.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        _linkLabelInstDownload.AutoSize = true;
        _linkLabelInstDownload.BackColor = Color.Transparent;
        _linkLabelInstDownload.ImageAlign = ContentAlignment.MiddleLeft;
        _linkLabelInstDownload.Location = new Point(30, 233);
        _linkLabelInstDownload.Name = "_linkLabelInstDownload";
        _linkLabelInstDownload.Size = new Size(317, 13);
        _linkLabelInstDownload.TabIndex = 3;
        _linkLabelInstDownload.TabStop = true;
        _linkLabelInstDownload.Text = "Download the installer";
        _linkLabelInstDownload.TextAlign = ContentAlignment.MiddleRight;
        _linkLabelInstDownload.VisitedLinkColor = Color.Blue;
        _linkLabelInstDownload.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabelInstDownload_LinkClicked);
        // 
        // _btnNewVersionClose
        // 
        _btnNewVersionClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        _btnNewVersionClose.Location = new Point(558, 266);
        _btnNewVersionClose.Name = "_btnNewVersionClose";
        _btnNewVersionClose.Size = new Size(75, 25);
        _btnNewVersionClose.TabIndex = 5;
        _btnNewVersionClose.Text = "Close";
        _btnNewVersionClose.UseVisualStyleBackColor = true;
        _btnNewVersionClose.Click += new EventHandler(btnNewVersionClose_Click);
        // 
        // _labelCurVersion
        // 
        _labelCurVersion.AutoSize = true;
        _labelCurVersion.BackColor = Color.Transparent;
        _labelCurVersion.Location = new Point(93, 149);
        _labelCurVersion.Name = "_labelCurVersion";
        _labelCurVersion.Size = new Size(98, 13);
        _labelCurVersion.TabIndex = 6;
        _labelCurVersion.Text = "_labelCurVersion";
        // 
        // _labelNewVersion
        // 
        _labelNewVersion.AutoSize = true;
        _labelNewVersion.BackColor = Color.Transparent;
        _labelNewVersion.Location = new Point(93, 124);
        _labelNewVersion.Name = "_labelNewVersion";
        _labelNewVersion.Size = new Size(86, 13);
        _labelNewVersion.TabIndex = 7;
        _labelNewVersion.Text = "_labelNewVersion";
        // 
        // _checkboxAutoCheck
        // 
        _checkboxAutoCheck.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        _checkboxAutoCheck.AutoSize = true;
        _checkboxAutoCheck.BackColor = Color.Transparent;
        _checkboxAutoCheck.Location = new Point(15, 272);
        _checkboxAutoCheck.Name = "_checkboxAutoCheck";
        _checkboxAutoCheck.Size = new Size(211, 17);
        _checkboxAutoCheck.TabIndex = 8;
        _checkboxAutoCheck.Text = "Check for updates automatically";
        _checkboxAutoCheck.UseVisualStyleBackColor = false;
        _checkboxAutoCheck.Visible = false;
        // 
        // _linkLabelInfoGitHub
        // 
        _linkLabelInfoGitHub.ActiveLinkColor = Color.Blue;
        _linkLabelInfoGitHub.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        _linkLabelInfoGitHub.AutoSize = true;
        _linkLabelInfoGitHub.BackColor = Color.Transparent;
        _linkLabelInfoGitHub.Location = new Point(30, 186);
        _linkLabelInfoGitHub.Name = "_linkLabelInfoGitHub";
        _linkLabelInfoGitHub.Size = new Size(173, 13);
        _linkLabelInfoGitHub.TabIndex = 9;
        _linkLabelInfoGitHub.TabStop = true;
        _linkLabelInfoGitHub.Text = "Release information on GitHub";
        _linkLabelInfoGitHub.VisitedLinkColor = Color.Blue;
        _linkLabelInfoGitHub.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabelInfoGitHub_LinkClicked);
        // 
        // _pictureBoxGitHub
        // 
        _pictureBoxGitHub.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        _pictureBoxGitHub.Image = Properties.Resources.GitHub;
        _pictureBoxGitHub.Location = new Point(13, 185);
        _pictureBoxGitHub.Name = "_pictureBoxGitHub";
        _pictureBoxGitHub.Size = new Size(16, 16);
        _pictureBoxGitHub.SizeMode = PictureBoxSizeMode.AutoSize;
        _pictureBoxGitHub.TabIndex = 13;
        _pictureBoxGitHub.TabStop = false;
        // 
        // _pictureBoxPatch
        // 
        _pictureBoxPatch.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        _pictureBoxPatch.Image = Properties.Resources.Download;
        _pictureBoxPatch.Location = new Point(13, 207);
        _pictureBoxPatch.Name = "_pictureBoxPatch";
        _pictureBoxPatch.Size = new Size(16, 16);
        _pictureBoxPatch.SizeMode = PictureBoxSizeMode.AutoSize;
        _pictureBoxPatch.TabIndex = 12;
        _pictureBoxPatch.TabStop = false;
        // 
        // _pictureBoxInstaller
        // 
        _pictureBoxInstaller.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        _pictureBoxInstaller.Image = Properties.Resources.Download;
        _pictureBoxInstaller.Location = new Point(13, 231);
        _pictureBoxInstaller.Name = "_pictureBoxInstaller";
        _pictureBoxInstaller.Size = new Size(16, 16);
        _pictureBoxInstaller.SizeMode = PictureBoxSizeMode.AutoSize;
        _pictureBoxInstaller.TabIndex = 15;
        _pictureBoxInstaller.TabStop = false;
        // 
        // _linkLabelPatchDownload
        // 
        _linkLabelPatchDownload.ActiveLinkColor = Color.Blue;
        _linkLabelPatchDownload.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        _linkLabelPatchDownload.AutoSize = true;
        _linkLabelPatchDownload.BackColor = Color.Transparent;
        _linkLabelPatchDownload.ImageAlign = ContentAlignment.MiddleLeft;
        _linkLabelPatchDownload.Location = new Point(30, 209);
        _linkLabelPatchDownload.Name = "_linkLabelPatchDownload";
        _linkLabelPatchDownload.Size = new Size(484, 13);
        _linkLabelPatchDownload.TabIndex = 14;
        _linkLabelPatchDownload.TabStop = true;
        _linkLabelPatchDownload.Text = "Download the patch";
        _linkLabelPatchDownload.TextAlign = ContentAlignment.MiddleRight;
        _linkLabelPatchDownload.VisitedLinkColor = Color.Blue;
        _linkLabelPatchDownload.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabelPatchDownload_LinkClicked);
        // 
        // UpdateForm
        // 
        AutoScaleMode = AutoScaleMode.None;
        ClientSize = new Size(644, 302);
        Controls.Add(_pictureBoxInstaller);
        Controls.Add(_linkLabelPatchDownload);
        Controls.Add(_pictureBoxGitHub);
        Controls.Add(_pictureBoxPatch);
        Controls.Add(_linkLabelInfoGitHub);
        Controls.Add(_checkboxAutoCheck);
        Controls.Add(_labelNewVersion);
        Controls.Add(_labelCurVersion);
        Controls.Add(_btnNewVersionClose);
        Controls.Add(_linkLabelInstDownload);
        Controls.Add(_labelNewVersionCaption);
        Controls.Add(_labelCurVersionCaption);
        Controls.Add(_labelStatus);
        Icon = (Icon)resources.GetObject("$this.Icon");
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "UpdateForm";
        ShowInTaskbar = false;
        Sizable = false;
        Text = string.Format("{0} - Update", VersionHelper.GetZenroVoVersionName());
        FormClosing += new FormClosingEventHandler(UpdateForm_FormClosing);
        ((ISupportInitialize)_pictureBoxGitHub).EndInit();
        ((ISupportInitialize)_pictureBoxPatch).EndInit();
        ((ISupportInitialize)_pictureBoxInstaller).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
