/*
 * Dialog for editing one string property in a syntax-highlighting text box. Setting PropertyObject
 * loads the text and highlights all lines. Reading it copies the box text back into the same
 * property object. The word-wrap choice is read and saved through RegistryHelper.
 */
using mireza.Common.UI;
using mireza.Migration.Core;
using mireza.Migration.Core.Windows;
using RegistryHelper = mireza.Migration.Core.Windows.RegistryHelper;
using MaterialSkin.Controls;
using System;
using System.Windows.Forms;
using System.Xml.XPath;

namespace mireza.Common.UI
{
    public class CustomStringForm : MaterialForm, IPropertyForm<IProperty<string>>
    {
        public CustomStringForm()
        {
            this.Font = System.Drawing.SystemFonts.MessageBoxFont;
            InitializeComponent();
            this.Text = "String Editor";

            // These must come after InitializeComponent, which sets every highlighting pattern to
            // null.
            this.syntaxRichTextBox1.RegComments = PsReplacementVariables.Comments;
            this.syntaxRichTextBox1.RegNumbers = PsReplacementVariables.Numbers;
            this.syntaxRichTextBox1.RegReplacementVars = PsReplacementVariables.Replacements;
            this.syntaxRichTextBox1.RegVars = PsReplacementVariables.Variables;
            this.syntaxRichTextBox1.RegKeywords = PsReplacementVariables.Keywords;
        }

        private IProperty<string> _myProp;

        public IProperty<string> PropertyObject
        {
            // The text is written back on every read, so reading after Cancel also returns the
            // edited text.
            get
            {
                var value = this.syntaxRichTextBox1.Text;
                _myProp.Item = value;
                return _myProp;
            }

            set
            {
                // Highlighting runs after the text is assigned, so the loaded text is colored at
                // once.
                _myProp = value;
                this.syntaxRichTextBox1.Text = _myProp.Item;
                this.syntaxRichTextBox1.Refresh();
                this.syntaxRichTextBox1.ProcessAllLines();
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Setting Checked raises CheckedChanged only when the stored flag differs from the current
        /// state. That handler then applies WordWrap and saves the same flag again.
        /// </summary>
        private void CustomStringForm_Load(object sender, EventArgs e)
        {
            this.syntaxRichTextBox1.ProcessAllLines();
            this.checkBoxWordWrap.Checked = RegistryHelper.GetWordWrapFlag();

        }

        /// <summary>
        /// Saves the new state through RegistryHelper each time the box changes, including the
        /// change made during Load.
        /// </summary>
        private void checkBoxWordWrap_CheckedChanged(object sender, EventArgs e)
        {
            this.syntaxRichTextBox1.WordWrap = this.checkBoxWordWrap.Checked;
            this.syntaxRichTextBox1.Refresh();
            RegistryHelper.MarkWordWrapFlag(this.syntaxRichTextBox1.WordWrap);
        }

        private System.ComponentModel.IContainer components;
        private Button btnSave;
        private Button btnCancel;
        private Panel panelEditor;
        private SyntaxRichTextBox syntaxRichTextBox1;
        private CheckBox checkBoxWordWrap;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The text box starts with WordWrap off to match the unchecked box until Load applies the
        /// stored flag.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnSave = new Button();
            this.btnCancel = new Button();
            this.panelEditor = new Panel();
            this.syntaxRichTextBox1 = new SyntaxRichTextBox();
            this.checkBoxWordWrap = new CheckBox();
            this.panelEditor.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSave
            // 
            this.btnSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnSave.Location = new System.Drawing.Point(433, 509);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 0;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.Location = new System.Drawing.Point(514, 509);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // panelEditor
            // 
            this.panelEditor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panelEditor.AutoSize = true;
            this.panelEditor.Controls.Add(this.syntaxRichTextBox1);
            this.panelEditor.Location = new System.Drawing.Point(12, 72);
            this.panelEditor.Name = "panelEditor";
            this.panelEditor.Size = new System.Drawing.Size(577, 431);
            this.panelEditor.TabIndex = 2;
            // 
            // syntaxRichTextBox1
            // 
            this.syntaxRichTextBox1.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.syntaxRichTextBox1.Comment = "#";
            this.syntaxRichTextBox1.CommentColor = System.Drawing.Color.FromArgb(0, 127, 186, 35);
            this.syntaxRichTextBox1.Dock = DockStyle.Fill;
            this.syntaxRichTextBox1.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.syntaxRichTextBox1.ForeColor = System.Drawing.Color.White;
            this.syntaxRichTextBox1.IntegerColor = System.Drawing.Color.FromArgb(0, 255, 99, 0);
            this.syntaxRichTextBox1.KeywordColor = System.Drawing.Color.FromArgb(0, 0, 174, 255);
            this.syntaxRichTextBox1.Location = new System.Drawing.Point(0, 0);
            this.syntaxRichTextBox1.Name = "syntaxRichTextBox1";
            this.syntaxRichTextBox1.RegComments = null;
            this.syntaxRichTextBox1.RegKeywords = null;
            this.syntaxRichTextBox1.RegNumbers = null;
            this.syntaxRichTextBox1.RegReplacementVars = null;
            this.syntaxRichTextBox1.RegVars = null;
            this.syntaxRichTextBox1.ReplacementColor = System.Drawing.Color.LightSkyBlue;
            this.syntaxRichTextBox1.ShouldPaint = true;
            this.syntaxRichTextBox1.Size = new System.Drawing.Size(577, 431);
            this.syntaxRichTextBox1.StringColor = System.Drawing.Color.Gray;
            this.syntaxRichTextBox1.TabIndex = 0;
            this.syntaxRichTextBox1.Text = string.Empty;
            this.syntaxRichTextBox1.VarColor = System.Drawing.Color.DarkOrange;
            this.syntaxRichTextBox1.WordWrap = false;
            // 
            // checkBoxWordWrap
            // 
            this.checkBoxWordWrap.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.checkBoxWordWrap.AutoSize = true;
            this.checkBoxWordWrap.Location = new System.Drawing.Point(12, 513);
            this.checkBoxWordWrap.Name = "checkBoxWordWrap";
            this.checkBoxWordWrap.Size = new System.Drawing.Size(78, 17);
            this.checkBoxWordWrap.TabIndex = 4;
            this.checkBoxWordWrap.Text = "Word Wrap";
            this.checkBoxWordWrap.UseVisualStyleBackColor = true;
            this.checkBoxWordWrap.CheckedChanged += new EventHandler(this.checkBoxWordWrap_CheckedChanged);
            // 
            // CustomStringForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(601, 544);
            this.Controls.Add(this.checkBoxWordWrap);
            this.Controls.Add(this.panelEditor);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CustomStringForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "String Editor";
            this.Load += new EventHandler(this.CustomStringForm_Load);
            this.panelEditor.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
