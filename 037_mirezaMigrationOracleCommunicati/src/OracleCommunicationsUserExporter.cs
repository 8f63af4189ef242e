/*
 * Runs one user's migration by exporting address books, calendars and mail in that order, and
 * offers connection tests for the same three services. ProcessAccount is the per-account step of
 * the base class; each export step checks its own per-user flag, sets the migration phase, checks
 * credentials and runs a dedicated exporter, with mail going through the generic IMAP exporter.
 * TestConnection builds exporters without user data and merges what the address book, calendar and
 * mail tests return. Retrying failed items is reported as not supported, and the platform
 * migration check does nothing.
 */
namespace mireza.Migration.Oracle.Communications
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using MelveVia.Grpc.Common.Models.Enums;

    using mireza.Common;
    using mireza.Migration.Core;
    using mireza.Migration.Core.Interfaces;
    using mireza.Migration.Imap;

    using NLog;

    public class OracleCommunicationsUserExporter : UserExporterBase
    {
        static OracleCommunicationsUserExporter()
        {
            // The logger field belongs to UserExporterBase and is static, so this assignment, made
            // once before the type is first used, sets the logger that base code reads as well.
            UserExporterBase._logger = LogManager.GetLogger("MireZa.OracleCommunicationsExporter");
        }

        public OracleCommunicationsUserExporter(Configuration configuration)
            : base(configuration)
        {
        }

        public override ResultStatus Process(UserConfiguration user)
        {
            return base.Process(user);
        }

        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
            // This feature is not yet supported for OC:
            this.ProcessFailedItemsNotSupported();
        }

        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
        }

        protected override void ProcessAccount(UserStatistics statistics)
        {
            _logger.Info("Starting Oracle Communications migration import.");

            // Only run oc migration exporter if the user type is MAIL (0) or shared mailbox (4)
            if (this._user.ObjectType == UserType.Mail || this._user.ObjectType == UserType.SharedMailbox)
            {
                // The phases run in sequence with no catch here, so an exception from one, such as
                // a failed credential check, ends the account and the later phases are skipped.
                this.ExportContacts(statistics);
                this.ExportCalendars(statistics);
                this.ExportMail(statistics);
            }
        }

        internal void ExportContacts(UserStatistics statistics)
        {
            if (this._user.ProcessContacts)
            {
                statistics.UpdateStatus(MigrationPhaseEnum.ExportContacts, MigrationState.InProgress);
                _logger.Info("Start exporting Oracle COmmunication's address books.");
                // Credentials are checked only when the phase is enabled, right before the
                // exporter is built: export name, import name and password, in that order.
                this.CheckCredentials(this._user);

                var exporter = new OracleCommunicationsAddressBookExporter(this._configuration, this._user, statistics, this._monitor);
                exporter.ProcessAddressBooks();

                _logger.Info("Finished exporting Oracle Communication's address books.");
            }
        }

        internal void ExportCalendars(UserStatistics statistics)
        {
            if (this._user.ProcessCalendar)
            {
                statistics.UpdateStatus(MigrationPhaseEnum.ExportCalendar, MigrationState.InProgress);
                _logger.Info("Start exporting Oracle Communication's calendars.");
                this.CheckCredentials(this._user);

                var exporter = new OracleCommunicationsCalendarExporter(this._configuration, this._user, statistics, this._monitor);
                exporter.ProcessCalendars();

                _logger.Info("Finished exporting Oracle Communication's calendars.");
            }
        }

        internal void ExportMail(UserStatistics statistics)
        {
            if (this._user.ProcessMail)
            {
                statistics.UpdateStatus(MigrationPhaseEnum.ExportMail, MigrationState.InProgress);
                _logger.Info(StringResources.GetText(1213402493));
                this.CheckCredentials(this._user);

                // Just use the standard IMAP exporter for OC mailbox migrations:
                using (var exporter = new GenericImapExporter(ImapConfigurationMapper.ImapConfiguration(this._configuration), this._user, statistics, this._monitor))
                {
                    // The using block disposes the IMAP exporter even when ProcessFolders throws.
                    exporter.ProcessFolders();
                }

                _logger.Info("Finished exporting Oracle Communications mailbox.");
            }
        }

        public List<string> TestConnection()
        {
            // A null list from any test counts as empty; an exception from an earlier test skips
            // the later ones.
            var errorList = this.TestAddressBookConnection() ?? new List<string>();
            errorList.AddRange(this.TestCalendarConnection() ?? new List<string>());
            errorList.AddRange(this.TestMailConnection() ?? new List<string>());

            return errorList.ToList();
        }

        public List<string> TestAddressBookConnection()
        {
            // Null user and statistics make the exporter run without user data, only to reach the
            // service.
            var exporter = new OracleCommunicationsAddressBookExporter(this._configuration, null, null, this._monitor);
            return exporter.GetAddressBooks();
        }

        public List<string> TestCalendarConnection()
        {
            var exporter = new OracleCommunicationsCalendarExporter(this._configuration, null, null, this._monitor);
            // The configured test name replaces the user's email in the calendar collection URL.
            return exporter.GetCalendars(this._configuration.OracleCommunicationsTestName);
        }

        public List<string> TestMailConnection()
        {
            try
            {
                // Admin or proxy authentication tests with the admin account; any other mode tests
                // with the dedicated test account and password.
                var imapConfig = ImapConfigurationMapper.ImapConfiguration(this._configuration);

                // Set user to use primary credentials by default (unless using impersonation)
                UserConfiguration user =
                    imapConfig.ImapAuthentication != ImapAuthentication.AdminCredentials
                    && imapConfig.ImapAuthentication != ImapAuthentication.ProxyAuth
                        ? new UserConfiguration(imapConfig)
                              {
                                  ExportName = imapConfig.ImapTestName,
                                  Password = imapConfig.ImapTestPassword
                              }
                        : new UserConfiguration(imapConfig)
                              {
                                  ExportName = imapConfig.ImapAdminName,
                                  Password = imapConfig.ImapAdminPassword
                              };

                using (var exporter = new GenericImapExporter(imapConfig, user, null, null))
                {
                    return exporter.TestConnection();
                }
            }
            catch (Exception ex)
            {
                // Only messages containing Insufficient are replaced with the clearer exporter
                // exception; all others are rethrown with their original stack trace.
                if (ex.Message != null && ex.Message.Contains("Insufficient"))
                {
                    throw new OracleCommunicationExporterException("Insufficient rights to migrate this account or test connection for the given user was not set to the migration admin.");
                }

                throw;
            }
        }

        private void CheckCredentials(UserConfiguration user)
        {
            ThrowIf.Argument.IsEmpty(user.ExportName, "Oracle Communications export email not given for user");
            ThrowIf.Argument.IsEmpty(user.ImportName, "Oracle Communications import email not given for user");
            ThrowIf.Argument.IsEmpty(user.Password, "Oracle Communications password was not set for user");
        }
    }
}
