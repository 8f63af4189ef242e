using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows.Forms;

using mireza.Common;

using mireza.Common.UI;
using mireza.Migration.Core;
using mireza.Migration.PowerShell;

using MaterialSkin.Controls;

/// <summary>
/// Dialog that runs the text of the editor box as a PowerShell script in one runspace kept for the
/// form's lifetime and lists the output and errors as lines.
/// </summary>
internal sealed class ScriptRunnerForm : MaterialForm
{
    private Runspace _runspace;
    private PipelineExecutor _executor;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.SplitContainer splitContainer;
    private System.Windows.Forms.Button _cmdExecute;
    private System.Windows.Forms.ListBox _statusList;
    private System.Windows.Forms.Button _cmdClear;
    private SyntaxRichTextBox _tbScript;
    private System.Windows.Forms.CheckBox _chkWrap;
    private System.Windows.Forms.PictureBox _pictureBox1;

    public ScriptRunnerForm()
    {
        Font = System.Drawing.SystemFonts.MessageBoxFont;
        // This call is required by the Windows Form Designer.
        InitializeComponent();

        // A single runspace is opened up front and reused by every run, so variables and functions
        // defined in one run stay available to the next until the form closes.
        _runspace = RunspaceFactory.CreateRunspace();
        _runspace.Open();

        // The highlighter patterns are set after InitializeComponent because the designer code
        // sets them to null.
        _tbScript.RegComments = PsReplacementVariables.Comments;
        _tbScript.RegNumbers = PsReplacementVariables.Numbers;
        _tbScript.RegReplacementVars = PsReplacementVariables.Replacements;
        _tbScript.RegVars = PsReplacementVariables.Variables;
        _tbScript.RegKeywords = PsReplacementVariables.Keywords;
    }

    public void SetScriptText(string script)
    {
        _tbScript.Text = script;
    }

    private void PowerShellForm_Load(object sender, EventArgs e)
    {
        // Highlighting is applied once on load to colour any text set through SetScriptText before
        // the form was shown.
        _tbScript.ProcessAllLines();
        _chkWrap.Checked = RegistryHelper.GetWordWrapFlag();
    }

    private void _chkWrap_CheckedChanged(object sender, EventArgs e)
    {
        _tbScript.WordWrap = _chkWrap.Checked;
        _tbScript.Refresh();
        // The word-wrap choice is saved on every change, and restoring it on load also saves it
        // again.
        RegistryHelper.MarkWordWrapFlag(_tbScript.WordWrap);
    }

