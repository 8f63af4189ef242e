/*
 * Runs a backup-restore export for one user by handing mail and document work to exporters built
 * by an injected factory. ProcessAccount does the full run and ProcessAccountFailedItems the
 * failed-items pass. Both pick mail only for plain users and documents for users or shared
 * mailboxes, then call the same two private helpers. Each helper gets a cloud storage service from
 * the subclass, builds an exporter, runs it, and rethrows any failure. Before migration,
 * CheckProceedPlatformMigration logs the mail and document counts taken from the restore settings.
 */
using System;
using System.Threading.Tasks;
using mireza.Migration.Backup.Interfaces;
using mireza.Migration.Core;
using mireza.Migration.Core.Exceptions;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Storage;
using Polly;

namespace mireza.Migration.Backup
{
    public abstract class BackupUserExporter : UserExporterBase
    {
        #region Fields
        /// <summary>
        /// Builds the mail and document exporters; both private helpers call it once per run.
        /// </summary>
        private readonly IBackupDependencyFactory backupDependencyFactory;

        #endregion Fields

        #region Constructors

        protected BackupUserExporter(Configuration configuration, IBackupDependencyFactory backupDependencyFactory) : base(configuration)
        {
            // Rejecting null here means the later Build calls in the helpers never see a null
            // factory.
            this.backupDependencyFactory = backupDependencyFactory ?? throw new ArgumentNullException(nameof(backupDependencyFactory));
        }

        #endregion Constructors

        #region Protected Methods

        /// <summary>
        /// Unlike ProcessAccount, this pass ignores MailsToProcess and DocumentsToProcess, so mails
        /// and documents still run when either setting is 0.
        /// </summary>
        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
            _logger.Trace($"{nameof(BackupUserExporter)}.{nameof(ProcessAccountFailedItems)}(), started");
            _logger.Trace("Configuration:\n\tconfiguration.BackupRestoreSettings:{BackupRestoreSettings}", _configuration.BackupRestoreSettings);

            statistics.UpdateStatus($"{nameof(ProcessAccountFailedItems)}(), starting failed items.", MigrationState.InProgress);

            // Only UserType.User gets mail; a shared mailbox skips it but can still reach the
            // document step below.
            if (_user.ObjectType == UserType.User && _user.ProcessMail)
            {
                _logger.Info("Start ProcessAccountMailMessages");
                ProcessAccountMailMessages(statistics);
            }

