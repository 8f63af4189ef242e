using System;
using System.Drawing;
using System.Windows.Forms;
using mireza.Common;

namespace mireza
{
    /// <summary>
    /// About window of the console: product name, version and an optional extra line (the
    /// constructor's text; empty shows none).
    /// </summary>
    public class AboutBox : Form
    {
        private readonly Label _labelProduct = new Label();
        private readonly Label _labelVersion = new Label();
        private readonly Label _labelText = new Label();
        private readonly Button _buttonOk = new Button();

        public AboutBox(string text)
        {
            Text = "About";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(380, 150);

            _labelProduct.SetBounds(12, 12, 356, 20);
            _labelProduct.Font = new Font(Font, FontStyle.Bold);
            _labelProduct.Text = VersionHelper.GetZenroVoVersionName();

            _labelVersion.SetBounds(12, 40, 356, 20);
            _labelVersion.Text = "Version " + VersionHelper.GetAppVersion();

            _labelText.SetBounds(12, 68, 356, 36);
            _labelText.Text = text ?? string.Empty;

            _buttonOk.SetBounds(293, 115, 75, 23);
            _buttonOk.Text = "OK";
            _buttonOk.DialogResult = DialogResult.OK;
            AcceptButton = _buttonOk;
            CancelButton = _buttonOk;

            Controls.AddRange(new Control[] { _labelProduct, _labelVersion, _labelText, _buttonOk });
        }
    }
}
