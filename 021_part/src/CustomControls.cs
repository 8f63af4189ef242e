/*
 * Runs a connection test for the user export on a worker thread and streams each line it returns
 * into a read-only text area. While it runs, a progress picture is shown and the test button is
 * disabled. The worker reaches the controls only through Invoke, and errors go to a message box
 * shown on the UI thread. A DataGridView subclass calls an optional handler before each column
 * sort.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using mireza.Common;

sealed class ConnectionTestForm : MaterialSkin.Controls.MaterialForm
{
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button CancelButton;
    private System.Windows.Forms.RichTextBox MessageArea;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.Button TestConnectionButton;

    public ConnectionTestForm()
    {
        InitializeComponent();
        // Set after InitializeComponent so the system message-box font replaces the designer's
        // font.
        Font = SystemFonts.MessageBoxFont;
    }

    private void TestConnectionButtonOperation()
    {
        try
        {
            // This method runs on the thread started by the button click, so control updates must
            // be marshalled to the UI thread.
            Invoke(new MethodInvoker(InProgress));
            
            var userExporter = new mireza.Migration.Imap.ImapUserExporter(mireza.Common.UI.ConfigurationProvider.Data);
            var result = userExporter.TestConnection();

            if (result != null)
            {
                foreach (var s in result)
                {
                    // Returns early if the form was closed mid-loop, because Invoke on a disposed
                    // form or one without a handle would throw.
                    if (!IsDisposed && IsHandleCreated)
                    {
                        Invoke(new MethodInvoker(() => MessageArea.AppendText(s + Environment.NewLine)));
                    }
                    else
                        return;
                }
                
            }
            // Restores the idle state once every line is shown, or at once when the result is
            // null.
            Invoke(new MethodInvoker(() =>
                                     {
                                         pictureBox1.Enabled = false; 
                                         pictureBox1.Visible = false;
                                         TestConnectionButton.Enabled = true;
                                     }));
        }
        catch (Exception ex)
        {
            // Message does its own thread marshalling, so it is called directly from the worker.
            Message(String.Format(Languages.CurrentStrings.ImapExportErrorGeneral, Environment.NewLine, ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private DialogResult Message(string message, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        // With no handle or a disposed form, nothing is shown and OK is returned, so callers
        // continue.
        if (IsHandleCreated && !IsDisposed)
        {
            if (InvokeRequired)
            {
                // Invoke returns the delegate's result as object, so it is cast back to
                // DialogResult.
                return (DialogResult)Invoke(new Func<DialogResult>(() => ShowMessageBox(message, buttons, icon)));
            }
            else
            {
                return ShowMessageBox(message, buttons, icon);
            }
        }
        else
        {
            return DialogResult.OK;
        }
    }

    public DialogResult ShowMessageBox(string message, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        return MessageBoxEx.Show(this, message, Utility.GetMessageBoxCaption(), buttons, icon);
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionTestForm));
        this.TestConnectionButton = new System.Windows.Forms.Button();
        this.CancelButton = new System.Windows.Forms.Button();
        this.MessageArea = new System.Windows.Forms.RichTextBox();
        this.pictureBox1 = new System.Windows.Forms.PictureBox();
        ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
        this.SuspendLayout();
        // 
        // TestConnectionButton
        // 
        this.TestConnectionButton.Location = new System.Drawing.Point(7, 71);
        this.TestConnectionButton.Name = "TestConnectionButton";
        this.TestConnectionButton.Size = new System.Drawing.Size(75, 25);
        this.TestConnectionButton.TabIndex = 43;
        this.TestConnectionButton.Text = "Load Users";
        this.TestConnectionButton.UseVisualStyleBackColor = true;
        this.TestConnectionButton.Click += new System.EventHandler((sender, e) =>
        {
            MessageArea.Text = string.Empty;
            new System.Threading.Thread(new System.Threading.ThreadStart(TestConnectionButtonOperation)).Start();
        });
        // 
        // CancelButton
        // 
        this.CancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.CancelButton.Location = new System.Drawing.Point(327, 465);
        this.CancelButton.Name = "CancelButton";
        this.CancelButton.Size = new System.Drawing.Size(75, 25);
        this.CancelButton.TabIndex = 2;
        this.CancelButton.Text = "Cancel";
        this.CancelButton.UseVisualStyleBackColor = true;
        this.CancelButton.Click += new System.EventHandler((sender, e) => DialogResult = System.Windows.Forms.DialogResult.OK);
        // 
        // MessageArea
        // 
        this.MessageArea.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
        this.MessageArea.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
        this.MessageArea.ForeColor = System.Drawing.Color.White;
        this.MessageArea.Location = new System.Drawing.Point(7, 102);
        this.MessageArea.Name = "MessageArea";
        this.MessageArea.ReadOnly = true;
        this.MessageArea.Size = new System.Drawing.Size(395, 354);
        this.MessageArea.TabIndex = 0;
        this.MessageArea.Text = "";
        // 
        // pictureBox1
        // 
        this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
        this.pictureBox1.Enabled = false;
        this.pictureBox1.Image = ImageResources.GetBitmap02();
        this.pictureBox1.Location = new System.Drawing.Point(182, 75);
        this.pictureBox1.Name = "pictureBox1";
        this.pictureBox1.Size = new System.Drawing.Size(220, 20);
        this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
        this.pictureBox1.TabIndex = 44;
        this.pictureBox1.TabStop = false;
        // 
        // ConnectionTestForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(411, 496);
        this.Controls.Add(this.pictureBox1);
        this.Controls.Add(this.TestConnectionButton);
        this.Controls.Add(this.CancelButton);
        this.Controls.Add(this.MessageArea);
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "LoadUsersDialog";
        this.ShowInTaskbar = false;
        this.Text = "Load Users List";
        ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    /// <summary>
    /// Runs on the UI thread through Invoke, and stops re-clicks until the worker resets these
    /// controls.
    /// </summary>
    private void InProgress()
    {
        pictureBox1.Visible = true;
        pictureBox1.Enabled = true;
        TestConnectionButton.Enabled = false;
    }
}

#region Sorting Overload

/// <summary>
/// Extends the standard DataGridView with an optional handler that is called before each sort.
/// </summary>
public sealed class SortableDataGridView : DataGridView
{
    /// <summary>
    /// Handler called before sorting
    /// </summary>
    public Action<DataGridViewColumn, ListSortDirection> ColumnSortHandler;

    /// <summary>
    /// Sorting method
    /// </summary>
    /// <param name="dataGridViewColumn"></param>
    /// <param name="direction"></param>
    public override void Sort(DataGridViewColumn dataGridViewColumn, ListSortDirection direction)
    {
        // The handler runs first, and the base sort follows whether or not a handler is set.
        if (ColumnSortHandler != null)
        {
            ColumnSortHandler(dataGridViewColumn, direction);
            base.Sort(dataGridViewColumn, direction);
        }
        else
            base.Sort(dataGridViewColumn, direction);

    }

}
#endregion
