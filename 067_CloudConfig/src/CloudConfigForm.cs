using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CloudConfig.Common.Models;
using CloudConfig.Loggers;
using CloudConfig.Migration;
using CloudConfig.Models;

namespace CloudConfig
{
    /// <summary>
    /// The main window: asks the web API whether this user's Outlook profile is to be switched,
    /// takes the new mailbox's credentials, builds the new profile and reports each step back.
    /// </summary>
    public class CloudConfigForm : Form
    {
        private const int OUTLOOK_CHECK_INTERVAL_MS = 5000;

        private readonly CloudConfigLogger _logger = new CloudConfigLogger("CloudConfigForm");
        private readonly ServiceController _serviceController = new ServiceController();
        private readonly ApplicationConfiguration _configuration = ApplicationConfiguration.GetConfiguration();
        private readonly Label _statusLabel = new Label { Dock = DockStyle.Top, Height = 24 };
        private readonly Label _messageLabel = new Label { Dock = DockStyle.Fill };
        private readonly ProgressBar _progressBar = new ProgressBar { Dock = DockStyle.Bottom, Maximum = 5 };
        private readonly Timer _outlookTimer = new Timer { Interval = OUTLOOK_CHECK_INTERVAL_MS };

        private string _defaultAccount;
        private CloudConfigAdministartionItemModel _settings;

        public CloudConfigForm()
        {
            Text = "OutlookConfig";
            Font = SystemFonts.MessageBoxFont;
            ClientSize = new Size(420, 160);
            Controls.Add(_messageLabel);
            Controls.Add(_statusLabel);
            Controls.Add(_progressBar);
            _outlookTimer.Tick += (sender, e) => MigrateWhenOutlookClosed();
            Shown += (sender, e) => CheckActions();
        }

        /// <summary>
        /// C1: a profile that was switched before, or a user with nothing to do, ends the program.
        /// </summary>
        private void CheckActions()
        {
            SetStatus(Statuses.CheckActions);
            if (RegistryController.MigrateOutlookProfileCompletedReadKey())
            {
                Finish(Statuses.MigrationCompleted, ResourceProvider.Get("MIGRATION_COMPLETED_MESSAGE"));
                return;
            }

            try
            {
                AccountMigrator.GetListOfAccountsAndDefaultAccount(out _defaultAccount);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Reading the default account failed");
            }

            if (string.IsNullOrEmpty(_defaultAccount))
            {
                Finish(Statuses.NoActions, ResourceProvider.Get("UNABLE_TO_GET_USER"));
                return;
            }

            _serviceController.SentActionAsync(ActionType.ApplicationRun, _defaultAccount);
            var result = _serviceController.CheckMigrateOutlookProfileFlagAsync(_defaultAccount);
            if (!result.Success)
            {
                _serviceController.SentActionAsync(ActionType.ApplicationError, _defaultAccount, result.Message);
                Finish(Statuses.NoActions, ResourceProvider.Get("UNABLE_TO_CONNECT_TO_SERVER_MESSAGE"));
                return;
            }

            _settings = result.Value;
            if (_settings == null || !_settings.EnabledCloudConfig || !_settings.Migrate)
            {
                Finish(Statuses.NoActions, ResourceProvider.Get("NO_ACTIONS_MESSAGE"));
                return;
            }

            SetStatus(Statuses.ReadyToMigrate);
            MigrateWhenOutlookClosed();
        }

        /// <summary>
        /// The profile is built only while Outlook is closed; until then the form waits and asks.
        /// </summary>
        private void MigrateWhenOutlookClosed()
        {
            if (Process.GetProcessesByName("OUTLOOK").Any())
            {
                _messageLabel.Text = ResourceProvider.Get("CLOSE_OUTLOOK_MESSAGE");
                _outlookTimer.Start();
                return;
            }

            _outlookTimer.Stop();
            Migrate();
        }

        /// <summary>
        /// C2 and C3: takes the credentials, runs the profile migrator and reports its outcome.
        /// </summary>
        private void Migrate()
        {
            var email = _defaultAccount;
            while (true)
            {
                var parameters = AskCredentials(email);
                if (!parameters.ProceedMigration)
                {
                    Close();
                    return;
                }

                email = parameters.Email;
                _serviceController.SentActionAsync(ActionType.MigrationRun, _defaultAccount);
                var migrator = AccountMigrator.GetProfileMigrator();
                _progressBar.Value = 0;
                migrator.Progress += (sender, e) => _progressBar.Value = Math.Min(_progressBar.Value + 1, _progressBar.Maximum);

                var status = migrator.MigrateOutlook(parameters.Email, parameters.Password, parameters.Domain, parameters.NewProfileName, parameters.OldEmail);
                _logger.Info("Profile migration ended as " + status);
                switch (status)
                {
                    case StatusOfMigration.MigrationCompleted:
                        RegistryController.MigrateOutlookProfileCompletedWritekey();
                        _serviceController.SentActionAsync(ActionType.MigrationCompleted, _defaultAccount);
                        Finish(Statuses.MigrationCompleted, ResourceProvider.Get("MIGRATION_COMPLETED_MESSAGE"));
                        return;
                    case StatusOfMigration.IncorrectCredentials:
                        _messageLabel.Text = ResourceProvider.Get("CHECK_YOUR_USERNAME_AND_PASSWORD");
                        continue;
                    case StatusOfMigration.UpdateOutlook:
                        _serviceController.SentActionAsync(ActionType.MigrationError, _defaultAccount, status.ToString());
                        Finish(Statuses.NoActions, ResourceProvider.Get("UPDATE_OUTLOOK") + Environment.NewLine + parameters.Office365UpdateForOffice2010Url);
                        return;
                    default:
                        Finish(Statuses.NoActions, ResourceProvider.Get("PROFILE_CREATION_FAILS_MESSAGE"));
                        return;
                }
            }
        }

        private OutlookProfileMigrateParameters AskCredentials(string email)
        {
            using (var checkPasswordForm = new CheckPasswordForm(email))
            {
                while (checkPasswordForm.ShowDialog(this) == DialogResult.Retry)
                {
                }

                var parameters = new OutlookProfileMigrateParameters
                {
                    OldEmail = _defaultAccount,
                    ProceedMigration = checkPasswordForm.ProceedMigration,
                    Email = checkPasswordForm.Email,
                    Password = checkPasswordForm.Password,
                    NewProfileName = AccountMigrator.GetNewProfileName(_configuration.ProfileName),
                    Office365UpdateForOffice2010Url = _settings.Office365UpdateForOffice2010Url
                };
                parameters.Domain = parameters.Email?.Split('@').ElementAtOrDefault(1);
                return parameters;
            }
        }

        private void SetStatus(Statuses status)
        {
            _statusLabel.Text = status.GetDescription();
            _logger.Debug("Status: " + status);
        }

        private void Finish(Statuses status, string message)
        {
            SetStatus(status);
            _messageLabel.Text = message;
            _logger.Info(message);
            BeginInvoke(new Action(Close));
        }
    }
}
