/*
 * Shows one stored item of a user as read-only text in a dialog. The caller sets the user id, item
 * id and item type through the setters before showing the form. On Load the header labels are
 * filled and LoadMessage is posted to run after the form appears. LoadMessage picks a loader by
 * type, keeps the loaded text in formattedText and puts it in the rich text box. The context menu
 * copies the selection, and the save button writes the box's lines to a text file.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using mireza.Common;
using mireza.Common.UI;
using mireza.Migration.Core;
using MaterialSkin.Controls;
using MessageType = mireza.Migration.Core.MessageType;

/// <summary>
/// displays the text of a passed message.
/// </summary>
internal sealed class MessageViewerForm : MaterialForm
{
    #region Fields

    /// <summary>
    /// Passed to every loader in LoadMessage and shown in the header, so it must be set before the
    /// form loads.
    /// </summary>
    private string userId;
    /// <summary>
    /// Item id passed to each loader's Load call, also shown in the header's subject value label.
    /// </summary>
    private string messageId;
    /// <summary>
    /// Chooses the branch in LoadMessage; a value that matches no branch leaves the text box empty.
    /// </summary>
    private MessageType messageType;
    /// <summary>
    /// Stays null when no loader succeeds; LoadMessage turns null into an empty string before it is
    /// displayed.
    /// </summary>
    private string formattedText;

    /// <summary>
    /// Owns the context menu created with it in InitializeComponent, so Dispose releases the menu
    /// too.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private Panel panelText;
    private Panel panelHeader;
    private RichTextBox richTextBox1;
    private Label labelValueSubject;
    private Label labelSubject;
    private Label labelValueUser;
    private Label labelUser;
    private Button buttonClose;
    private ContextMenuStrip contextMenuStrip1;
    private ToolStripMenuItem copyToolStripMenuItem;
    private ToolStripMenuItem selectAllToolStripMenuItem;
    private Button buttonSave;
    private PictureBox pictureBox1;

    #endregion Fields

    #region Constructors

    public MessageViewerForm()
    {
        // Set before InitializeComponent, so the font-based autoscaling configured there measures
        // against the system message box font.
        this.Font = SystemFonts.MessageBoxFont;
        this.InitializeComponent();
    }

    #endregion Constructors

    #region Accessors

    /// <summary>
    /// These get/set pairs hold the inputs that MessageViewer_Load and LoadMessage read, so they
    /// only take effect when set before the form is shown.
    /// </summary>
    public MessageType GetMessageType()
    {
        return this.messageType;
    }

    public void SetMessageType(MessageType value)
    {
        this.messageType = value;
    }

    public string GetUserId()
    {
        return this.userId;
    }

    public void SetUserId(string value)
    {
        this.userId = value;
    }

    public string GetMessageId()
    {
        return this.messageId;
    }

    public void SetMessageId(string value)
    {
        this.messageId = value;
    }

    #endregion Accessors

    #region Overridden Methods

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }

    #endregion Overridden Methods

    #region Methods

    /// <summary>
    /// Shows the indicator and posts LoadMessage with BeginInvoke, so the load runs on the UI
    /// thread after this handler returns and the form and header can be drawn first.
    /// </summary>
    private void MessageViewer_Load(object sender, EventArgs e)
    {
        this.labelValueSubject.Text = this.messageId;
        this.labelValueUser.Text = this.userId;

        this.pictureBox1.Visible = true;
        this.pictureBox1.Enabled = true;

        this.BeginInvoke(new Action(this.LoadMessage));
    }

    /// <summary>
    /// Marshals the assignment to the text box's thread when called from another thread; otherwise
    /// it sets the text directly.
    /// </summary>
    private void ShowFormattedText()
    {
        if (this.richTextBox1.InvokeRequired)
        {
            this.richTextBox1.Invoke(
                new Action(
                    () => this.richTextBox1.Text = this.formattedText));
            return;
        }

        this.richTextBox1.Text = this.formattedText;
    }

    /// <summary>
    /// Each branch builds a loader for the user and copies its text only if Load returns true; mail
    /// is decoded from its raw RFC 822 bytes as UTF-8, the other types use ToString.
    /// </summary>
    private void LoadMessage()
    {
        if (this.messageType == MessageType.Mail)
        {
            using (var mailMessage = new InternalMailMessage(ConfigurationProvider.Data, this.userId))
            {
                if (mailMessage.Load(this.messageId))
                {
                    this.formattedText = Encoding.UTF8.GetString(mailMessage.Rfc822Message);
                }
            }
        }
        else if (this.messageType == MessageType.Appointment)
        {
            var appointment = new InternalAppointment(ConfigurationProvider.Data, this.userId);
            if (appointment.Load(this.messageId))
            {
                this.formattedText = appointment.ToString();
            }
        }
        else if (this.messageType == MessageType.Task)
        {
            var task = new InternalTask(ConfigurationProvider.Data, this.userId);
            if (task.Load(this.messageId))
            {
                this.formattedText = task.ToString();
            }
        }
        else if (this.messageType == MessageType.Group)
        {
            var group = new InternalGroup(ConfigurationProvider.Data, this.userId);
            if (group.Load(this.messageId))
            {
                this.formattedText = group.ToString();
            }
        }
        else if (this.messageType == MessageType.Contact)
        {
            var contact = new InternalContact(ConfigurationProvider.Data, this.userId);
            if (contact.Load(this.messageId))
            {
                this.formattedText = contact.ToString();
            }
        }
        else if (this.messageType == MessageType.Document)
        {
            var document = new InternalDocument(ConfigurationProvider.Data, this.userId);
            if (document.Load(this.messageId))
            {
                this.formattedText = document.ToString();
            }
        }
        else if (this.messageType == MessageType.ChatMessage)
        {
            var chatMessage = new InternalChatMessage(ConfigurationProvider.Data, this.userId);
            if (chatMessage.Load(this.messageId))
            {
                this.formattedText = chatMessage.ToString();
            }
        }
        else if (this.messageType == MessageType.Other)
        {
            // The || chain stops at the first type whose item exists and loads, so this order
            // decides which type wins when one id matches several.
            var loaded = this.LoadInternalObject(() => new InternalSignature(ConfigurationProvider.Data))
                         || this.LoadInternalObject(() => new InternalFilter(ConfigurationProvider.Data))
                         || this.LoadInternalObject(() => new InternalSite(ConfigurationProvider.Data))
                         || this.LoadInternalObject(() => new InternalPopSettings(ConfigurationProvider.Data))
                         || this.LoadInternalObject(() => new InternalImapSettings(ConfigurationProvider.Data))
                         || this.LoadInternalObject(() => new InternalForwardingSettings(ConfigurationProvider.Data))
                         || this.LoadInternalObject(() => new InternalNickname(ConfigurationProvider.Data));
        }

        // Makes the Length check below work when no loader set any text.
        if (string.IsNullOrEmpty(this.formattedText))
        {
            this.formattedText = string.Empty;
        }

        // If MaxLength were 100 and the text 250 characters long, only the first 100 would be
        // shown.
        if (this.formattedText.Length > this.richTextBox1.MaxLength)
        {
            this.formattedText = this.formattedText.Substring(0, this.richTextBox1.MaxLength);
        }

        this.ShowFormattedText();
        // Hides the indicator made visible in MessageViewer_Load once the text has been shown.
        this.pictureBox1.Enabled = false;
        this.pictureBox1.Visible = false;
    }

    /// <summary>
    /// The factory supplies a fresh object of one type; user and id are assigned before Exists,
    /// which may rely on them. formattedText changes only on success.
    /// </summary>
    private bool LoadInternalObject<T>(Func<T> createFunc) where T : InternalBase
    {
        var instance = createFunc();
        instance.UserId = this.userId;
        instance.Id = this.messageId;

        // Exists is checked first, and && skips Load for items that are not there.
        if (instance.Exists() && instance.Load(this.messageId))
        {
            this.formattedText = instance.ToString();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Copies only the selected text; Clipboard.SetText throws on an empty string, so copying with
    /// no selection falls into the empty catch.
    /// </summary>
    private void CopyFull_Click(object sender, EventArgs e)
    {
        try
        {
            System.Windows.Forms.Clipboard.SetText(this.richTextBox1.SelectedText);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void BrowseHtml_Click(object sender, EventArgs e)
    {
        var dialog = new System.Windows.Forms.SaveFileDialog
                     {
                         AddExtension = true,
                         Filter = @"TXT Files (*.txt)|*.txt"
                     };

        if (dialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
        {
            try
            {
                // Writes line by line, so the file uses the writer's line ending after each line
                // of the box.
                System.IO.TextWriter textWriter = System.IO.File.CreateText(dialog.FileName);
                for (int currentLine = 0; currentLine < this.richTextBox1.Lines.Length; currentLine++)
                {
                    textWriter.WriteLine(this.richTextBox1.Lines[currentLine]);
                }

                textWriter.Close();
            }
            catch (Exception ex)
            {
                // Any failure to create or write the file is reported in an error box, and the
                // dialog stays open.
                MessageBoxEx.Show(
                    this,
                    string.Format(Messages.CannotSaveCsv, ex.Message),
                    IndieGwmStrings.CaptionError,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
    }
    #endregion Methods

    #region Designer

    /// <summary>
    /// Wires the context menu, the Close and Save buttons and the Load event. The header labels and
    /// button texts start empty here.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageViewerForm));
        this.panelText = new Panel();
        this.richTextBox1 = new RichTextBox();
        this.contextMenuStrip1 = new ContextMenuStrip(this.components);
        this.selectAllToolStripMenuItem = new ToolStripMenuItem();
        this.copyToolStripMenuItem = new ToolStripMenuItem();
        this.panelHeader = new Panel();
        this.labelValueSubject = new Label();
        this.labelSubject = new Label();
        this.labelValueUser = new Label();
        this.labelUser = new Label();
        this.buttonClose = new Button();
        this.pictureBox1 = new PictureBox();
        this.buttonSave = new Button();
        this.panelText.SuspendLayout();
        this.contextMenuStrip1.SuspendLayout();
        this.panelHeader.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)this.pictureBox1).BeginInit();
        this.SuspendLayout();

        // panelText
        this.panelText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.panelText.Controls.Add(this.richTextBox1);
        this.panelText.Location = new Point(12, 130);
        this.panelText.Name = nameof(this.panelText);
        this.panelText.Size = new Size(556, 327);
        this.panelText.TabIndex = 0;

        // richTextBox1
        this.richTextBox1.BackColor = SystemColors.Window;
        this.richTextBox1.ContextMenuStrip = this.contextMenuStrip1;
        this.richTextBox1.Dock = DockStyle.Fill;
        this.richTextBox1.Location = new Point(0, 0);
        this.richTextBox1.Name = nameof(this.richTextBox1);
        this.richTextBox1.ReadOnly = true;
        this.richTextBox1.Size = new Size(556, 327);
        this.richTextBox1.TabIndex = 0;
        this.richTextBox1.Text = string.Empty;

        // contextMenuStrip1
        this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] { this.selectAllToolStripMenuItem, this.copyToolStripMenuItem });
        this.contextMenuStrip1.Name = nameof(this.contextMenuStrip1);
        this.contextMenuStrip1.Size = new Size(123, 48);

        // selectAllToolStripMenuItem
        this.selectAllToolStripMenuItem.Name = nameof(this.selectAllToolStripMenuItem);
        this.selectAllToolStripMenuItem.Size = new Size(122, 22);
        this.selectAllToolStripMenuItem.Text = string.Empty;
        this.selectAllToolStripMenuItem.Click += (sender, e) => this.richTextBox1.SelectAll();

        // copyToolStripMenuItem
        this.copyToolStripMenuItem.Name = nameof(this.copyToolStripMenuItem);
        this.copyToolStripMenuItem.Size = new Size(122, 22);
        this.copyToolStripMenuItem.Text = string.Empty;
        this.copyToolStripMenuItem.Click += new EventHandler(this.CopyFull_Click);

        // panelHeader
        this.panelHeader.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.panelHeader.BackColor = Color.Transparent;
        this.panelHeader.BorderStyle = BorderStyle.FixedSingle;
        this.panelHeader.Controls.Add(this.labelValueSubject);
        this.panelHeader.Controls.Add(this.labelSubject);
        this.panelHeader.Controls.Add(this.labelValueUser);
        this.panelHeader.Controls.Add(this.labelUser);
        this.panelHeader.Location = new Point(12, 73);
        this.panelHeader.Name = nameof(this.panelHeader);
        this.panelHeader.Size = new Size(556, 48);
        this.panelHeader.TabIndex = 1;

        // labelValueSubject
        this.labelValueSubject.AutoSize = true;
        this.labelValueSubject.Location = new Point(40, 24);
        this.labelValueSubject.Name = nameof(this.labelValueSubject);
        this.labelValueSubject.Size = new Size(21, 13);
        this.labelValueSubject.TabIndex = 3;
        this.labelValueSubject.Text = string.Empty;

        // labelSubject
        this.labelSubject.AutoSize = true;
        this.labelSubject.Location = new Point(8, 24);
        this.labelSubject.Name = nameof(this.labelSubject);
        this.labelSubject.Size = new Size(21, 13);
        this.labelSubject.TabIndex = 2;
        this.labelSubject.Text = string.Empty;

        // labelValueUser
        this.labelValueUser.AutoSize = true;
        this.labelValueUser.Location = new Point(40, 7);
        this.labelValueUser.Name = nameof(this.labelValueUser);
        this.labelValueUser.Size = new Size(21, 13);
        this.labelValueUser.TabIndex = 1;
        this.labelValueUser.Text = string.Empty;

        // labelUser
        this.labelUser.AutoSize = true;
        this.labelUser.Location = new Point(8, 7);
        this.labelUser.Name = nameof(this.labelUser);
        this.labelUser.Size = new Size(32, 13);
        this.labelUser.TabIndex = 0;
        this.labelUser.Text = string.Empty;

        // buttonClose
        this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.buttonClose.Location = new Point(496, 467);
        this.buttonClose.Name = nameof(this.buttonClose);
        this.buttonClose.Size = new Size(75, 25);
        this.buttonClose.TabIndex = 3;
        this.buttonClose.Text = string.Empty;
        this.buttonClose.UseVisualStyleBackColor = true;
        this.buttonClose.Click += (sender, e) => this.Close();

        // pictureBox1
        this.pictureBox1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.pictureBox1.BackColor = Color.Transparent;
        this.pictureBox1.Image = ImageResources.GetBitmap02();
        this.pictureBox1.Location = new Point(7, 473);
        this.pictureBox1.Name = nameof(this.pictureBox1);
        this.pictureBox1.Size = new Size(220, 20);
        this.pictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
        this.pictureBox1.TabIndex = 50;
        this.pictureBox1.TabStop = false;

        // buttonSave
        this.buttonSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.buttonSave.Image = ImageResources.GetBitmap62();
        this.buttonSave.Location = new Point(414, 467);
        this.buttonSave.Name = nameof(this.buttonSave);
        this.buttonSave.Size = new Size(75, 25);
        this.buttonSave.TabIndex = 5;
        this.buttonSave.Text = string.Empty;
        this.buttonSave.TextAlign = ContentAlignment.MiddleRight;
        this.buttonSave.TextImageRelation = TextImageRelation.TextBeforeImage;
        this.buttonSave.UseVisualStyleBackColor = true;
        this.buttonSave.Click += new EventHandler(this.BrowseHtml_Click);

        // MessageViewerForm
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(580, 499);
        this.Controls.Add(this.pictureBox1);
        this.Controls.Add(this.buttonSave);
        this.Controls.Add(this.buttonClose);
        this.Controls.Add(this.panelHeader);
        this.Controls.Add(this.panelText);
        this.Icon = (Icon)resources.GetObject("$this.Icon");
        this.Name = nameof(MessageViewerForm);
        this.ShowInTaskbar = false;
        this.SizeGripStyle = SizeGripStyle.Show;
        this.Text = string.Empty;
        this.Load += new EventHandler(this.MessageViewer_Load);
        this.panelText.ResumeLayout(false);
        this.contextMenuStrip1.ResumeLayout(false);
        this.panelHeader.ResumeLayout(false);
        this.panelHeader.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)this.pictureBox1).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion Designer
}
