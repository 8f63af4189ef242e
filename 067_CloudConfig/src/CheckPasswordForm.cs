/*
 * Shows a modal credentials prompt that collects an email address and a password, checks the
 * address against a regular expression when OK is clicked, and publishes the accepted values
 * through properties for the caller to read after the dialog closes. Cancel clears
 * ProceedMigration and tells the user they can run it later.
 */
using System;
using System.Windows.Forms;

namespace CloudConfig
{
    public partial class CheckPasswordForm : Form
    {
        public CheckPasswordForm(string defaultEmail)
        {
            InitializeComponent();
            Font = System.Drawing.SystemFonts.MessageBoxFont;
            this.office365EmailTextBox.Text = defaultEmail;
        }

        public bool ProceedMigration { get; set; }

        public string Email { get; set; }

        public string Password { get; set; }

        private void OkButton_Click(object sender, EventArgs e)
        {
            var isEmail = System.Text.RegularExpressions.Regex.IsMatch(this.office365EmailTextBox.Text,
                @"^([a-zA-Z0-9'_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,})(\]?)$");

            if (!isEmail)
            {
                this.emailValidationLabel.Text = ResourceProvider.Get("CHECK_YOUR_EMAIL");
                // The Click handler runs after the button has set OK, so this overrides it and the
                // caller can tell a rejected address from an accepted one.
                this.DialogResult = DialogResult.Retry;
                return;
            }

            this.DialogResult = DialogResult.OK;
            this.emailValidationLabel.Text = "";
            // Email and Password are assigned only on this accepted path.
            ProceedMigration = true;
            Email = office365EmailTextBox.Text;
            Password = office365PasswordTextBox.Text;
            Close();
        }

        private void CheckPassoword_Load(object sender, EventArgs e)
        {
            office365PasswordTextBox.Focus();
            office365PasswordTextBox.PasswordChar = '*';
            enterCredentialsLabel.Text = ResourceProvider.Get("CHECK_YOUR_CREDENTIALS");
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            ProceedMigration = false;
            MessageBox.Show(ResourceProvider.Get("START_CLOUDCONFIG_RUN_LATER"),
                "Information",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            Close();
        }
    }
}
