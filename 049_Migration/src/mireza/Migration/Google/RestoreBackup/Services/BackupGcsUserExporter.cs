/*
 * Drives the restore of one account from a backup, as a UserExporterBase subclass. ProcessAccount
 * marks the account in progress, then restores mails and after that documents, but only for User
 * objects whose matching flag is set. Each step builds its exporter through the dependency
 * factory. A configured count of zero skips that step, while a null count lets it run. Any failure
 * is rethrown, so a mail error stops the account before documents are processed.
 */
using System;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Google.RestoreBackup.Interfaces;
using NLog;

namespace mireza.Migration.Google.RestoreBackup.Services
{
    public class BackupGcsUserExporter : UserExporterBase
    {
        private readonly IBackupDependencyFactory _backupDependencyFactory;

        /// <summary>
        /// Assigns the logger once for this type, named after this class.
        /// </summary>
        static BackupGcsUserExporter()
        {
            _logger = LogManager.GetLogger(nameof(BackupGcsUserExporter));
        }

        public BackupGcsUserExporter(
            Configuration configuration,
            IBackupDependencyFactory backupDependencyFactory) : base(configuration)
        {
            _backupDependencyFactory = backupDependencyFactory
                                       ?? throw new ArgumentNullException("googleBackupDependencyFactory");
        }

        protected override void CheckProceedPlatformMigration(
            UserConfiguration user,
            UserStatistics statistics)
        {
            // skip bucket's account credentials check
        }

        /// <summary>
        /// Failed-item retries are not offered for this source, so the base "not supported"
        /// handling is used.
        /// </summary>
        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
            base.ProcessFailedItemsNotSupported();
        }

        protected override void ProcessAccount(UserStatistics statistics)
        {
            _logger.Info("user.ProcessMail {mail}, user.ProcessMail {docs}", _user.ProcessMail, _user.ProcessDocuments);

            _logger.Trace("BackupRestoreSettings: {settings}", _configuration.BackupRestoreSettings);

            statistics.UpdateStatus(@"Start restoring account", MigrationState.InProgress);

            if (_user.ObjectType == UserType.User && _user.ProcessMail)
            {
                _logger.Info("Process Backup Mails");
                ProcessRestoreMails(statistics);
            }

            if (_user.ObjectType == UserType.User && _user.ProcessDocuments)
            {
                _logger.Info("Process Backup Documents");

                // Only an explicit 0 skips documents, for example DocumentsToProcess = 0. Null or
                // any other value such as 3 falls through to the export. Because documents are the
                // last step, returning here only ends this account's processing.
                if (_configuration.BackupRestoreSettings.DocumentsToProcess.HasValue)
                {
                    if (_configuration.BackupRestoreSettings.DocumentsToProcess == 0)
                    {
                        _logger.Info("***** Skip Document Export  ***** ");
                        return;
                    }
                }

                ProcessBackupDocuments(statistics);
            }
        }

        private void ProcessRestoreMails(IUserStatistics statistics)
        {
            try
            {
                // Same rule as for documents: an explicit 0 skips mails, and null proceeds.
                if (_configuration.BackupRestoreSettings.MailsToProcess.HasValue)
                {
                    if (_configuration.BackupRestoreSettings.MailsToProcess == 0)
                    {
                        _logger.Info("***** Skip Mail Export  ***** ");
                        return;
                    }
                }

                var mailExporter = _backupDependencyFactory.BuildBackupRestoreMailsExporter(
                    _configuration,
                    _user,
                    statistics,
                    _monitor
                );

                mailExporter.Process();
            }
            catch (Exception ex)
            {
                // During a stop the error is not logged, but it is still rethrown to the caller.
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "Error at GcsExportMails");
                }

                throw;
            }
        }

        private void ProcessBackupDocuments(IUserStatistics statistics)
        {
            try
            {
                // Declared before the lambda below so the closure captures it. It is assigned
                // before the getter is installed, so the getter always sees the built exporter.
                IBackupRestoreDocumentExporter docExporter = null;

                docExporter = _backupDependencyFactory.BuildBackupRestoreDocumentExporter(
                    _configuration,
                    _user,
                    statistics,
                    _monitor
                );

                // Installed before Process runs, so it is in place for any stream request made
                // during processing. Each call picks a fresh temp file name and returns a
                // FileSourceStream whose reader ignores offset and range and asks the exporter for
                // the whole item's stream, written to that temp file.
                _monitor.SourceStreamGetter = (options) =>
                {
                    var tmpExportFile = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);

                    var stream = new FileSourceStream(tmpExportFile,
                        (item, offset, range) => { return docExporter.GetFileStream(item, tmpExportFile); });
                    return stream;
                };

                docExporter.Process();
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "Error at ProcessBackupDocuments");
                }

                throw;
            }
        }
    }
}
