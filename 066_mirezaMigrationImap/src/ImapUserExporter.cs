/*
 * Runs the IMAP export for one user and tests IMAP credentials. Process passes ExecuteProcess to
 * the base class's ExecuteAndTrack. ProcessAccount exports mail only for mailbox or unknown object
 * types with ProcessMail set, by opening a GenericImapExporter and letting it process the folders.
 * TestConnection picks admin or test credentials by authentication mode and runs that exporter's
 * connection test. Failed-item retry is reported as not supported, and the platform-migration
 * check does nothing.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.Core.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using NLog;
using mireza.Migration.Imap.EnvironmentScan;
using mireza.Migration.Imap.EnvironmentScan.Email;

namespace mireza.Migration.Imap
{
    public class ImapUserExporter : UserExporterBase
    {
        /// <summary>
        /// A static constructor can only assign static members, so this logger is set once, before
        /// any instance exists.
        /// </summary>
        static ImapUserExporter()
        {
            _logger = LogManager.GetLogger(nameof(ImapUserExporter));
        }

        public ImapUserExporter(Configuration configuration) : base(configuration)
        {
        }

        public override ResultStatus Process(UserConfiguration user)
        {
            return ExecuteAndTrack(ExecuteProcess, "", this, user);
        }

        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
            // Failed Email Retry
            ProcessFailedItemsNotSupported();
        }

        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
            // Not Supported for this type source product instance
        }

        protected override void ProcessAccount(UserStatistics statistics)
        {
            _logger.Info(@"Processing mail...");
            // Other object types are passed over without export or log.
            if (_user.ObjectType == UserType.Mailbox || _user.ObjectType == UserType.Unknown)
                ExportMailbox(_user, statistics);
        }

        /// <summary>
        /// Does nothing unless ProcessMail is set. The using block disposes the exporter once
        /// ProcessFolders returns or throws.
        /// </summary>
        internal void ExportMailbox(UserConfiguration user, UserStatistics stats)
        {
            // List Folders
            if (user.ProcessMail)
            {
                stats.UpdateStatus(@"Exporting Mail", MigrationState.InProgress);
                _logger.Info(@"Retrieving Folders");
                // Export Process
                using (var exporter = CreateExporter(_configuration, user, stats, _monitor))
                {
                    exporter.ProcessFolders();
                }
                _logger.Info("Email Export complete.");
            }
        }

        public List<string> TestConnection()
        {
            // Proxy and admin-credential modes log in as the admin account, so that account is
            // tested. Any other mode tests the dedicated test account from the configuration.
            var connectUser = !(_configuration.ImapAuthentication == ImapAuthentication.ProxyAuth ||
                                _configuration.ImapAuthentication == ImapAuthentication.AdminCredentials)
                ? new UserConfiguration(_configuration)
                {
                    ExportName = _configuration.ImapTestName,
                    Password = _configuration.ImapTestPassword
                }
                : new UserConfiguration(_configuration)
                {
                    ExportName = _configuration.ImapAdminName,
                    Password = _configuration.ImapAdminPassword
                };

            return TestAccount(_configuration, connectUser);
        }

        private List<string> TestAccount(Configuration configuration, UserConfiguration user)
        {
            try
            {
                // Statistics and monitor are passed as null for a connection test.
                using (var exporter = CreateExporter(configuration, user, null, null))
                {
                    return exporter.TestConnection();
                }
            }
            catch (Exception e)
            {
                // An error mentioning "same email address" becomes an ImapExporterException with a
                // clearer message, without the original as inner exception. Anything else is
                // rethrown with throw; so its stack trace is kept.
                if (e.Message != null && e.Message.Contains("same email address"))
                {
                    throw new ImapExporterException("IMAP Subscription does not allow multiple project.");
                }

                throw;
            }
        }

        /// <summary>
        /// Always a GenericImapExporter, whatever the configuration says.
        /// </summary>
        private ImapBaseExporter CreateExporter(Configuration configuration, UserConfiguration user, UserStatistics stats, IImportMonitor monitor)
        {
            var exporter = new GenericImapExporter(configuration, user, stats, monitor);
            return exporter;
        }
    }
}
