/*
 * Dialog for creating or deleting a GroupWise 2014 trusted application through GroupWiseService,
 * using the Configuration passed in and the name the user types. A successful create puts the
 * returned text in the read-only info box, and a successful delete clears it. Callers fill the
 * boxes with SetAppName and SetResult beforehand and read them back with GetAppName and GetResult
 * after the dialog closes. All messages go through ShowMessage, which moves the call to the UI
 * thread when needed.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.GroupWise;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

internal sealed class GroupWise2014TrustedAppForm : Form
{
    private readonly GroupWiseService groupWiseService;
    private readonly Configuration configuration;

    private IContainer components;
    private Panel panel;
    private Button createButton;
    private Button okButton;
    private Button cancelButton;
    private Label appNameLabel;
    private TextBox appObjectInfoTextBox;
    private Label appObjectInfoLabel;
    private TextBox appNameTextBox;
    private Button deleteButton;

    public GroupWise2014TrustedAppForm(Configuration configuration)
	{
		// Set before InitializeComponent, so the font-based auto scaling configured there sizes
		// the layout to the system message-box font.
		this.Font = SystemFonts.MessageBoxFont;
		this.InitializeComponent();
		this.configuration = configuration;
		this.groupWiseService = new GroupWiseService();
	}

	public void SetAppName(string value)
	{
		this.appNameTextBox.Text = value;
	}

	public string GetAppName()
	{
		return this.appNameTextBox.Text;
	}

	public void SetResult(string value)
	{
		this.appObjectInfoTextBox.Text = value;
	}

	public string GetResult()
	{
		return this.appObjectInfoTextBox.Text;
	}

	private void CancelButton_Click(object sender, EventArgs e)
	{
		// DialogResult is set before Close so that a ShowDialog caller receives Cancel.
		this.DialogResult = DialogResult.Cancel;
		this.Close();
	}

	private void OkButton_Click(object sender, EventArgs e)
	{
		this.DialogResult = DialogResult.OK;
		this.Close();
	}

	private void CreateButton_Click(object sender, EventArgs e)
	{
		// A null or empty name stops here, without calling the service.
		if (string.IsNullOrEmpty(this.appNameTextBox.Text))
		{
			this.ShowMessage(StringDecoder.alt(-1608960970), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}
		try
		{
			string result = this.groupWiseService.CreateGroupWise2014TrustedApplication(this.configuration, this.appNameTextBox.Text);
			this.appObjectInfoTextBox.Text = result;
            this.ShowMessage(StringDecoder.alt(-1608961668), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}
		catch (Exception ex)
		{
			// Any exception from the service is caught and its message is appended to the error
			// text. The info box keeps its old content.
			this.ShowMessage(StringDecoder.alt(-1608960003) + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
	}

	public DialogResult ShowMessage(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
	{
		if (this.InvokeRequired)
		{
			// Invoke runs ShowMessageDirect on the thread that owns the form and blocks until the
			// box closes, then returns its DialogResult.
			return (DialogResult)this.Invoke(new InvokeMessageBoxDelegate(this.ShowMessageDirect), new object[]
			{
				text,
				buttons,
				icon
			});
		}
		return this.ShowMessageDirect(text, buttons, icon);
	}

	public DialogResult ShowMessageDirect(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
	{
		return MessageBoxEx.Show(this, text, StringDecoder.alt(-1609027528), buttons, icon);
	}

    private void DeleteButton_Click(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(this.appNameTextBox.Text))
        {
            this.ShowMessage(StringDecoder.alt(-1608960994), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }
        try
        {
            this.groupWiseService.DeleteGroupWise2014TrustedApplication(this.configuration, this.appNameTextBox.Text);
            // Cleared only after the delete call returns, so a failed delete leaves the info
            // visible.
            this.appObjectInfoTextBox.Text = string.Empty;
            this.ShowMessage(StringDecoder.alt(-1608960230), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        catch (Exception ex)
		{
			this.ShowMessage(StringDecoder.alt(-1608960613) + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

    private void InitializeComponent()
    {
        ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(GroupWise2014TrustedAppForm));
        this.panel = new Panel();
        this.appObjectInfoTextBox = new TextBox();
        this.appObjectInfoLabel = new Label();
        this.appNameTextBox = new TextBox();
        this.appNameLabel = new Label();
        this.createButton = new Button();
        this.okButton = new Button();
        this.cancelButton = new Button();
        this.deleteButton = new Button();
        this.panel.SuspendLayout();
        base.SuspendLayout();
        this.panel.Controls.Add(this.appObjectInfoTextBox);
        this.panel.Controls.Add(this.appObjectInfoLabel);
        this.panel.Controls.Add(this.appNameTextBox);
        this.panel.Controls.Add(this.appNameLabel);
        this.panel.Location = new Point(12, 6);
        this.panel.Name = StringDecoder.alt(-1609014315);
        this.panel.Size = new Size(358, 94);
        this.panel.TabIndex = 0;
        this.appObjectInfoTextBox.Anchor = AnchorStyles.None;
        this.appObjectInfoTextBox.BackColor = SystemColors.Window;
        this.appObjectInfoTextBox.Location = new Point(101, 33);
        this.appObjectInfoTextBox.Multiline = true;
        this.appObjectInfoTextBox.Name = StringDecoder.alt(-1608960718);
        this.appObjectInfoTextBox.ReadOnly = true;
        this.appObjectInfoTextBox.Size = new Size(251, 44);
        this.appObjectInfoTextBox.TabIndex = 3;
        this.appObjectInfoLabel.Anchor = AnchorStyles.None;
        this.appObjectInfoLabel.AutoSize = true;
        this.appObjectInfoLabel.Location = new Point(7, 36);
        this.appObjectInfoLabel.Name = StringDecoder.alt(-1609013519);
        this.appObjectInfoLabel.Size = new Size(86, 13);
        this.appObjectInfoLabel.TabIndex = 4;
        this.appObjectInfoLabel.Text = StringDecoder.alt(-1608963127);
        this.appNameTextBox.Anchor = AnchorStyles.None;
        this.appNameTextBox.Location = new Point(101, 7);
        this.appNameTextBox.Name = StringDecoder.alt(-1608960764);
        this.appNameTextBox.Size = new Size(251, 20);
        this.appNameTextBox.TabIndex = 2;
        this.appNameTextBox.Text = StringDecoder.alt(-1609027528);
        this.appNameLabel.Anchor = AnchorStyles.None;
        this.appNameLabel.AutoSize = true;
        this.appNameLabel.Location = new Point(7, 10);
        this.appNameLabel.Name = StringDecoder.alt(-1609011848);
        this.appNameLabel.Size = new Size(90, 13);
        this.appNameLabel.TabIndex = 1;
        this.appNameLabel.Text = StringDecoder.alt(-1608963137);
        this.createButton.Anchor = (AnchorStyles.Right | AnchorStyles.Bottom);
        this.createButton.Location = new Point(12, 107);
        this.createButton.Name = StringDecoder.alt(-1608997860);
        this.createButton.Size = new Size(75, 23);
        this.createButton.TabIndex = 4;
        this.createButton.Text = StringDecoder.alt(-1608960860);
        this.createButton.UseVisualStyleBackColor = true;
        this.createButton.Click += this.CreateButton_Click;
        this.okButton.Anchor = (AnchorStyles.Right | AnchorStyles.Bottom);
        this.okButton.Location = new Point(214, 107);
        this.okButton.Name = StringDecoder.alt(-1608998878);
        this.okButton.Size = new Size(75, 23);
        this.okButton.TabIndex = 6;
        this.okButton.Text = StringDecoder.alt(-1608960879);
        this.okButton.UseVisualStyleBackColor = true;
        this.okButton.Click += this.OkButton_Click;
        this.cancelButton.Anchor = (AnchorStyles.Right | AnchorStyles.Bottom);
        this.cancelButton.Location = new Point(295, 107);
        this.cancelButton.Name = StringDecoder.alt(-1608996737);
        this.cancelButton.Size = new Size(75, 23);
        this.cancelButton.TabIndex = 7;
        this.cancelButton.Text = StringDecoder.alt(-1608996782);
        this.cancelButton.UseVisualStyleBackColor = true;
        this.cancelButton.Click += this.CancelButton_Click;
        this.deleteButton.Anchor = (AnchorStyles.Right | AnchorStyles.Bottom);
        this.deleteButton.Location = new Point(93, 107);
        this.deleteButton.Name = StringDecoder.alt(-1608960870);
        this.deleteButton.Size = new Size(75, 23);
        this.deleteButton.TabIndex = 5;
        this.deleteButton.Text = StringDecoder.alt(-1608960888);
        this.deleteButton.UseVisualStyleBackColor = true;
        this.deleteButton.Click += this.DeleteButton_Click;
        base.AutoScaleDimensions = new SizeF(6F, 13F);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.ClientSize = new Size(382, 139);
        base.Controls.Add(this.deleteButton);
        base.Controls.Add(this.cancelButton);
        base.Controls.Add(this.okButton);
        base.Controls.Add(this.createButton);
        base.Controls.Add(this.panel);
        base.FormBorderStyle = FormBorderStyle.FixedDialog;
        base.Icon = ((Icon)componentResourceManager.GetObject(StringDecoder.alt(-1608995668)));
        base.MaximizeBox = false;
        base.MinimizeBox = false;
        base.Name = StringDecoder.alt(-1608963178);
        base.ShowInTaskbar = false;
        this.Text = StringDecoder.alt(-1608963185);
        this.panel.ResumeLayout(false);
        this.panel.PerformLayout();
        base.ResumeLayout(false);
    }

    public delegate DialogResult InvokeMessageBoxDelegate(string text, MessageBoxButtons buttons, MessageBoxIcon icon);
}
