/*
 * Shows a dialog with a title and an optional link label; the constructor stores both values, and
 * the Load handler copies them into the controls.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using mireza.Common.UI;

public sealed class MessageDialog : SingletonForm {
	private string title = null;
	private bool enableLinkToSolutionPage = false;
	private Label lblTitle = null;
	private LinkLabel lblLinkToSolutionPage = null;
	private Button btOk = null;

	private IContainer components = null;

	public MessageDialog(string title, bool enableLinkToSolutionPage) {
		// Creates the controls, with the link hidden, before the fields are stored.
		InitializeComponent();

		this.title = title;
		this.enableLinkToSolutionPage = enableLinkToSolutionPage;
	}

	private void MessageDialog_Load(object sender, EventArgs e) {
		lblTitle.Text = title;
		// The link stays hidden unless the caller passed true.
		lblLinkToSolutionPage.Visible = enableLinkToSolutionPage;
	}

	protected override void Dispose(bool disposing) {
		// Components are released only on an explicit dispose with an existing container; the base
		// dispose runs either way.
		var disposeComponents = disposing && components != null;
		if (disposeComponents) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Vom Windows Form Designer generierter Code

	/// <summary>
	/// Erforderliche Methode für die Designerunterstützung.
	/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
	/// </summary>
	private void InitializeComponent() {
		ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageDialog));
		lblTitle = new System.Windows.Forms.Label();
		lblLinkToSolutionPage = new System.Windows.Forms.LinkLabel();
		btOk = new System.Windows.Forms.Button();
		SuspendLayout();
		lblTitle.Location = new System.Drawing.Point(12, 81);
		lblTitle.Name = StringPool.GetString(-861597535);
		lblTitle.Size = new System.Drawing.Size(452, 36);
		lblTitle.TabIndex = 0;
		lblTitle.Text = StringPool.GetString(-861597518);
		lblLinkToSolutionPage.AutoSize = true;
		lblLinkToSolutionPage.Location = new System.Drawing.Point(12, 117);
		lblLinkToSolutionPage.Name = StringPool.GetString(-861597662);
		lblLinkToSolutionPage.Size = new System.Drawing.Size(101, 13);
		lblLinkToSolutionPage.TabIndex = 1;
		lblLinkToSolutionPage.TabStop = true;
		lblLinkToSolutionPage.Text = StringPool.GetString(-861597645);
		lblLinkToSolutionPage.Visible = false;
		lblLinkToSolutionPage.LinkClicked += (sender, e) => {
			try {
				System.Diagnostics.Process process = new System.Diagnostics.Process();
				process.StartInfo.UseShellExecute = true;
				process.StartInfo.FileName = StringPool.GetString(-861594199);
				process.Start();
			} catch (Exception ex) {
				ThreadSafeShowMessageBox(
					StringPool.GetString(-861594245) + Environment.NewLine +
					ex.Message,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		};
		btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
		btOk.Location = new System.Drawing.Point(389, 134);
		btOk.Name = StringPool.GetString(-861597685);
		btOk.Size = new System.Drawing.Size(75, 23);
		btOk.TabIndex = 2;
		btOk.Text = StringPool.GetString(-861597672);
		btOk.UseVisualStyleBackColor = true;
		AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		ClientSize = new System.Drawing.Size(477, 165);
		Controls.Add(btOk);
		Controls.Add(lblLinkToSolutionPage);
		Controls.Add(lblTitle);
		Icon = ((System.Drawing.Icon)(resources.GetObject(StringPool.GetString(-861593610))));
		MaximizeBox = false;
		MinimizeBox = false;
		Name = StringPool.GetString(-861597213);
		ShowIcon = false;
		ShowInTaskbar = false;
		Sizable = false;
		StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		Text = StringPool.GetString(-861597243);
		Load += new System.EventHandler(MessageDialog_Load);
		ResumeLayout(false);
		PerformLayout();
	}

	#endregion Vom Windows Form Designer generierter Code
}