    private void PowerShellForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        // The running pipeline is stopped before the runspace is released so it does not go on
        // using a disposed runspace.
        StopExecute();
        _runspace.Dispose();
        _runspace.Close();
    }

    private void _cmdClear_Click(object sender, EventArgs e)
    {
        StopExecute();
    }

    /// <summary>
    /// Safe to call when nothing is running. The handlers are removed before Stop so that no late
    /// output or end event reaches the form after the executor is discarded.
    /// </summary>
    private void StopExecute()
    {
        if (_executor == null)
            return;

        // OnErrorReady is not removed here, so errors from a stopped executor can still be shown.
        _executor.OnDataReady -= _executor_OnDataReady;
        _executor.OnDataEnd -= _executor_OnDataEnd;
        _executor.Stop();
        _executor = null;
        _cmdExecute.Enabled = true;
        _pictureBox1.Enabled = false;
        _pictureBox1.Visible = false;
    }

    private void _executor_OnDataEnd(PipelineExecutor executor)
    {
        // Only a failed pipeline adds a line; a normal finish or a stop only resets the buttons
        // and the busy image.
        if (executor.Pipeline.PipelineStateInfo.State == PipelineState.Failed)
            SetStatus(string.Format(CMStrings.PowerShellFormMessageExecutionFailed, executor.Pipeline.PipelineStateInfo.Reason));

        _cmdExecute.Enabled = true;
        _pictureBox1.Enabled = false;
        _pictureBox1.Visible = false;
    }

    private void _executor_OnDataReady(PipelineExecutor executor, ICollection<PSObject> psObject)
    {
        foreach (var it in psObject)
            SetStatus(it.ToString());
    }

    /// <summary>
    /// Errors re-enable Execute only once the pipeline is no longer running, so a second run cannot
    /// start while the first is still producing output.
    /// </summary>
    private void _executor_OnErrorReady(PipelineExecutor executor, ICollection<object> errors)
    {
        foreach (object err in errors)
            SetStatus(CMStrings.PrefixError + err.ToString());
        if (executor.Pipeline.PipelineStateInfo.State == PipelineState.Running)
            return;
        _cmdExecute.Enabled = true;
        _pictureBox1.Enabled = false;
        _pictureBox1.Visible = false;
    }

    private void SetStatus(string line)
    {
        _statusList.Items.Add(line);
        // Scrolls so the newest line is always visible.
        _statusList.TopIndex = _statusList.Items.Count - 1;
    }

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
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScriptRunnerForm));
        this.splitContainer = new System.Windows.Forms.SplitContainer();
        this._tbScript = new mireza.Common.UI.SyntaxRichTextBox();
        this._statusList = new System.Windows.Forms.ListBox();
        this._chkWrap = new System.Windows.Forms.CheckBox();
        this._cmdClear = new System.Windows.Forms.Button();
        this._cmdExecute = new System.Windows.Forms.Button();
        this._pictureBox1 = new System.Windows.Forms.PictureBox();
        ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
        this.splitContainer.Panel1.SuspendLayout();
        this.splitContainer.Panel2.SuspendLayout();
        this.splitContainer.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this._pictureBox1)).BeginInit();
        this.SuspendLayout();
        // 
        // splitContainer
        // 
        this.splitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
        this.splitContainer.Location = new System.Drawing.Point(7, 70);
        this.splitContainer.Name = "splitContainer";
        this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
        // 
        // splitContainer.Panel1
        // 
        this.splitContainer.Panel1.Controls.Add(this._tbScript);
        // 
        // splitContainer.Panel2
        // 
        this.splitContainer.Panel2.Controls.Add(this._statusList);
        this.splitContainer.Size = new System.Drawing.Size(865, 469);
        this.splitContainer.SplitterDistance = 219;
        this.splitContainer.TabIndex = 0;
        // 
        // _tbScript
        // 
        this._tbScript.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
        this._tbScript.Comment = "#.+$";
        this._tbScript.CommentColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(127)))), ((int)(((byte)(186)))), ((int)(((byte)(35)))));
        this._tbScript.Dock = System.Windows.Forms.DockStyle.Fill;
        this._tbScript.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._tbScript.ForeColor = System.Drawing.Color.White;
        this._tbScript.IntegerColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(99)))), ((int)(((byte)(0)))));
        this._tbScript.KeywordColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(174)))), ((int)(((byte)(255)))));
        this._tbScript.Location = new System.Drawing.Point(0, 0);
        this._tbScript.Name = "tbScript";
        this._tbScript.RegComments = null;
        this._tbScript.RegKeywords = null;
        this._tbScript.RegNumbers = null;
        this._tbScript.RegReplacementVars = null;
        this._tbScript.RegVars = null;
        this._tbScript.ReplacementColor = System.Drawing.Color.LightSkyBlue;
        this._tbScript.ShouldPaint = true;
        this._tbScript.Size = new System.Drawing.Size(865, 219);
        this._tbScript.StringColor = System.Drawing.Color.Gray;
        this._tbScript.TabIndex = 0;
        this._tbScript.Text = "";
        this._tbScript.VarColor = System.Drawing.Color.DarkOrange;
        this._tbScript.WordWrap = false;
        // 
        // _statusList
        // 
        this._statusList.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
        this._statusList.Dock = System.Windows.Forms.DockStyle.Fill;
        this._statusList.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._statusList.ForeColor = System.Drawing.Color.LightSkyBlue;
        this._statusList.FormattingEnabled = true;
        this._statusList.HorizontalScrollbar = true;
        this._statusList.Location = new System.Drawing.Point(0, 0);
        this._statusList.Name = "statusList";
        this._statusList.SelectionMode = System.Windows.Forms.SelectionMode.None;
        this._statusList.Size = new System.Drawing.Size(865, 246);
        this._statusList.TabIndex = 0;
        this._statusList.TabStop = false;
        // 
        // _chkWrap
        // 
        this._chkWrap.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this._chkWrap.AutoSize = true;
        this._chkWrap.Location = new System.Drawing.Point(629, 551);
        this._chkWrap.Name = "_chkWrap";
        this._chkWrap.Size = new System.Drawing.Size(78, 17);
        this._chkWrap.TabIndex = 4;
        this._chkWrap.Text = "Word Wrap";
        this._chkWrap.UseVisualStyleBackColor = true;
        this._chkWrap.CheckedChanged += new System.EventHandler(this._chkWrap_CheckedChanged);
        // 
        // _cmdClear
        // 
        this._cmdClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this._cmdClear.Image = ImageResources.GetBitmap77();
        this._cmdClear.Location = new System.Drawing.Point(797, 546);
        this._cmdClear.Name = "_cmdClear";
        this._cmdClear.Size = new System.Drawing.Size(75, 25);
        this._cmdClear.TabIndex = 3;
        this._cmdClear.Text = "&CLEAR";
        this._cmdClear.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        this._cmdClear.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
        this._cmdClear.UseVisualStyleBackColor = true;
        this._cmdClear.Click += new System.EventHandler(this._cmdClear_Click);
        // 
        // _cmdExecute
        // 
        this._cmdExecute.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this._cmdExecute.Image = ImageResources.GetBitmap75();
        this._cmdExecute.Location = new System.Drawing.Point(716, 546);
        this._cmdExecute.Name = "_cmdExecute";
        this._cmdExecute.Size = new System.Drawing.Size(75, 25);
        this._cmdExecute.TabIndex = 1;
        this._cmdExecute.Text = "E&xecute";
        this._cmdExecute.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        this._cmdExecute.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
        this._cmdExecute.UseVisualStyleBackColor = true;
        this._cmdExecute.Click += new System.EventHandler(delegate (object sender, EventArgs e) { try {
        this._pictureBox1.Enabled = true;
        this._pictureBox1.Visible = true;
        this._cmdExecute.Enabled = false;
        this._statusList.Items.Clear();
        _executor = new PipelineExecutor(_runspace, this, _tbScript.Text);
                _executor.OnDataReady += new PipelineExecutor.DataReadyDelegate(_executor_OnDataReady);
        _executor.OnDataEnd += new PipelineExecutor.DataEndDelegate(_executor_OnDataEnd);
        _executor.OnErrorReady += new PipelineExecutor.ErrorReadyDelegate(_executor_OnErrorReady);
        _executor.Start();
            } catch (Exception ex ){ MessageBoxEx.Show(this, string.Format(CMStrings.MessageExceptionRunningPowerShell, Environment.NewLine, ex.Message), CMStrings.TitleException, MessageBoxButtons.OK, MessageBoxIcon.Error);}});
        // 
        // _pictureBox1
        // 
        this._pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this._pictureBox1.BackColor = System.Drawing.Color.Transparent;
        this._pictureBox1.Image = ImageResources.GetBitmap02();
        this._pictureBox1.Location = new System.Drawing.Point(8, 550);
        this._pictureBox1.Name = "_pictureBox1";
        this._pictureBox1.Size = new System.Drawing.Size(220, 20);
        this._pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
        this._pictureBox1.TabIndex = 5;
        this._pictureBox1.TabStop = false;
        this._pictureBox1.Visible = false;
        // 
        // ScriptRunnerForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(880, 581);
        this.Controls.Add(this._pictureBox1);
        this.Controls.Add(this._chkWrap);
        this.Controls.Add(this._cmdClear);
        this.Controls.Add(this._cmdExecute);
        this.Controls.Add(this.splitContainer);
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.Name = "PowerShellForm";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = CMStrings.MigrationScriptReplacementVariablesFormTitle;
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PowerShellForm_FormClosing);
        this.Load += new System.EventHandler(this.PowerShellForm_Load);
        this.splitContainer.Panel1.ResumeLayout(false);
        this.splitContainer.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
        this.splitContainer.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this._pictureBox1)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion

}
