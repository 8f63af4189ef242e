/*
 * Shows a borderless, fixed-size about window centred on screen. The constructor builds the
 * designer controls, switches to the system message-box font, and then overwrites the designer's
 * placeholder label texts. The version line combines two helper-supplied version strings with a
 * 64-bit or 32-bit flag for the running process.
 */
using mireza.Common;
using System;
using System.Drawing;
using System.Windows.Forms;

sealed class AboutForm2 : System.Windows.Forms.Form
{
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.PictureBox background;
    private System.Windows.Forms.Label copyrightLabel;
    private System.Windows.Forms.Label versionLabel;
    private System.Windows.Forms.PictureBox picture_PoweredBy;

    public AboutForm2()
	{
        // Must run before the label assignments below, because the labels are only created inside
        // InitializeComponent.
        InitializeComponent();
        this.Font = SystemFonts.MessageBoxFont;
	    // The result looks like "Version <name> <version> (64-bit)", or "(32-bit)" when the
	    // process is not 64-bit.
	    versionLabel.Text = string.Format("Version {0} {1} ({2})", VersionHelper.GetZenroVoVersionName(), mireza.Common.VersionHelper.GetAppVersionString(), mireza.Migration.Core.PlatformHelper.ExecutingAs64Bit() ? "64-bit" : "32-bit");
        copyrightLabel.Text = string.Format("Copyright © 2022 PoweredBy Ltd. All rights reserved. \r\n", DateTime.Now.Year);
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Controls are added with the background last, so the full-window picture sits at the back of
    /// the z-order and the labels and logo draw over it.
    /// </summary>
    private void InitializeComponent()
    {
		this.copyrightLabel = new System.Windows.Forms.Label();
		this.versionLabel = new System.Windows.Forms.Label();
		this.picture_PoweredBy = new System.Windows.Forms.PictureBox();
		this.background = new System.Windows.Forms.PictureBox();
		((System.ComponentModel.ISupportInitialize)(this.picture_PoweredBy)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.background)).BeginInit();
		this.SuspendLayout();
		// 
		// copyrightLabel
		// 
		this.copyrightLabel.AutoSize = true;
		this.copyrightLabel.BackColor = System.Drawing.Color.White;
		this.copyrightLabel.Location = new System.Drawing.Point(12, 385);
		this.copyrightLabel.Name = "copyrightLabel";
		this.copyrightLabel.Size = new System.Drawing.Size(225, 13);
		this.copyrightLabel.TabIndex = 1;
		this.copyrightLabel.Text = "Copyright © {0} PoweredBy Ltd. All rights reserved. \r\n";
		// 
		// versionLabel
		// 
		this.versionLabel.AutoSize = true;
		this.versionLabel.BackColor = System.Drawing.Color.White;
		this.versionLabel.Location = new System.Drawing.Point(12, 367);
		this.versionLabel.Name = "versionLabel";
		this.versionLabel.Size = new System.Drawing.Size(89, 13);
		this.versionLabel.TabIndex = 0;
		this.versionLabel.Text = "Version {0} {1} ({2})";
		// 
		// picture_PoweredBy
		// 
		this.picture_PoweredBy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
		this.picture_PoweredBy.BackColor = System.Drawing.Color.White;
		this.picture_PoweredBy.Image = global::ImageResources.GetBitmap02();
		this.picture_PoweredBy.Location = new System.Drawing.Point(373, 382);
		this.picture_PoweredBy.Name = "picture_PoweredBy";
		this.picture_PoweredBy.Size = new System.Drawing.Size(220, 20);
		this.picture_PoweredBy.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		this.picture_PoweredBy.TabIndex = 40;
		this.picture_PoweredBy.TabStop = false;
		// 
		// background
		// 
		this.background.BackColor = System.Drawing.Color.White;
		this.background.Dock = System.Windows.Forms.DockStyle.Fill;
		this.background.Image = global::ImageResources.GetBitmap18();
		this.background.Location = new System.Drawing.Point(0, 0);
		this.background.Name = "background";
		this.background.Size = new System.Drawing.Size(596, 414);
		this.background.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
		this.background.TabIndex = 0;
		this.background.TabStop = false;
		// 
		// AboutForm
		// 
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
		this.ClientSize = new System.Drawing.Size(596, 414);
		this.ControlBox = false;
		this.Controls.Add(this.picture_PoweredBy);
		this.Controls.Add(this.copyrightLabel);
		this.Controls.Add(this.versionLabel);
		this.Controls.Add(this.background);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "AboutForm";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "AboutForm";
		((System.ComponentModel.ISupportInitialize)(this.picture_PoweredBy)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.background)).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();

    }
    #endregion
}
