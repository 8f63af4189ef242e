/*
 * A modal dialog that edits a list of strings as one line per entry in a multiline text box. The
 * caller assigns PropertyObject first, which shows the description as the title and fills the box
 * from the list. After OK or Cancel closes the dialog, the caller reads PropertyObject back, which
 * splits the edited text and stores it into the same property object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace mireza.Common.UI;

public class StringForm : MaterialSkin.Controls.MaterialForm, IPropertyForm<IProperty<List<string>>>
{
    private IProperty<List<string>> prProp;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.Panel valuePanel;
    private System.Windows.Forms.TextBox tbValue;
    private System.Windows.Forms.Label labelInstruction;

    /// <summary>
    /// The font is set before InitializeComponent so that scaling by font works from the message
    /// box font; the title and instruction are then set from resources.
    /// </summary>
    public StringForm()
    {
        Font = SystemFonts.MessageBoxFont;
        InitializeComponent();
        Text = mireza.Common.UI.Common.UI.StringForm.StringForm_Title;
        labelInstruction.Text = mireza.Common.UI.Common.UI.StringForm.StringForm_Instruction;
    }

    /// <summary>
    /// Get/set the property object (the bean of the select).
    /// </summary>
    public IProperty<List<string>> PropertyObject
    {
        get
        {
            // RemoveEmptyEntries drops empty pieces between separators, so blank lines and empty
            // list items do not come back. For example, the text "a", "", "b" on three lines reads
            // back as ["a", "b"].
            var strings = tbValue.Text.Split(new string[] { MigUtils.NL }, StringSplitOptions.RemoveEmptyEntries);
            // Reading replaces Item on the object that was assigned earlier and returns that same
            // object, not a copy.
            prProp.Item = new List<string>(strings);
            return prProp;
        }
        set
        {
            prProp = value;
            Text = prProp.Description;
            StringBuilder sb = new StringBuilder();
            foreach (var s in prProp.Item)
            {
                // AppendLine puts a line break after every item, including the last; the split
                // when reading back discards the empty piece this leaves at the end.
                sb.AppendLine(s);
            }

            tbValue.Text = sb.ToString();
        }
    }

    private void OkButtonClick(object sender, EventArgs e)
    {
        // Setting DialogResult on a modal form closes it.
        DialogResult = DialogResult.OK;
    }

    private void CancelButtonClick(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
    }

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
        okButton = new System.Windows.Forms.Button();
        cancelButton = new System.Windows.Forms.Button();
        valuePanel = new System.Windows.Forms.Panel();
        tbValue = new System.Windows.Forms.TextBox();
        labelInstruction = new System.Windows.Forms.Label();
        valuePanel.SuspendLayout();
        SuspendLayout();
        // 
        // okButton
        // 
        okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        okButton.Location = new Point(247, 396);
        okButton.Name = "okButton";
        okButton.Size = new Size(75, 23);
        okButton.TabIndex = 0;
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += new EventHandler(OkButtonClick);
        // 
        // cancelButton
        // 
        cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        cancelButton.Location = new Point(328, 396);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(75, 23);
        cancelButton.TabIndex = 1;
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.Click += new EventHandler(CancelButtonClick);
        // 
        // valuePanel
        // 
        valuePanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        valuePanel.AutoSize = true;
        valuePanel.Controls.Add(tbValue);
        valuePanel.Location = new Point(12, 97);
        valuePanel.Name = "valuePanel";
        valuePanel.Size = new Size(391, 293);
        valuePanel.TabIndex = 2;
        // 
        // tbValue
        // 
        tbValue.Dock = DockStyle.Fill;
        tbValue.Font = new Font(FontFamily.GenericMonospace, 9.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
        tbValue.Location = new Point(0, 0);
        tbValue.Multiline = true;
        tbValue.Name = "tbValue";
        tbValue.ScrollBars = ScrollBars.Both;
        tbValue.Size = new Size(391, 293);
        tbValue.TabIndex = 0;
        tbValue.WordWrap = false;
        // 
        // labelInstruction
        // 
        labelInstruction.AutoSize = true;
        labelInstruction.Location = new Point(12, 72);
        labelInstruction.Name = "labelInstruction";
        labelInstruction.Size = new Size(189, 13);
        labelInstruction.TabIndex = 3;
        labelInstruction.Text = mireza.Common.UI.Common.UI.StringForm.StringForm_Instruction;
        // 
        // StringForm
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(415, 431);
        Controls.Add(labelInstruction);
        Controls.Add(valuePanel);
        Controls.Add(cancelButton);
        Controls.Add(okButton);
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "StringForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = mireza.Common.UI.Common.UI.StringForm.StringForm_Title;
        valuePanel.ResumeLayout(false);
        valuePanel.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
