/*
 * Exports one user's mailbox from an IMAP source, using the exporter class that matches the
 * configured platform. Process wraps the whole run in ImapPolicyHelper's retry policy.
 * ProcessAccount sends accounts and public folders to ProcessUserMail, which checks credentials
 * for consumer platforms and GWS, then lets the chosen exporter process all folders and disposes
 * it. TestConnection builds a user from admin, test or consumer credentials in configuration and
 * runs that exporter's own connection test.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Imap.Policies;
using mireza.Common;
using mireza.Migration.Core;
using NLog;
using System;
using System.Collections.Generic;
using mireza.Migration.Google;

namespace mireza.Migration.Imap
{
    public class ImapUserExporter : UserExporterBase
    {
        #region Constructor
        static ImapUserExporter()
        {
            // Assigns the inherited static _logger so that log lines from this exporter carry its
            // name.
            _logger = LogManager.GetLogger(nameof(ImapUserExporter));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="configuration"></param>
        public ImapUserExporter(Configuration configuration) : base(configuration)
        {
        }
        #endregion

        #region Process User
        // Process a user mailbox
        public override ResultStatus Process(UserConfiguration user)
        {
            // The inner fallback turns any exception from InternalProcessUser into
            // default(ResultStatus). The outer policy retries a null result up to three times,
            // waiting 100, 200 and 300 ms. The context tags log lines with ExportName as the user
            // and ImportName as the operation key.
            return ImapPolicyHelper.Retry<ResultStatus>().Execute(operationContext =>
                InternalProcessUser(user)
                , ImapPolicyHelper.CreateContext(user.ExportName, user.ImportName));
        }

        /// <summary>
        /// Overridden with an empty body, so nothing is checked here before an IMAP user is
        /// processed.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
        }

        protected override void ProcessAccount(UserStatistics statistics)
        {
            _logger.Info("Autodiscovery...");

            // Any other object type is skipped, with nothing logged beyond the Autodiscovery line.
            if ((_user.ObjectType == UserType.Account) || (_user.ObjectType == UserType.PublicFolder))
                ProcessUserMail(_user, statistics);
        }

        internal void ProcessUserMail(UserConfiguration user, UserStatistics statistics)
        {
            // Users with ProcessMail turned off return without touching their status or opening a
            // connection.
            if (user.ProcessMail)
            {
                statistics.UpdateStatus(StateEmail, MigrationState.InProgress);

                _logger.Info("Processing messages");

                // Only GWS and the consumer platforms are checked for per-user credentials.
                // GenericImap can log in with admin credentials, so it is not checked here.
                switch (_configuration.MigrationPlatform)
                {
                    case MigrationPlatformExport.GWS:
                    case MigrationPlatformExport.OutlookImap:
                    case MigrationPlatformExport.YahooImap:
                        // ExportName, ImportName and Password must all be non-empty; if any one is
                        // empty, the user stops before a connection is tried.
                        if (string.IsNullOrEmpty(user.ExportName) || string.IsNullOrEmpty(user.ImportName) || string.IsNullOrEmpty(user.Password))
                            throw new ImapExporterException($"Username or password is empty.  Please check if the export_name, import_name and password in the users.csv is correct for consummer migration.  Or the export_name/export_password in the config.ini is empty");
                        break;
                }

                // The using block disposes the exporter even when ProcessFolders throws.
                using (var mailbox = GetExportService(_configuration, user, statistics, _monitor))
                {
                    mailbox.ProcessFolders();
                }

                _logger.Info("Mailbox(es) done");
            }
        }
        #endregion

        #region Test Connection
        public List<string> TestConnection()
        {
            UserConfiguration userConfiguration = null;
            switch (_configuration.MigrationPlatform)
            {
                // This when case has to come before the plain GenericImap case. PlainText and
                // Delegated log in as the admin, so the test uses admin credentials, while other
                // modes use the dedicated test account.
                case MigrationPlatformExport.GenericImap when _configuration.ImapAuthentication == ImapAuthentication.PlainText || _configuration.ImapAuthentication == ImapAuthentication.Delegated:
                    userConfiguration = new UserConfiguration(_configuration)
                    {
                        ExportName = _configuration.ImapAdminName,
                        Password = _configuration.ImapAdminPassword
                    };
                    break;

                case MigrationPlatformExport.GenericImap:
                    userConfiguration = new UserConfiguration(_configuration)
                    {
                        ExportName = _configuration.ImapTestName,
                        Password = _configuration.ImapTestPassword
                    };
                    break;

                case MigrationPlatformExport.OutlookImap:
                    userConfiguration = new UserConfiguration(_configuration)
                    {
                        ExportName = _configuration.ConsumerOutlookName,
                        Password = _configuration.ConsumerOutlookPassword
                    };
                    break;

                case MigrationPlatformExport.YahooImap:
                    userConfiguration = new UserConfiguration(_configuration)
                    {
                        ExportName = _configuration.ConsumerYahooName,
                        Password = _configuration.ConsumerYahooPassword
                    };
                    break;
            }

            return InternalTestConnection(_configuration, userConfiguration);
        }

        private List<string> InternalTestConnection(Configuration configuration, UserConfiguration user)
        {
            try
            {
                // No statistics or monitor are passed, and the exporter is disposed once the test
                // returns.
                using (var mailbox = GetExportService(configuration, user, null, null))
                {
                    return mailbox.TestConnection();
                }
            }
            catch (Exception ex)
            {
                // A message containing "No digit" is replaced by a hint about the credentials and
                // the "@" in the admin name, and the original exception is not attached. Any other
                // exception is rethrown with throw;, which keeps its stack trace.
                if (ex.Message != null && ex.Message.Contains("No digit"))
                {
                    throw new Exception(
                        "Please check if your username and password are correct. Administrator name must contain “@”. Try again.");
                }

                throw;
            }
        }
        #endregion


        #region Email Factory
        /// <summary>
        /// Gets the service for processing mail.
        /// </summary>
        /// <returns></returns>
        private ImapBaseExporter GetExportService(Configuration configuration, UserConfiguration user, UserStatistics statistics, IImportMonitor monitor)
        {
            // The exporter class is chosen by the platform in this instance's _configuration,
            // while the configuration argument only goes to the constructor. Any other platform
            // returns null.
            ImapBaseExporter mailbox = null;

            switch (_configuration.MigrationPlatform)
            {
                case MigrationPlatformExport.GenericImap:
                    mailbox = new GenericImapExporter(configuration, user, statistics, monitor);
                    break;
                case MigrationPlatformExport.GWS:
                    mailbox = new Google.GMailImapExporter(configuration, user, statistics, monitor);
                    break;
                case MigrationPlatformExport.OutlookImap:
                    mailbox = new OutlookImapExporter(configuration, user, statistics, monitor);
                    break;
                case MigrationPlatformExport.YahooImap:
                    mailbox = new YahooImapExporter(configuration, user, statistics, monitor);
                    break;
                default:
                    // Skip Checking. Object is null.            
                    break;
            }

            return mailbox;
        }
        #endregion
    }


}
