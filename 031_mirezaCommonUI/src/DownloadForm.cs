using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using MaterialSkin.Controls;

namespace mireza.Common.UI
{
    /// <summary>
    /// Downloads one file to a chosen path while showing its progress, and closes when done.
    /// Cancel stops the download and removes the partly written file. The dialog result is OK
    /// after a complete download, Cancel after a cancel, Abort after a failure (whose message is
    /// shown first).
    /// </summary>
    public class DownloadForm : MaterialForm
    {
        private readonly string _url;
        private readonly string _fileName;
        private readonly WebClient _client = new WebClient();
        private readonly ProgressBar _progressBar;
        private readonly Label _labelStatus;
        private readonly Button _buttonCancel;

        public DownloadForm(string url, string fileName)
        {
            _url = url;
            _fileName = fileName;

            Text = "Download";
            Sizable = false;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 130);

            _labelStatus = new Label { Location = new Point(12, 20), Size = new Size(396, 20), Text = Path.GetFileName(fileName) };
            _progressBar = new ProgressBar { Location = new Point(12, 48), Size = new Size(396, 20), Minimum = 0, Maximum = 100 };
            _buttonCancel = new Button { Location = new Point(333, 90), Size = new Size(75, 25), Text = "Cancel" };
            _buttonCancel.Click += (s, e) => _client.CancelAsync();
            Controls.AddRange(new Control[] { _labelStatus, _progressBar, _buttonCancel });

            _client.DownloadProgressChanged += OnProgressChanged;
            _client.DownloadFileCompleted += OnCompleted;
        }

        public string Url => _url;

        public string FileName => _fileName;

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            try
            {
                _client.DownloadFileAsync(new Uri(_url), _fileName);
            }
            catch (Exception ex) when (ex is UriFormatException || ex is ArgumentException || ex is WebException)
            {
                Fail(ex);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (_client.IsBusy)
            {
                _client.CancelAsync();
            }

            base.OnFormClosing(e);
        }

        private void OnProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            _progressBar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
            _labelStatus.Text = $"{Path.GetFileName(_fileName)}: {e.BytesReceived / 1024:N0} KB";
        }

        private void OnCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                DeletePartialFile();
                DialogResult = DialogResult.Cancel;
            }
            else if (e.Error != null)
            {
                DeletePartialFile();
                Fail(e.Error);
                return;
            }
            else
            {
                DialogResult = DialogResult.OK;
            }

            Close();
        }

        private void Fail(Exception ex)
        {
            MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            DialogResult = DialogResult.Abort;
            Close();
        }

        private void DeletePartialFile()
        {
            try
            {
                if (File.Exists(_fileName))
                {
                    File.Delete(_fileName);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _client.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
