namespace mireza.Migration.MailboxArchive
{
    using System;
    using mireza.Migration.Core;
    using mireza.Migration.Core.EmailArchive;
    using FileUtils = mireza.Migration.Core.FileUtils;
    using FilePath = Pri.LongPath.Path;
    using DirectoryInfo = Pri.LongPath.DirectoryInfo;
    using FileSystemInfo = Pri.LongPath.FileSystemInfo;
    using File = Pri.LongPath.File;
    using Directory = Pri.LongPath.Directory;

    /// <summary>
    /// Processes email archives stored as a single file or as a directory of files.
    /// </summary>
    public class FileArchiveUserExporter : UserExporterBase
    {
        static FileArchiveUserExporter() => _logger = NLog.LogManager.GetLogger(nameof(FileArchiveUserExporter));

        /// <summary>
        /// Initializes a new instance of the <see cref="FileArchiveUserExporter"/> class.
        /// </summary>
        public FileArchiveUserExporter(Configuration configuration) : base(configuration)
        {
            // empty
        }

        /// <summary>
        /// Process the specified user (single thread).
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>
        /// Status of the process file
        /// </returns>
        public override ResultStatus Process(UserConfiguration user)
        {
            return base.Process(user);
        }

        /// <summary>
        /// Checks if proceed platform migration.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="statistics">The statistics.</param>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
        }

        /// <summary>
        /// Processes the account.
        /// </summary>
        /// <param name="statistics">The statistics instance</param>
        protected override void ProcessAccount(UserStatistics statistics)
        {
            try
            {
                _logger.Info($"Starting Parsing Email Archive. File Path : [{_user.ArchivePath}]");

                // Other object types export nothing, and their stored items are not processed
                // either.
                if (_user.ObjectType == UserType.MailUser || _user.ObjectType == UserType.Site)
                {
                    this.ExportArchive(_user, statistics);

                    // Process stored objects
                    _monitor?.ProcessStoredIds(statistics, MessageType.Email, null);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Unexpected error processing emails");
                // The exception is rethrown after logging so the base class still sees the
                // failure.
                throw;
            }
        }

        internal void ExportArchive(UserConfiguration user, UserStatistics statistics)
        {
            // When mail is turned off, no status is reported and the path is never checked.
            if (user.ProcessMail)
            {
                statistics.UpdateStatus("Parsing Email Archive", MigrationState.Discovering);

                // A null or empty path fails the user at once.
                if (string.IsNullOrEmpty(user.ArchivePath))
                {
                    throw new MailArchiveExportException(
                        $"File Archive Path could not be null or the exporter may not found an archive path to process");
                }

                _logger.Info($"Checking source path: {user.ArchivePath}");

                // The exporter is built before the path is checked, so it exists even when the
                // archive is not found.
                FileArchiveMailExporter exporter = new FileArchiveMailExporter(this._configuration, user, statistics, _monitor);

                // Check UNC path
                FileUtils.EnsureUncAvailability(FilePath.GetDirectoryName(user.ArchivePath));

                // Check if Exists file first
                if (File.Exists(user.ArchivePath))
                {
                    _logger.Trace($"Processing {user.ArchivePath}");

                    var fi = new DirectoryInfo(user.ArchivePath);

                    // The file's parent folder name is passed as the action, so files in the same
                    // folder share one label; a file with no parent uses its own name.
                    string action = fi.Parent != null ? ((FileSystemInfo)fi.Parent).Name : ((FileSystemInfo)fi).Name;
                    exporter.ProcessFile(user.ArchivePath, action, false);
                }
                else if (Directory.Exists(user.ArchivePath))
                {
                    _logger.Trace($"Processing {user.ArchivePath} as directory");
                    // Folders are handled separately from files because the file check above runs
                    // first.
                    exporter.ProcessDirectory(user.ArchivePath, user.ArchivePath);
                }
                else
                {
                    // A missing file or folder is only logged and no exception is thrown, unlike
                    // an empty path.
                    _logger.Error($"File Archive {user.ArchivePath} not exist!");
                }
            }
        }
    }
}
