/*
 * Lets the user pick a log category and a target file, then downloads that log from the named
 * server into the file. The click handler opens the file, disables the button and shows the
 * loading image. It then starts DownloadLogAsync and passes the file stream to an ExportContext,
 * whose OnDownloadCompleted continuation reports the outcome. That continuation runs off the UI
 * thread, so it reaches controls and message boxes through Form.Invoke. On both success and
 * failure it also closes the file and restores the controls.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using mireza.Common;
using NLog;
using PoweredBy.MigrationInterface;

public sealed class LogExportForm : MaterialSkin.Controls.MaterialForm
{
	private readonly string serverName;

	private readonly string sourceName;

	private System.ComponentModel.IContainer components;

	private ComboBox logTypeComboBox;

	private PictureBox loadingPictureBox;

	private Button downloadButton;

	private static readonly Logger Logger = LogManager.GetLogger(StringDecoder.alt(-1609027528));

	public LogExportForm(string serverName)
	{
		InitializeComponent();
		this.serverName = serverName;
		this.sourceName = StringDecoder.alt(-1609027528);
		this.logTypeComboBox.Items.Add(new LogTypeItem(StringDecoder.alt(-1608995762), LogType.Exceptions));
		this.logTypeComboBox.Items.Add(new LogTypeItem(StringDecoder.alt(-1608995784), LogType.Console));
		this.logTypeComboBox.Items.Add(new LogTypeItem(StringDecoder.alt(-1608995794), LogType.Audit));
		// Selecting the first item here means SelectedItem is not null when the click handler
		// casts it to LogTypeItem.
		this.logTypeComboBox.SelectedIndex = 0;
	}

	private void DownloadButton_Click(object sender, EventArgs e)
	{
		SaveFileDialog saveFileDialog = new SaveFileDialog();
		saveFileDialog.FileName = string.Format(StringDecoder.alt(-1608995839), this.serverName, DateTime.Now);
		if (saveFileDialog.ShowDialog() == DialogResult.OK)
		{
			ExportContext context = new ExportContext();
			context.Form = this;
			this.loadingPictureBox.Visible = true;
			this.loadingPictureBox.Enabled = true;
			this.downloadButton.Enabled = false;
			try
			{
				// FileMode.Create truncates an existing file the user chose to overwrite, and the
				// 2 MiB buffer with asynchronous sequential writes suits one streamed copy.
				context.OutputStream = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None, 2097152, FileOptions.SequentialScan | FileOptions.Asynchronous);
			}
			catch (Exception ex)
			{
				LogExportForm.Logger.Error<Exception>(ex);
				// No download starts when the file cannot be opened, so the controls are restored
				// here rather than by the continuation.
				this.ResetControls();
				MessageBoxEx.Show(this, string.Format(ImageResources.GetString02(), ex.Message), StringDecoder.alt(-1609027528), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			LogTypeItem item = (LogTypeItem)this.logTypeComboBox.SelectedItem;
			// The task is not awaited: ContinueWith runs OnDownloadCompleted whether the copy
			// succeeds or faults, normally on a thread-pool thread.
			this.DownloadLogAsync(context.OutputStream, item.GetLogType()).ContinueWith(context.OnDownloadCompleted);
		}
	}

	/// <summary>
	/// Copies the server's response into destination and disposes only the response stream, leaving
	/// destination open for ExportContext to close.
	/// </summary>
	private async Task DownloadLogAsync(Stream destination, LogType logType)
	{
		using (Stream stream = await new LogsServiceClient(StringDecoder.alt(-1608995731), this.serverName).DownloadAsync(logType, this.sourceName, customerId: default(Guid)))
		{
			await stream.CopyToAsync(destination);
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
		System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(LogExportForm));
		this.logTypeComboBox = new System.Windows.Forms.ComboBox();
		this.loadingPictureBox = new System.Windows.Forms.PictureBox();
		this.downloadButton = new System.Windows.Forms.Button();
		((System.ComponentModel.ISupportInitialize)(this.loadingPictureBox)).BeginInit();
		base.SuspendLayout();
		this.downloadButton.Location = new System.Drawing.Point(158, 76);
		this.downloadButton.Name = StringDecoder.alt(-1608997925);
		this.downloadButton.Size = new System.Drawing.Size(75, 23);
		this.downloadButton.TabIndex = 0;
		this.downloadButton.Text = StringDecoder.alt(-1608997944);
		this.downloadButton.UseVisualStyleBackColor = true;
		this.downloadButton.Click += new System.EventHandler(this.DownloadButton_Click);
		this.logTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.logTypeComboBox.FormattingEnabled = true;
		this.logTypeComboBox.Location = new System.Drawing.Point(13, 78);
		this.logTypeComboBox.Name = StringDecoder.alt(-1608997962);
		this.logTypeComboBox.Size = new System.Drawing.Size(139, 21);
		this.logTypeComboBox.TabIndex = 1;
		this.loadingPictureBox.Anchor = (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom);

		this.loadingPictureBox.BackColor = System.Drawing.Color.Transparent;
		this.loadingPictureBox.Enabled = false;
		this.loadingPictureBox.Image = ImageResources.GetBitmap02();
		this.loadingPictureBox.Location = new System.Drawing.Point(13, 113);
		this.loadingPictureBox.Name = StringDecoder.alt(-1608997979);
		this.loadingPictureBox.Size = new System.Drawing.Size(220, 20);
		this.loadingPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
		this.loadingPictureBox.TabIndex = 43;
		this.loadingPictureBox.TabStop = false;
		this.loadingPictureBox.Visible = false;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(247, 145);
		base.Controls.Add(this.loadingPictureBox);
		base.Controls.Add(this.logTypeComboBox);
		base.Controls.Add(this.downloadButton);
		base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject(StringDecoder.alt(-1608995668));
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = StringDecoder.alt(-1608997996);
		this.Sizable = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = StringDecoder.alt(-1608998005);
		((System.ComponentModel.ISupportInitialize)(this.loadingPictureBox)).EndInit();
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	private void ShowSuccessMessage()
	{
		MessageBoxEx.Show(this, StringDecoder.alt(-1608998017), StringDecoder.alt(-1609027528), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
	}

	private void ResetControls()
	{
		this.downloadButton.Enabled = true;
		this.loadingPictureBox.Enabled = false;
		this.loadingPictureBox.Visible = false;
	}

	/// <summary>
	/// ComboBox displays each item through ToString, so the display text becomes the visible label
	/// while the LogType travels with it.
	/// </summary>
	private sealed class LogTypeItem
	{
		private string displayText;

		private LogType logType;

		public LogTypeItem(string displayText, LogType logType)
		{
			this.SetDisplayText(displayText);
			this.SetLogType(logType);
		}

		public string GetDisplayText()
		{
			return this.displayText;
		}

		public void SetDisplayText(string value)
		{
			this.displayText = value;
		}

		public LogType GetLogType()
		{
			return this.logType;
		}

		public void SetLogType(LogType value)
		{
			this.logType = value;
		}

		public override string ToString()
		{
			return this.GetDisplayText();
		}
	}

	private sealed class ExportContext
	{
		public Stream OutputStream;

		public LogExportForm Form;

		internal void OnDownloadCompleted(Task task)
		{
			ErrorContext errorContext = new ErrorContext();
			errorContext.Context = this;
			errorContext.DownloadTask = task;
			if (errorContext.DownloadTask.IsFaulted)
			{
				// Task.Exception is an AggregateException, so its inner exception holds the actual
				// failure that is logged and shown.
				LogExportForm.Logger.Error<Exception>(errorContext.DownloadTask.Exception.InnerException);
				this.Form.Invoke(new MethodInvoker(errorContext.ShowErrorMessage));
			}
			else
			{
				this.Form.Invoke((MethodInvoker)delegate
				{
					MessageBoxEx.Show(this.Form, StringDecoder.alt(-1608998017), StringDecoder.alt(-1609027528), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				});
			}
			// Invoke waits for the message box to be dismissed, so the file stays open until the
			// user answers it.
			this.OutputStream.Dispose();
			this.Form.Invoke((MethodInvoker)delegate
			{
				this.Form.downloadButton.Enabled = true;
				this.Form.loadingPictureBox.Enabled = false;
				this.Form.loadingPictureBox.Visible = false;
			});
		}
	}

	/// <summary>
	/// Bundles the finished task with its export context, so that ShowErrorMessage can be handed to
	/// Invoke as a parameterless MethodInvoker.
	/// </summary>
	private sealed class ErrorContext
	{
		public Task DownloadTask;

		public ExportContext Context;

		internal void ShowErrorMessage()
		{
			MessageBoxEx.Show(this.Context.Form, string.Format(ImageResources.GetString02(), this.DownloadTask.Exception.InnerException.Message), StringDecoder.alt(-1609027528), MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
	}
}
