/*
 * A modal dialog that decides whether the user may continue, based on a drive readiness scan for
 * the configured import domain. UpdateStatus reads two registry values, whether a scan has run and
 * which warnings it left, and sets the status colour, the acknowledge checkbox and the Continue
 * button from them. Running the scan opens a nested modal form and then re-reads the status.
 * Continue, Cancel and the retry link close the dialog with OK, Cancel or Retry.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using mireza.Common;
using mireza.Common.UI;
using mireza.Migration.Core;
using MaterialSkin.Controls;

internal sealed class DriveReadinessDialog : MaterialForm
{
	private IContainer components;

	private PictureBox pictureBoxIcon;

	private Label labelDescription;

	private Button buttonContinue;

	private Button buttonCancel;

	private Panel panelButtons;

	private Panel panelSeparator;

	private CheckBox checkBoxAcknowledge;

	private Panel panelStatus;

	private Button buttonRunScan;

	private Label labelStatus;

	private LinkLabel linkLabelHelp;

	private LinkLabel linkLabelGuide;

	public DriveReadinessDialog()
	{
		Font = System.Drawing.SystemFonts.MessageBoxFont;
		InitializeComponent();
		labelStatus.Font = new System.Drawing.Font(labelStatus.Font, System.Drawing.FontStyle.Bold);
		buttonRunScan.Font = new System.Drawing.Font(buttonRunScan.Font, System.Drawing.FontStyle.Bold);
		// UpdateStatus touches the controls, so it has to run after InitializeComponent has
		// created them.
		UpdateStatus();
	}

	/// <summary>
	/// Each call first hides the checkbox and scan button, so a call after a scan starts from the
	/// same baseline. If no scan has run, the label keeps its existing text, which at first is the
	/// resource text.
	/// </summary>
	private void UpdateStatus()
	{
		panelStatus.Visible = true;
		checkBoxAcknowledge.Enabled = false;
		buttonRunScan.Visible = false;
		checkBoxAcknowledge.Visible = false;
		DriveReadinessWarning drivingReadinessWarning = RegistryHelper.GetDriveScanWarnings(ConfigurationProvider.Data.ImportDomain);
		// For example, no scan gives a red label with the checkbox shown. A scan with warnings
		// gives red with the domain in the text. A scan with None gives green.
		if (!RegistryHelper.GetDriveScanRan(ConfigurationProvider.Data.ImportDomain))
		{
			labelStatus.BackColor = System.Drawing.Color.Firebrick;
			checkBoxAcknowledge.Enabled = true;
			buttonRunScan.Visible = true;
			checkBoxAcknowledge.Visible = true;
		}
		else if (drivingReadinessWarning != DriveReadinessWarning.None)
		{
			labelStatus.BackColor = System.Drawing.Color.Firebrick;
			labelStatus.Text = StringDecoder.alt(-1608998078) + ConfigurationProvider.Data.ImportDomain + StringDecoder.alt(-1608998116);
			checkBoxAcknowledge.Enabled = true;
			buttonRunScan.Visible = true;
			checkBoxAcknowledge.Visible = true;
		}
		else
		{
			labelStatus.BackColor = System.Drawing.Color.DarkGreen;
			labelStatus.Text = StringDecoder.alt(-1608998366) + ConfigurationProvider.Data.ImportDomain + StringDecoder.alt(-1608998413);
			buttonRunScan.Visible = true;
			checkBoxAcknowledge.Visible = false;
			// Only a clean scan enables Continue without the acknowledge checkbox.
			buttonContinue.Enabled = true;
		}
	}

	private void OnContinueClick(object sender, EventArgs e)
	{
		DialogResult = DialogResult.OK;
	}

	private void OnCancelClick(object sender, EventArgs e)
	{
		DialogResult = DialogResult.Cancel;
	}

	private void OnRetryLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	{
		DialogResult = DialogResult.Retry;
	}

	private void OnRunScanClick(object sender, EventArgs e)
	{
		DriveReadinessForm driveReadinessForm = new DriveReadinessForm();
		driveReadinessForm.StartPosition = FormStartPosition.CenterParent;
		driveReadinessForm.SetStartOnShow(true);
		driveReadinessForm.ShowDialog();
		// ShowDialog blocks until the scan form closes, so the registry is re-read with the new
		// results.
		UpdateStatus();
	}

	private void OnHelpLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	{
		Process process = new Process();
		ProcessStartInfo startInfo = process.StartInfo;
		// Shell execution lets the system choose the handler for the target, so it need not be an
		// executable.
		startInfo.UseShellExecute = true;
		startInfo.FileName = StringDecoder.alt(-1608998682);
		process.Start();
	}

	private void OnGuideLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	{
		Process process = new Process();
		ProcessStartInfo startInfo = process.StartInfo;
		startInfo.UseShellExecute = true;
		startInfo.FileName = StringDecoder.alt(-1608998782);
		process.Start();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Continue starts disabled, and the acknowledge checkbox's handler enables it only while the
	/// box is checked.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(DriveReadinessDialog));
		pictureBoxIcon = new PictureBox();
		labelDescription = new Label();
		buttonContinue = new Button();
		buttonCancel = new Button();
		panelButtons = new Panel();
		linkLabelGuide = new LinkLabel();
		linkLabelHelp = new LinkLabel();
		checkBoxAcknowledge = new CheckBox();
		panelSeparator = new Panel();
		panelStatus = new Panel();
		buttonRunScan = new Button();
		labelStatus = new Label();
		((System.ComponentModel.ISupportInitialize)pictureBoxIcon).BeginInit();
		panelButtons.SuspendLayout();
		panelStatus.SuspendLayout();
		SuspendLayout();
		pictureBoxIcon.Image = ImageResources.GetBitmap25();
		pictureBoxIcon.Location = new System.Drawing.Point(14, 72);
		pictureBoxIcon.Name = StringDecoder.alt(-1608998818);
		pictureBoxIcon.Size = new System.Drawing.Size(80, 78);
		pictureBoxIcon.SizeMode = PictureBoxSizeMode.StretchImage;
		pictureBoxIcon.TabIndex = 0;
		pictureBoxIcon.TabStop = false;
		labelDescription.Location = new System.Drawing.Point(108, 83);
		labelDescription.Name = StringDecoder.alt(-1609011848);
		labelDescription.Size = new System.Drawing.Size(529, 161);
		labelDescription.TabIndex = 2;
		labelDescription.Text = componentResourceManager.GetString(StringDecoder.alt(-1608998864));
		buttonContinue.Enabled = false;
		buttonContinue.Location = new System.Drawing.Point(487, 29);
		buttonContinue.Name = StringDecoder.alt(-1608998878);
		buttonContinue.Size = new System.Drawing.Size(73, 24);
		buttonContinue.TabIndex = 2;
		buttonContinue.Text = StringDecoder.alt(-1608998895);
		buttonContinue.UseVisualStyleBackColor = true;
		buttonContinue.Click += OnContinueClick;
		buttonCancel.Location = new System.Drawing.Point(566, 29);
		buttonCancel.Name = StringDecoder.alt(-1608996737);
		buttonCancel.Size = new System.Drawing.Size(73, 24);
		buttonCancel.TabIndex = 3;
		buttonCancel.Text = StringDecoder.alt(-1609013814);
		buttonCancel.UseVisualStyleBackColor = true;
		buttonCancel.Click += OnCancelClick;
		panelButtons.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		panelButtons.BackColor = System.Drawing.SystemColors.Control;
		panelButtons.Controls.Add(linkLabelGuide);
		panelButtons.Controls.Add(linkLabelHelp);
		panelButtons.Controls.Add(checkBoxAcknowledge);
		panelButtons.Controls.Add(buttonContinue);
		panelButtons.Controls.Add(buttonCancel);
		panelButtons.Location = new System.Drawing.Point(-4, 396);
		panelButtons.Name = StringDecoder.alt(-1609014315);
		panelButtons.Size = new System.Drawing.Size(654, 81);
		panelButtons.TabIndex = 4;
		linkLabelGuide.AutoSize = true;
		linkLabelGuide.Location = new System.Drawing.Point(16, 31);
		linkLabelGuide.Name = StringDecoder.alt(-1608998885);
		linkLabelGuide.Size = new System.Drawing.Size(236, 13);
		linkLabelGuide.TabIndex = 8;
		linkLabelGuide.TabStop = true;
		linkLabelGuide.Text = StringDecoder.alt(-1608998900);
		linkLabelGuide.LinkClicked += OnGuideLinkClicked;
		linkLabelHelp.AutoSize = true;
		linkLabelHelp.Location = new System.Drawing.Point(15, 8);
		linkLabelHelp.Name = StringDecoder.alt(-1608996928);
		linkLabelHelp.Size = new System.Drawing.Size(228, 13);
		linkLabelHelp.TabIndex = 7;
		linkLabelHelp.TabStop = true;
		linkLabelHelp.Text = StringDecoder.alt(-1608996943);
		linkLabelHelp.LinkClicked += OnHelpLinkClicked;
		checkBoxAcknowledge.AutoSize = true;
		checkBoxAcknowledge.Location = new System.Drawing.Point(15, 54);
		checkBoxAcknowledge.Name = StringDecoder.alt(-1608996988);
		checkBoxAcknowledge.Size = new System.Drawing.Size(247, 17);
		checkBoxAcknowledge.TabIndex = 0;
		checkBoxAcknowledge.Text = StringDecoder.alt(-1608996998);
		checkBoxAcknowledge.UseVisualStyleBackColor = true;
		checkBoxAcknowledge.CheckedChanged += delegate
		{
			if (checkBoxAcknowledge.Checked)
			{
				buttonContinue.Enabled = true;
			}
			else
			{
				buttonContinue.Enabled = false;
			}
		};
		panelSeparator.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		panelSeparator.BorderStyle = BorderStyle.FixedSingle;
		panelSeparator.Location = new System.Drawing.Point(-11, 396);
		panelSeparator.Name = StringDecoder.alt(-1609013042);
		panelSeparator.Size = new System.Drawing.Size(707, 1);
		panelSeparator.TabIndex = 5;
		panelStatus.Controls.Add(buttonRunScan);
		panelStatus.Controls.Add(labelStatus);
		panelStatus.Location = new System.Drawing.Point(105, 245);
		panelStatus.Name = StringDecoder.alt(-1608997042);
		panelStatus.Size = new System.Drawing.Size(526, 141);
		panelStatus.TabIndex = 6;
		panelStatus.Visible = false;
		buttonRunScan.AutoSize = true;
		buttonRunScan.Location = new System.Drawing.Point(4, 91);
		buttonRunScan.Name = StringDecoder.alt(-1608997085);
		buttonRunScan.Size = new System.Drawing.Size(168, 31);
		buttonRunScan.TabIndex = 4;
		buttonRunScan.Text = StringDecoder.alt(-1608997091);
		buttonRunScan.UseVisualStyleBackColor = true;
		buttonRunScan.Click += OnRunScanClick;
		labelStatus.AutoSize = true;
		labelStatus.BackColor = System.Drawing.Color.Firebrick;
		labelStatus.ForeColor = System.Drawing.Color.White;
		labelStatus.Location = new System.Drawing.Point(4, 5);
		labelStatus.MaximumSize = new System.Drawing.Size(506, 0);
		labelStatus.Name = StringDecoder.alt(-1608997123);
		labelStatus.Padding = new System.Windows.Forms.Padding(5);
		labelStatus.Size = new System.Drawing.Size(506, 49);
		labelStatus.TabIndex = 3;
		labelStatus.Text = componentResourceManager.GetString(StringDecoder.alt(-1608997162));
		base.AutoScaleMode = AutoScaleMode.None;
		BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
		base.ClientSize = new System.Drawing.Size(647, 475);
		base.ControlBox = false;
		base.Controls.Add(panelStatus);
		base.Controls.Add(panelSeparator);
		base.Controls.Add(panelButtons);
		base.Controls.Add(labelDescription);
		base.Controls.Add(pictureBoxIcon);
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = StringDecoder.alt(-1608997196);
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = FormStartPosition.CenterParent;
		Text = StringDecoder.alt(-1608997228);
		((System.ComponentModel.ISupportInitialize)pictureBoxIcon).EndInit();
		panelButtons.ResumeLayout(false);
		panelButtons.PerformLayout();
		panelStatus.ResumeLayout(false);
		panelStatus.PerformLayout();
		ResumeLayout(false);
	}
}
