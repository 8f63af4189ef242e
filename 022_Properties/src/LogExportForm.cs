/*
 * A small dialog that saves logs from one machine into a file the user picks, filtered by the log
 * category chosen in a drop-down. Clicking the button opens a save dialog and creates the file
 * stream, then switches the form to a busy state and starts an asynchronous gRPC download that is
 * not awaited. A continuation reports success or failure through Invoke, disposes the stream and
 * restores the controls. ExportContext carries the stream and form into that continuation, and
 * ErrorHandler carries the faulted task to the UI thread.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using mireza.Common;
using NLog;
using PoweredBy.MigrationInterface;

public sealed class LogExportForm : MaterialSkin.Controls.MaterialForm
{
  private readonly string machineName;
  /// <summary>
  /// Used both as a file-name format argument and as the ApplicationName of the download request.
  /// </summary>
  private readonly string migrationName;
  private System.Windows.Forms.ComboBox logLevelsList;
  private System.Windows.Forms.PictureBox progress;
  private System.Windows.Forms.Button btnDownload;
  private System.ComponentModel.IContainer components = null;

  public LogExportForm(string machineName)
  {
    // This must run first because it creates logLevelsList, which the following lines fill.
    InitializeComponent();
    this.machineName = machineName;
    this.migrationName = "Value22Of2";
    this.logLevelsList.Items.Add(item: new LogExportForm.LogTypeItem(toShow: "K7LodZw7r", value: LogType.All));
    this.logLevelsList.Items.Add(item: new LogExportForm.LogTypeItem(toShow: "Value22Of4", value: LogType.Service));
    this.logLevelsList.Items.Add(item: new LogExportForm.LogTypeItem(toShow: "Value24Of0", value: LogType.Migration));
    // Preselecting the first entry, the LogType.All item, means SelectedItem is set when
    // DownloadLogs casts it.
    this.logLevelsList.SelectedIndex = 0;
  }

  private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("Value22Of2");

  private void DownloadLogs(object sender, EventArgs e)
  {
    SaveFileDialog saveFileDialog1 = new SaveFileDialog();
    saveFileDialog1.FileName = string. Format(format: "Value8Of8", arg0: this.migrationName, arg1: DateTime.Now);
    // Cancelling the dialog leaves the form untouched.
    if (saveFileDialog1.ShowDialog() == DialogResult.OK)
    { 
      LogExportForm.ExportContext context = new LogExportForm.ExportContext();
      context.Owner = this;
      // The form enters a busy state here, and both the catch below and OnDownloadCompleted undo
      // it through ResetControls.
      this.progress.Visible = true;
      this.progress.Enabled = true;
      this.btnDownload.Enabled = false;
      try
      {
        // The stream uses a 2097152-byte (2 × 1024 × 1024) buffer and asynchronous I/O.
        // FileMode.Create truncates an existing file, and FileShare.None locks the file until the
        // stream is disposed.
        context.OutputStream = new System.IO.FileStream(path: saveFileDialog1.FileName, mode: FileMode.Create, access: FileAccess.Write, share: FileShare.None, bufferSize: 2097152, options: System.IO.FileOptions.Asynchronous | System.IO.FileOptions.SequentialScan);
      }
      catch (Exception ex)
      {
        // If the file cannot be opened, the error is logged, the controls are reset, a message is
        // shown, and the method returns before any download starts.
        LogExportForm._logger.Error<Exception>(ex);
        this.ResetControls();
        MessageBoxEx.Show(owner: (IWin32Window) this, text: "Value8Of13" + ex.Message, caption: "Value22Of2", buttons: MessageBoxButtons.OK, icon: MessageBoxIcon.Hand);
        return;
      }
      LogExportForm.LogTypeItem myComboItem = (LogExportForm.LogTypeItem) this.logLevelsList.SelectedItem;
      // The task is not awaited, so the click handler returns at once and the form stays
      // responsive during the download.
      System.Threading.Tasks.Task task = this.DownloadLogsToFile(file: context.OutputStream, logType: myComboItem.GetLogType());
      // No continuation options are given, so OnDownloadCompleted runs whether the task succeeds
      // or faults.
      task.ContinueWith(continuationAction: new Action<System.Threading.Tasks.Task>(context.OnDownloadCompleted));
    }
  }

  /// <summary>
  /// Because the method is async, any exception from building the client or from DownloadAsync
  /// surfaces as a faulted task instead of being thrown to DownloadLogs.
  /// </summary>
  private async System.Threading.Tasks.Task DownloadLogsToFile(Stream file, LogType logType)
  {
    // The worker's migration service serves its logs over gRPC (its results-and-logs service, the
    // one that hands on to its ILogsService), which writes them into the file.
    await new MelveVia.Grpc.Clients.GrpcClientsFactory().BuildResultsLogsServiceClient(machineName: this.machineName)
      .DownloadAsync(parameters: new MelveVia.Grpc.Common.Models.GetLogsParameters { LogType = logType, ApplicationName = this.migrationName, Stream = file });
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing && this.components != null)
    {
      this.components.Dispose();
    }
    base.Dispose(disposing: disposing);
  }

  private void InitializeComponent()
  {
    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogExportForm));
    this.btnDownload = new System.Windows.Forms.Button();
    this.logLevelsList = new System.Windows.Forms.ComboBox();
    this.progress = new System.Windows.Forms.PictureBox();
    ((System.ComponentModel.ISupportInitialize) this.progress).BeginInit();
    this.SuspendLayout();
    this.btnDownload.Location = new System.Drawing.Point(158, 76);
    this.btnDownload.Name = "NNwEgGaNM";
    this.btnDownload.Size = new System.Drawing.Size(75, 23);
    this.btnDownload.TabIndex = 0;
    this.btnDownload.Text = "O8ZskDLqwOn7bkN097qt3a6uz5FRU3APnzCbY8N9RXyQkdnNl7O2jGqpY6JLEoPOKUyV5ETUg";
    this.btnDownload.UseVisualStyleBackColor = true;
    btnDownload.Click += (this.DownloadLogs);
    this.logLevelsList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
    this.logLevelsList.FormattingEnabled = true;
    this.logLevelsList.Location = new System.Drawing.Point(13, 78);
    this.logLevelsList.Name = ".T1_qHk4tAqUUpXxxphL7cizOj4gXHVc32KFUqBMErBKN3Fzug_0341F5B6";
    this.logLevelsList.Size = new System.Drawing.Size(139, 21);
    this.logLevelsList.TabIndex = 1;
    this.progress.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
    this.progress.BackColor = System.Drawing.Color.Transparent;
    this.progress.Enabled = false;
    this.progress.Image = ((System.Drawing.Image) Icons.GetProgressImage());
    this.progress.Location = new System.Drawing.Point(13, 113);
    this.progress.Name = "vASjsR8XaSCqyaR5pf7bZL0tH6gZIPqKrYnF6_nYVUYNVkYHhvKOeDjT_E8uezrLjaLM3";
    this.progress.Size = new System.Drawing.Size(220, 20);
    this.progress.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
    this.progress.TabIndex = 43;
    this.progress.TabStop = false;
    this.progress.Visible = false;
    this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.ClientSize = new System.Drawing.Size(247, 145);
    this.Controls.Add((System.Windows.Forms.Control)this.progress);
    this.Controls.Add((System.Windows.Forms.Control)this.logLevelsList);
    this.Controls.Add((System.Windows.Forms.Control)this.btnDownload);
    this.Icon = ((System.Drawing.Icon) resources.GetObject("Value8Of4"));
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    this.Name = "1yRTiYjVnzqxefO7hz5QfsDs8PMquTmyBau0fX1uO6USj_YdzWQBfeiASENpTAZlKqBdDtapY";
    this.Sizable = false;
    this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
    this.Text = "Value1Of0";
    ((System.ComponentModel.ISupportInitialize) this.progress).EndInit();
    this.ResumeLayout(false);
    this.PerformLayout();
  }

  /// <summary>
  /// Called only through Invoke from the continuation, so the message box has this form as its
  /// owner on the UI thread.
  /// </summary>
  private void ShowCompleted()
  {
    MessageBoxEx.Show(owner: (IWin32Window) this, text: "array1w44PGqgt2W1Mt1epdPO2GdoPYQX5mHsEcrAEBMuC2TY6wZDawEho3BCegQkhzITVrWQTgg1", caption: "Value22Of2", buttons: MessageBoxButtons.OK, icon: MessageBoxIcon.Asterisk);
  }

  private void ResetControls()
  {
    this.btnDownload.Enabled = true;
    this.progress.Enabled = false;
    this.progress.Visible = false;
  }

  private sealed class ExportContext
  {
    public Stream OutputStream;
    public LogExportForm Owner;

    internal void OnDownloadCompleted(System.Threading.Tasks.Task task)
    {
      // task.Exception is an AggregateException, and only its InnerException is logged and shown.
      if (task.IsFaulted)
      {
        LogExportForm._logger.Error<Exception>(task.Exception.InnerException);
        LogExportForm.ErrorHandler errorHandler = new LogExportForm.ErrorHandler();
        errorHandler.Task = task;
        errorHandler.Context = this;
        // Invoke waits for the UI thread, so the error box is closed before the stream is disposed
        // and the controls are reset.
        this.Owner.Invoke(method: new Action(errorHandler.ShowError));
      }
      else
        this.Owner.Invoke(method: new Action(this.Owner.ShowCompleted));
      // The stream is disposed after either outcome, which flushes buffered data and releases the
      // file lock.
      this.OutputStream.Dispose();
      this.Owner.Invoke(method: new Action(this.Owner.ResetControls));
    }
  }

  /// <summary>
  /// The combo box displays ToString(), so the item shows its text, and DownloadLogs reads back the
  /// LogType.
  /// </summary>
  private sealed class LogTypeItem
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string text;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private LogType logType;

    public LogTypeItem(string toShow, LogType value)
    {
      this.SetText(toShow);
      this.SetLogType(value);
    }

    public string GetText() => this.text;

    public void SetText(string value) => this.text = value;

    public LogType GetLogType() => this.logType;

    public void SetLogType(LogType value) => this.logType = value;

    public override string ToString() => this.GetText();
  }

  private sealed class ErrorHandler
  {
    public System.Threading.Tasks.Task Task;
    public LogExportForm.ExportContext Context;

    /// <summary>
    /// This reads Task.Exception, so it is only meaningful for the faulted task that
    /// OnDownloadCompleted assigns.
    /// </summary>
    internal void ShowError()
    {
      MessageBoxEx.Show(owner: (IWin32Window) this.Context.Owner, text: "Value8Of13" + this.Task.Exception.InnerException.Message, caption: "Value22Of2", buttons: MessageBoxButtons.OK, icon: MessageBoxIcon.Hand);
    }
  }
}
