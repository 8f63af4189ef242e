/*
 * Dialog that creates or deletes a trusted application object by calling the native GWTApp.dll
 * with an install folder and an application name. Create writes the object info returned by the
 * native call into the read-only info box. Delete passes that info back with the folder and name,
 * so all three boxes must be filled, either by a create or by SetResult. The native calls return 0
 * for success, and any other code is looked up in errorMessages for the error text. Missing-file
 * and missing-DLL errors get their own messages, and every message is shown through ShowMessage on
 * the UI thread.
 */
using mireza.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

internal sealed class GwtTrustedAppForm : Form
{
    private IContainer components;
    private Panel panel;
    private Button createButton;
    private Button okButton;
    private Button cancelButton;
    private Label appNameLabel;
    private Label installFolderLabel;
    private TextBox appObjectInfoTextBox;
    private Label appObjectInfoLabel;
    private TextBox appNameTextBox;
    private TextBox installFolderTextBox;
    private Button browseButton;
    private Button deleteButton;

    /// <summary>
    /// Native create call. It returns an error code and fills objectInfo, which is marshalled as a
    /// writable character buffer whose capacity the caller sets.
    /// </summary>
    [DllImport("GWTApp.dll", EntryPoint = "CreateTrustedAppObject", CallingConvention = CallingConvention.Winapi)]
    public static extern int CreateTrustedAppObject(string trustAppDir, string appName, string key, string users, ushort port, [MarshalAs(UnmanagedType.Bool)] bool flag1, [MarshalAs(UnmanagedType.Bool)] bool flag2, [MarshalAs(UnmanagedType.Bool)] bool flag3, [MarshalAs(UnmanagedType.Bool)] bool flag4, StringBuilder objectInfo);

    /// <summary>
    /// Native delete call, given the object info text taken from the info box.
    /// </summary>
    [DllImport("GWTApp.dll", EntryPoint = "DeleteTrustedAppObject", CallingConvention = CallingConvention.Winapi)]
    public static extern int DeleteTrustedAppObject(string trustAppDir, string appName, string objectInfo);

    /// <summary>
    /// Maps native return codes 0 through 11 to message text. A code outside that set makes the
    /// indexer throw KeyNotFoundException, which the general catch then reports.
    /// </summary>
    private Dictionary<int, string> errorMessages = new Dictionary<int, string>();

    public GwtTrustedAppForm()
    {
        this.Font = SystemFonts.MessageBoxFont;
        this.InitializeComponent();
        // Fills the dictionary once per form. A second call would throw ArgumentException, because
        // Add rejects duplicate keys.
        this.InitializeErrorMessages();
    }

    public void SetFolderPath(string value)
    {
        this.installFolderTextBox.Text = value;
    }

    public string GetFolderPath()
    {
        return this.installFolderTextBox.Text;
    }

    public void SetName(string value)
    {
        this.appNameTextBox.Text = value;
    }

    public string GetName()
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

    private void InitializeErrorMessages()
    {
        this.errorMessages.Add(0, StringDecoder.alt(-1608961273));
        this.errorMessages.Add(1, StringDecoder.alt(-1608961307));
        this.errorMessages.Add(2, StringDecoder.alt(-1608961344));
        this.errorMessages.Add(3, StringDecoder.alt(-1608961356));
        this.errorMessages.Add(4, StringDecoder.alt(-1608961365));
        this.errorMessages.Add(5, StringDecoder.alt(-1608961379));
        this.errorMessages.Add(6, StringDecoder.alt(-1608961420));
        this.errorMessages.Add(7, StringDecoder.alt(-1608961429));
        this.errorMessages.Add(8, StringDecoder.alt(-1608961471));
        this.errorMessages.Add(9, StringDecoder.alt(-1608961477));
        this.errorMessages.Add(10, StringDecoder.alt(-1608961517));
        this.errorMessages.Add(11, StringDecoder.alt(-1608961530));
    }

