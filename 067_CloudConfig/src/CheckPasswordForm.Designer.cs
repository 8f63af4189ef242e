namespace CloudConfig
{
    partial class CheckPasswordForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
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
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CheckPasswordForm));
            this.cancelButton = new System.Windows.Forms.Button();
            this.enterCredentialsLabel = new System.Windows.Forms.Label();
            this.Label2 = new System.Windows.Forms.Label();
            this.emailLabel = new System.Windows.Forms.Label();
            this.office365PasswordTextBox = new System.Windows.Forms.TextBox();
            this.office365EmailTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.emailValidationLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(206, 139);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 26);
            this.cancelButton.TabIndex = 22;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // enterCredentialsLabel
            // 
            this.enterCredentialsLabel.Location = new System.Drawing.Point(10, 9);
            this.enterCredentialsLabel.Name = "enterCredentialsLabel";
            this.enterCredentialsLabel.Size = new System.Drawing.Size(352, 50);
            this.enterCredentialsLabel.TabIndex = 21;
            this.enterCredentialsLabel.Text = "Enter credentials";
            // 
            // Label2
            // 
            this.Label2.AutoSize = true;
            this.Label2.Location = new System.Drawing.Point(15, 98);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(53, 13);
            this.Label2.TabIndex = 20;
            this.Label2.Text = "Password";
            // 
            // emailLabel
            // 
            this.emailLabel.AutoSize = true;
            this.emailLabel.Location = new System.Drawing.Point(15, 59);
            this.emailLabel.Name = "emailLabel";
            this.emailLabel.Size = new System.Drawing.Size(72, 13);
            this.emailLabel.TabIndex = 19;
            this.emailLabel.Text = "Email address";
            // 
            // office365PasswordTextBox
            // 
            this.office365PasswordTextBox.Location = new System.Drawing.Point(110, 96);
            this.office365PasswordTextBox.Name = "office365PasswordTextBox";
            this.office365PasswordTextBox.PasswordChar = '*';
            this.office365PasswordTextBox.Size = new System.Drawing.Size(250, 20);
            this.office365PasswordTextBox.TabIndex = 18;
            // 
            // office365EmailTextBox
            // 
            this.office365EmailTextBox.Location = new System.Drawing.Point(110, 59);
            this.office365EmailTextBox.Name = "office365EmailTextBox";
            this.office365EmailTextBox.Size = new System.Drawing.Size(250, 20);
            this.office365EmailTextBox.TabIndex = 17;
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(287, 139);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 26);
            this.okButton.TabIndex = 16;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // emailValidationLabel
            // 
            this.emailValidationLabel.AutoSize = true;
            this.emailValidationLabel.ForeColor = System.Drawing.Color.Maroon;
            this.emailValidationLabel.Location = new System.Drawing.Point(110, 80);
            this.emailValidationLabel.Name = "emailValidationLabel";
            this.emailValidationLabel.Size = new System.Drawing.Size(0, 13);
            this.emailValidationLabel.TabIndex = 23;
            // 
            // CheckPasswordForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(371, 175);
            this.Controls.Add(this.emailValidationLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.enterCredentialsLabel);
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.emailLabel);
            this.Controls.Add(this.office365PasswordTextBox);
            this.Controls.Add(this.office365EmailTextBox);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CheckPasswordForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "OutlookConfig";
            this.Load += new System.EventHandler(this.CheckPassoword_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        internal System.Windows.Forms.Button cancelButton;
        internal System.Windows.Forms.Label enterCredentialsLabel;
        internal System.Windows.Forms.Label Label2;
        internal System.Windows.Forms.Label emailLabel;
        internal System.Windows.Forms.TextBox office365PasswordTextBox;
        internal System.Windows.Forms.TextBox office365EmailTextBox;
        internal System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Label emailValidationLabel;
    }
}
