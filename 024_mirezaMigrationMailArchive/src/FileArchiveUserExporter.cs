/*
 * Exports one user's mail archive, given as a single file or a directory, through a
 * MailArchiveMigrationItemProcessor. Process runs the base class's Process on a thread-pool task
 * inside ExecutionReports.EnforceMigrationState and blocks on the result. ProcessAccount handles
 * only user and group-user objects: it runs ProcessMailSync and then reports stored mail ids to
 * the monitor. Failed-item reprocessing is not supported, and the platform-migration check does
 * nothing.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

using MelveVia.Grpc.Common.Models.Enums;

using mireza.Migration.Core;
using mireza.Migration.Core.EmailArchive;
using mireza.Migration.Core.Windows;


namespace mireza.Migration.MailArchive
{
    using NLog;

    using Pri.LongPath;

    using Directory = System.IO.Directory;

    public class FileArchiveUserExporter : UserExporterBase
    {

        static FileArchiveUserExporter()
        {
            // One static logger serves all instances and is created before the first instance is
            // used.
            _logger = LogManager.GetLogger(nameof(FileArchiveUserExporter));
        }

        public FileArchiveUserExporter(Configuration configuration) : base(configuration) { }

        /// <summary>
        ///     Entry function for data export
        /// </summary>
        public override ResultStatus Process(UserConfiguration user)
        {
            // Reading Result blocks the calling thread until the task finishes, and any exception
            // comes back wrapped in an AggregateException.
            return ExecutionReports.EnforceMigrationState(configuration: _configuration, userConfiguration: user, () => { return ProcessUserAsync(user).Result; });
        }

        private System.Threading.Tasks.Task<ResultStatus> ProcessUserAsync(UserConfiguration user)
        {
            // Runs the inherited processing on a thread-pool thread rather than the caller's
            // thread.
            return System.Threading.Tasks.Task.Run(() => base.Process(user));
        }

        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
            ProcessFailedItemsNotSupported();
        }

        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
            // Nothing to do
        }

        protected override void ProcessAccount(UserStatistics statistics)
        {
            try
            {
                _logger.Info("Nothing to do for FileUserExporter.ProcessAccount");

                // Any other object type skips both the mail export and the monitor update.
                if (_user.ObjectType == Constants.ObjectType.USER || _user.ObjectType == Constants.ObjectType.GROUP_USER)
                {
                    ProcessMailSync(_user, statistics);

                    // Store the number of processed messages to the monitor in the very end
                    _monitor?.ProcessStoredIds(statistics, MessageType.Mail);
                }
                
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "Error Export Files to {@mailPath}, aborting migration...");
                // Rethrowing keeps the original stack trace, so the caller sees the failure and
                // the migration aborts.
                throw;
            }
        }

        internal void ProcessMailSync(UserConfiguration user, UserStatistics statistics)
        {
            if (user.ProcessMail)
            {
                statistics.UpdateStatus("Export PST to location", MigrationState.Waiting);
                // This check runs before the processor is created, so an empty path throws without
                // allocating one.
                if (string.IsNullOrEmpty(user.ArchivePath))
                    throw new MailArchiveExportException("ArchivePath required");

                _logger.Info("processMailFiles()");

                var migrationItemProcessor = new MailArchiveMigrationItemProcessor(
                    configuration: _configuration,
                    user: user,
                    statistics: statistics,
                    monitor: _monitor);

                try
                {
                    // The archive's containing directory is checked for UNC availability before
                    // any existence test on the path itself.
                    WindowsFileUtils.EnsureUncAvailability(Path.GetDirectoryName(user.ArchivePath));
                    if (File.Exists(user.ArchivePath))
                    {
                        _logger.Trace("Export file {archivePath}", user.ArchivePath);
                        var fileInfo = new DirectoryInfo(user.ArchivePath);
                        var parentDirectory = fileInfo.Parent != null ? fileInfo.Parent.Name : fileInfo.Name;
                        migrationItemProcessor.ProcessFile(user.ArchivePath, parentDirectory, false, false);
                    }
                    else if (Directory.Exists(user.ArchivePath))
                    {
                        _logger.Trace("Export directory {archivePath}", user.ArchivePath);
                        // The directory is passed as both arguments, so processing starts at the
                        // archive root.
                        migrationItemProcessor.ProcessDirectory(user.ArchivePath, user.ArchivePath);
                    }
                    else
                    {
                        // A missing path is only logged. Nothing is thrown, so processing of the
                        // account goes on.
                        _logger.Error("Export file or directory {archivePath} not found", user.ArchivePath);
                    }

                }
                finally
                {
                    // Disposal runs in the finally block, so it happens even when processing
                    // throws.
                    migrationItemProcessor.Dispose();
                }
            }
        }
    }
}