    private void CancelButton_Click(object sender, EventArgs e)
    {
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
        // Both the folder and the name are required. Without them the native call is not reached.
        if (string.IsNullOrEmpty(this.installFolderTextBox.Text) || string.IsNullOrEmpty(this.appNameTextBox.Text))
        {
            this.ShowMessage(StringDecoder.alt(-1608961567), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }
        try
        {
            // Capacity 128 sets the size of the buffer the native code writes the object info
            // into.
            StringBuilder objectInfo = new StringBuilder(128);
            // The key argument is StringDecoder.alt text, users is empty, port is 0, and only the
            // fourth flag is true.
            int errorCode = CreateTrustedAppObject(this.installFolderTextBox.Text, this.appNameTextBox.Text, StringDecoder.alt(-1609027528), string.Empty, 0, false, false, false, true, objectInfo);
            if (errorCode != 0)
            {
                // On a nonzero code the info box is left unchanged, and the mapped text is placed
                // between two StringDecoder.alt fragments.
                this.ShowMessage(StringDecoder.alt(-1608961602) + this.errorMessages[errorCode] + StringDecoder.alt(-1609025165), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                this.appObjectInfoTextBox.Text = objectInfo.ToString();
                this.ShowMessage(StringDecoder.alt(-1608961668), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
        catch (FileNotFoundException)
        {
            // Reported separately from DllNotFoundException. C# requires these specific catches to
            // come before the general Exception catch.
            this.ShowMessage(StringDecoder.alt(-1608961716), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        catch (DllNotFoundException)
        {
            // The runtime raises DllNotFoundException when GWTApp.dll cannot be found or loaded at
            // the first call.
            this.ShowMessage(StringDecoder.alt(-1608961899), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        catch (Exception ex)
        {
            this.ShowMessage(StringDecoder.alt(-1608960003) + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    public DialogResult ShowMessage(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        if (this.InvokeRequired)
        {
            return (DialogResult)this.Invoke(new InvokeAlertDelegate(this.ShowMessageDirect), new object[]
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
        // Delete also requires the object info, so an empty info box blocks the native call.
        if (string.IsNullOrEmpty(this.installFolderTextBox.Text) || string.IsNullOrEmpty(this.appNameTextBox.Text) || string.IsNullOrEmpty(this.appObjectInfoTextBox.Text))
        {
            this.ShowMessage(StringDecoder.alt(-1608960068), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }
        try
        {
            int errorCode = DeleteTrustedAppObject(this.installFolderTextBox.Text, this.appNameTextBox.Text, this.appObjectInfoTextBox.Text);
            if (errorCode != 0)
            {
                this.ShowMessage(StringDecoder.alt(-1608960164) + this.errorMessages[errorCode] + StringDecoder.alt(-1609025165), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                // A successful delete leaves the info box text as it was.
                this.ShowMessage(StringDecoder.alt(-1608960230), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
        catch (FileNotFoundException)
        {
            this.ShowMessage(StringDecoder.alt(-1608960278), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        catch (DllNotFoundException)
        {
            this.ShowMessage(StringDecoder.alt(-1608960461), MessageBoxButtons.OK, MessageBoxIcon.Hand);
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

    /// <summary>
    /// Builds the layout. The browse button handler wired here copies the chosen folder into the
    /// install folder box only when the folder dialog returns OK.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(GwtTrustedAppForm));
        this.panel = new Panel();
        this.browseButton = new Button();
        this.appObjectInfoTextBox = new TextBox();
        this.appObjectInfoLabel = new Label();
        this.appNameTextBox = new TextBox();
        this.installFolderTextBox = new TextBox();
        this.appNameLabel = new Label();
        this.installFolderLabel = new Label();
        this.createButton = new Button();
        this.okButton = new Button();
        this.cancelButton = new Button();
        this.deleteButton = new Button();
        this.panel.SuspendLayout();
        base.SuspendLayout();
        this.panel.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
        this.panel.Controls.Add(this.browseButton);
        this.panel.Controls.Add(this.appObjectInfoTextBox);
        this.panel.Controls.Add(this.appObjectInfoLabel);
        this.panel.Controls.Add(this.appNameTextBox);
        this.panel.Controls.Add(this.installFolderTextBox);
        this.panel.Controls.Add(this.appNameLabel);
        this.panel.Controls.Add(this.installFolderLabel);
        this.panel.Location = new Point(12, 5);
        this.panel.Name = StringDecoder.alt(-1609014315);
        this.panel.Size = new Size(358, 137);
        this.panel.TabIndex = 0;
        this.browseButton.Location = new Point(328, 10);
        this.browseButton.Name = StringDecoder.alt(-1608960678);
        this.browseButton.Size = new Size(24, 22);
        this.browseButton.TabIndex = 1;
        this.browseButton.Text = StringDecoder.alt(-1608960696);
        this.browseButton.UseVisualStyleBackColor = true;
        this.browseButton.Click += delegate (object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                this.installFolderTextBox.Text = folderBrowserDialog.SelectedPath;
            }
        };
        this.appObjectInfoTextBox.Anchor = AnchorStyles.None;
        this.appObjectInfoTextBox.BackColor = SystemColors.Window;
        this.appObjectInfoTextBox.Location = new Point(101, 70);
        this.appObjectInfoTextBox.Multiline = true;
        this.appObjectInfoTextBox.Name = StringDecoder.alt(-1608960718);
        this.appObjectInfoTextBox.ReadOnly = true;
        this.appObjectInfoTextBox.Size = new Size(251, 44);
        this.appObjectInfoTextBox.TabIndex = 3;
        this.appObjectInfoLabel.Anchor = AnchorStyles.None;
        this.appObjectInfoLabel.AutoSize = true;
        this.appObjectInfoLabel.Location = new Point(7, 73);
        this.appObjectInfoLabel.Name = StringDecoder.alt(-1609013519);
        this.appObjectInfoLabel.Size = new Size(89, 13);
        this.appObjectInfoLabel.TabIndex = 4;
        this.appObjectInfoLabel.Text = StringDecoder.alt(-1608960723);
        this.appNameTextBox.Anchor = AnchorStyles.None;
        this.appNameTextBox.Location = new Point(101, 40);
        this.appNameTextBox.Name = StringDecoder.alt(-1608960764);
        this.appNameTextBox.Size = new Size(251, 20);
        this.appNameTextBox.TabIndex = 2;
        this.appNameTextBox.Text = StringDecoder.alt(-1609027528);
        this.installFolderTextBox.Anchor = AnchorStyles.None;
        this.installFolderTextBox.Location = new Point(101, 11);
        this.installFolderTextBox.Name = StringDecoder.alt(-1608960799);
        this.installFolderTextBox.Size = new Size(224, 20);
        this.installFolderTextBox.TabIndex = 0;
        this.appNameLabel.Anchor = AnchorStyles.None;
        this.appNameLabel.AutoSize = true;
        this.appNameLabel.Location = new Point(7, 43);
        this.appNameLabel.Name = StringDecoder.alt(-1609011848);
        this.appNameLabel.Size = new Size(93, 13);
        this.appNameLabel.TabIndex = 1;
        this.appNameLabel.Text = StringDecoder.alt(-1608960807);
        this.installFolderLabel.Anchor = AnchorStyles.None;
        this.installFolderLabel.AutoSize = true;
        this.installFolderLabel.Location = new Point(7, 14);
        this.installFolderLabel.Name = StringDecoder.alt(-1609015058);
        this.installFolderLabel.Size = new Size(71, 13);
        this.installFolderLabel.TabIndex = 0;
        this.installFolderLabel.Text = StringDecoder.alt(-1608960847);
        this.createButton.Anchor = (AnchorStyles.Right | AnchorStyles.Bottom);
        this.createButton.Location = new Point(12, 155);
        this.createButton.Name = StringDecoder.alt(-1608997860);
        this.createButton.Size = new Size(75, 23);
        this.createButton.TabIndex = 4;
        this.createButton.Text = StringDecoder.alt(-1608960860);
        this.createButton.UseVisualStyleBackColor = true;
        this.createButton.Click += this.CreateButton_Click;
        this.okButton.Anchor = (AnchorStyles.Right | AnchorStyles.Bottom);
        this.okButton.Location = new Point(214, 155);
        this.okButton.Name = StringDecoder.alt(-1608998878);
        this.okButton.Size = new Size(75, 23);
        this.okButton.TabIndex = 6;
        this.okButton.Text = StringDecoder.alt(-1608960879);
        this.okButton.UseVisualStyleBackColor = true;
        this.okButton.Click += this.OkButton_Click;
        this.cancelButton.Anchor = (AnchorStyles.Right | AnchorStyles.Bottom);
        this.cancelButton.Location = new Point(295, 155);
        this.cancelButton.Name = StringDecoder.alt(-1608996737);
        this.cancelButton.Size = new Size(75, 23);
        this.cancelButton.TabIndex = 7;
        this.cancelButton.Text = StringDecoder.alt(-1608996782);
        this.cancelButton.UseVisualStyleBackColor = true;
        this.cancelButton.Click += this.CancelButton_Click;
        this.deleteButton.Anchor = (AnchorStyles.Right | AnchorStyles.Bottom);
        this.deleteButton.Location = new Point(93, 155);
        this.deleteButton.Name = StringDecoder.alt(-1608960870);
        this.deleteButton.Size = new Size(75, 23);
        this.deleteButton.TabIndex = 5;
        this.deleteButton.Text = StringDecoder.alt(-1608960888);
        this.deleteButton.UseVisualStyleBackColor = true;
        this.deleteButton.Click += this.DeleteButton_Click;
        base.AutoScaleDimensions = new SizeF(6F, 13F);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.ClientSize = new Size(382, 187);
        base.Controls.Add(this.deleteButton);
        base.Controls.Add(this.cancelButton);
        base.Controls.Add(this.okButton);
        base.Controls.Add(this.createButton);
        base.Controls.Add(this.panel);
        base.FormBorderStyle = FormBorderStyle.FixedDialog;
        base.Icon = ((Icon)componentResourceManager.GetObject(StringDecoder.alt(-1608995668)));
        base.MaximizeBox = false;
        base.MinimizeBox = false;
        base.Name = StringDecoder.alt(-1608960907);
        base.ShowInTaskbar = false;
        this.Text = StringDecoder.alt(-1608960918);
        this.panel.ResumeLayout(false);
        this.panel.PerformLayout();
        base.ResumeLayout(false);
    }

    /// <summary>
    /// Matches the signature of ShowMessageDirect, so Invoke can call it on the UI thread.
    /// </summary>
    public delegate DialogResult InvokeAlertDelegate(string text, MessageBoxButtons buttons, MessageBoxIcon icon);
}