            if (_user.ObjectType == UserType.User || _user.ObjectType == UserType.SharedMailbox)
            {
                if (_user.ProcessDocuments)
                {
                    _logger.Info("Start ProcessDocumentsReadyToBackupFailedItems");
                    ProcessDocumentsReadyToBackup(statistics);
                }
            }
        }

        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
            // Blocks the caller until WaitForEntities finishes. That method runs its callbacks
            // synchronously and returns a completed task, so the wait ends once both counts are
            // logged.
            Task.Run(() => WaitForEntities(user, UpdateStatistics)).Wait();
        }


        protected override void ProcessAccount(UserStatistics statistics)
        {
            _logger.Info("Start processing user with mail: {ProcessMail}, and docs:{ProcessDocuments}", _user.ProcessMail, _user.ProcessDocuments);

            _logger.Trace("Configuration:\n\tconfiguration.BackupRestoreSettings:{BackupRestoreSettings}", _configuration.BackupRestoreSettings);

            statistics.UpdateStatus($"{nameof(ProcessAccount)}(), starting full run", MigrationState.InProgress);

            if (_user.ObjectType == UserType.User && _user.ProcessMail)
            {
                _logger.Info("Start ProcessAccountMailMessages");
                // Only an explicit 0 skips mail; null means no limit. For example, MailsToProcess
                // null or 50 runs the exporter, while 0 logs the skip.
                if (_configuration.BackupRestoreSettings.MailsToProcess.HasValue && _configuration.BackupRestoreSettings.MailsToProcess == 0)
                {
                    _logger.Info($"- Skipping Email, since we don't migrate Emails, because ( BackupAndRestore.MailsToProcess = 0 )");
                }
                else
                {
                    ProcessAccountMailMessages(statistics);
                }
            }

            if (_user.ObjectType == UserType.User || _user.ObjectType == UserType.SharedMailbox)
            {
                if (_user.ProcessDocuments)
                {
                    _logger.Info("Start ProcessDocumentsReadyToBackup");

                    // Same rule as mail: only DocumentsToProcess == 0 skips, and null or any other
                    // value runs the export.
                    if (_configuration.BackupRestoreSettings.DocumentsToProcess.HasValue
                        && _configuration.BackupRestoreSettings.DocumentsToProcess == 0)
                    {
                        _logger.Info("- Skipping ProcessDocumentsReadyToBackup, since we don't migrate document.");
                    }
                    else
                    {
                        ProcessDocumentsReadyToBackup(statistics);
                    }
                }
            }
        }
        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Reads the restore's entities before the run: how many mails and documents it holds for
        /// this user (as its settings give them; none given means all), handed to updateStatistics.
        /// </summary>
        private Task WaitForEntities(UserConfiguration user, Action<string, long?> updateStatistics)
        {
            // Null settings give a null count through ?., which UpdateStatistics logs as "all".
            var settings = _configuration.BackupRestoreSettings;
            if (user.ProcessMail)
            {
                updateStatistics("mails", settings?.MailsToProcess);
            }

            if (user.ProcessDocuments)
            {
                updateStatistics("documents", settings?.DocumentsToProcess);
            }

            return Task.CompletedTask;
        }

        private void UpdateStatistics(string entity, long? count)
        {
            // A null count prints as "all", so DocumentsToProcess null logs "... all documents to
            // process".
            _logger.Info("Restore {RestoreId}: {Count} {Entity} to process", _configuration.BackupRestoreSettings?.RestoreIdentifier, count?.ToString() ?? "all", entity);
        }

        private void ProcessAccountMailMessages(IUserStatistics statistics)
        {
            try
            {
                ICloudStorageService cloudStorageService = GetCloudStorageServiceForExport(_configuration, _user);

                var exporter = backupDependencyFactory.BuildBackupRestoreMailsExporter(_configuration, _user, cloudStorageService , statistics, _monitor);

                exporter.Process();
            }
            catch (Exception ex)
            {
                // Logs only while Controller.Stop is false. The rethrow happens either way, so the
                // caller still sees the failure.
                if (Controller.Stop == false)
                {
                    _logger.Error(ex, $"error on {nameof(ProcessAccountMailMessages)}");
                }
                // A bare throw keeps the original stack trace.
                throw;
            }

        }

        #endregion Private Methods

        #region Private Methods

        private void ProcessDocumentsReadyToBackup(IUserStatistics statistics)
        {

            try
            {
                ICloudStorageService cloudStorageService = GetCloudStorageServiceForExport(_configuration, _user);

                Interfaces.IBackupRestoreDocumentExporter exporter = backupDependencyFactory.BuildBackupRestoreDocumentExporter(_configuration, _user, cloudStorageService , statistics, _monitor);

                // Set before Process so the monitor can ask for source streams during the export.
                // Each request gets a fresh temp file name from the storage context.
                _monitor.SourceStreamGetter = (ops) =>
                {
                    string tempFile = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);

                    // The callback ignores the start and end arguments and returns the stream that
                    // this call's exporter gives for the temp file.
                    return new FileSourceStream(tempFile, (doc, start, end) =>
                    {
                        return exporter.GetFileStream(doc, tempFile);
                    });
                };

                exporter.Process();

            }
            catch (Exception ex)
            {
                if (Controller.Stop == false)
                {
                    _logger.Error(ex, $"error on {nameof(ProcessDocumentsReadyToBackup)}");
                }
                throw;
            }
        }
        /// <summary>
        /// Subclasses supply the storage service; it is requested anew in each helper call, before
        /// that call's exporter is built.
        /// </summary>
        protected abstract mireza.Migration.Core.Storage.ICloudStorageService GetCloudStorageServiceForExport(Migration.Core.Configuration configuration, UserConfiguration userConfiguration);

        #endregion Private Methods
    }
}
