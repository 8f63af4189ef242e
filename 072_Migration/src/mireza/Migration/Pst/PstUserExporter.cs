using System;
using System.Collections.Generic;
using System.Linq;

using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Migration.Core.Windows;

namespace mireza.Migration.Pst
{
    /// <summary>
    ///   Exports the contents of a user's PST archives.
    /// </summary>
    public class PstUserExporter : UserExporterBase
    {
        #region SpecialFolderNames

        /// <summary>
        ///   Gets or sets the special folder names.
        /// </summary>
        /// <value> The special folder names. </value>
        public static Dictionary<string, string> SpecialFolderNames { get; private set; }

        #endregion

        /// <summary>
        ///   Initializes a new instance of the <see cref="PstUserExporter" /> class.
        /// </summary>
        /// <param name="configuration">Configuration.</param>
        public PstUserExporter(Configuration configuration) : base(configuration)
        {
            _logger = NLog.LogManager.GetCurrentClassLogger();

            // The dictionary is static but rebuilt in every constructor, so the last exporter
            // created sets the names for all instances.
            SpecialFolderNames = new Dictionary<string, string>();

            UpdateSpecialFolderNames(configuration.PstSpecialFolderNames);
        }

        /// <summary>
        ///   Accounts the processor.
        /// </summary>
        /// <param name="statistics">The statistics.</param>
        protected override void ProcessAccount(UserStatistics statistics)
        {
            ProcessArchives(statistics);
        }

        /// <summary>
        ///   Processes each PST archive configured for the user.
        /// </summary>
        private void ProcessArchives(UserStatistics statistics)
        {
            var archive = _user.ArchivePath;
            if (string.IsNullOrEmpty(archive))
            {
                throw new ItemExportException("No archive path defined");
            }

            statistics.UpdateStatus("Extract Mail", MigrationState.InProgress);
            // Several archives may be given as one string separated by semicolons; empty entries
            // such as a trailing ';' are dropped. Archives are processed one after another, and an
            // exception stops the remaining archives.
            var filePaths = archive.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var filePath in filePaths)
            {
                // Only keep this for .PST migrations.  Based on testing, this delay will timeout with other exporter types.
                WindowsFileUtils.EnsureUncAvailability(System.IO.Path.GetDirectoryName(filePath));
                ProcessPst(filePath, statistics);
            }
        }

        /// <summary>
        ///   Update Special folder names.
        /// </summary>
        private void UpdateSpecialFolderNames(IList<string> names)
        {
            UpdateSpecialFolderName(DEFAULT_INBOX_NAME, PstSpecialFolderType.Inbox, names);
            UpdateSpecialFolderName(DEFAULT_DRAFTS_NAME, PstSpecialFolderType.Drafts, names);
            UpdateSpecialFolderName(DEFAULT_SENT_NAME, PstSpecialFolderType.Sent, names);
            UpdateSpecialFolderName(DEFAULT_DELETED_NAME, PstSpecialFolderType.Deleted, names);
            UpdateSpecialFolderName(DEFAULT_JUNK_NAME, PstSpecialFolderType.Junk, names);
            UpdateSpecialFolderName(DEFAULT_RSS_NAME, PstSpecialFolderType.Rss, names);
            UpdateSpecialFolderName(DEFAULT_CALENDAR_NAME, PstSpecialFolderType.Calendar, names);
            UpdateSpecialFolderName(DEFAULT_CONTACT_NAME, PstSpecialFolderType.Contacts, names);
            UpdateSpecialFolderName(DEFAULT_TASK_NAME, PstSpecialFolderType.Tasks, names);
            UpdateSpecialFolderName(DEFAULT_NOTE_NAME, PstSpecialFolderType.Notes, names);
        }
        
        /// <summary>
        /// Processes the PST.
        /// </summary>
        public void ProcessPst(string filePath, UserStatistics statistics)
        {
            // Each content type opens the file on its own pass. Mail goes first and uses the
            // failed-item manager; the other types do not.
            ProcessMail(filePath, statistics);
            ProcessNotes(filePath, statistics);
            ProcessTasks(filePath, statistics);
            ProcessContacts(filePath, statistics);
            ProcessCalendar(filePath, statistics);
        }

        private void ProcessMail(string filePath, UserStatistics statistics)
        {
            var mailExporter = new PstMailExporter(_configuration, _user, statistics, _monitor, GetFailedItemManager());
            mailExporter.ProcessPst(filePath);

            if (_monitor != null)
            {
                _monitor.ProcessStoredIds(statistics, MessageType.Mail);
            }
        }

        /// <summary>
        /// Processes the <see cref="Note"/> items.
        /// </summary>
        private void ProcessNotes(string filePath, UserStatistics statistics)
        {
            // Notes may not export via Folder enumeration.  We are going to use item call backs instead.
            var notesExporter = new NoteItemExporter(_configuration, _user, statistics);
            notesExporter.ExportPstFile(filePath, DEFAULT_NOTE_NAME, DEFAULT_NOTES_NAME, DEFAULT_NOTES_DISPLAY_NAME);

            if (_monitor != null)
            {
                _monitor.ProcessNotes(statistics);
            }
        }

        /// <summary>
        /// Processes the <see cref="Task"/> items.
        /// </summary>
        private void ProcessTasks(string filePath, UserStatistics statistics)
        {
            // Tasks may not export via Folder enumeration.  We are going to use item call backs instead.
            var taskExporter = new TaskExporter(_configuration, _user, statistics);
            taskExporter.ExportPstFile(filePath, DEFAULT_TASK_NAME, DEFAULT_TASKS_NAME, DEFAULT_TASKS_DISPLAY_NAME);

            if (_monitor != null)
            {
                _monitor.ProcessTasks(statistics);
            }
        }

        /// <summary>
        /// Processes the <see cref="Contact"/> items.
        /// </summary>
        private void ProcessContacts(string filePath, UserStatistics statistics)
        {
            // Contacts may not export via Folder enumeration.  We are going to use item call backs instead.
            var contactsExporter = new PstContactExporter(_configuration, _user, statistics);
            contactsExporter.ExportPstFile(filePath, DEFAULT_CONTACT_NAME, DEFAULT_CONTACTS_NAME, DEFAULT_CONTACTS_DISPLAY_NAME);

            if (_monitor != null)
            {
                _monitor.ProcessContacts(statistics, false);
            }
        }

        /// <summary>
        /// Processes the <see cref="Appointment"/> items.
        /// </summary>
        private void ProcessCalendar(string filePath, UserStatistics statistics)
        {
            // Calendar items may not export via Folder enumeration.  We are going to use item call backs instead.
            var calendarExporter = new AppointmentExporter(_configuration, _user, statistics);
            // The calendar passes the same default name twice, where the other types pass distinct
            // singular and plural names.
            calendarExporter.ExportPstFile(filePath, DEFAULT_CALENDAR_NAME, DEFAULT_CALENDAR_NAME, DEFAULT_CALENDAR_DISPLAY_NAME);

            if (_monitor != null)
            {
                _monitor.ProcessCalendar(statistics);
            }
        }

        /// <summary>
        ///   Checks the proceed platform migration.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="statistics">The statistics.</param>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
            // Intentionally does nothing, so the platform check made by the base class is turned
            // off for PST exports.
            return;
        }

        /// <summary>
        ///   Accounts the processor.
        /// </summary>
        /// <param name="statistics">The statistics.</param>
        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
            statistics.UpdateStatus("Processing Failed Items", MigrationState.InProgress);

            // load from configured folder
            var failedItems = GetFailedItemManager().GetFailedItems(_configuration, _user.ImportName, MessageType.Mail, _user.ExportName);

            if (failedItems.IsNullOrEmpty())
            {
                _logger.Debug("[ProcessAccountFailedItems] No failed items found for user {Email}", _user.ImportName);
                return;
            }

            RetryFailedMessages(statistics, failedItems);

            if (_monitor != null)
            {
                _monitor.ProcessStoredIds(statistics, MessageType.Mail);
            }
        }

        /// <summary>
        ///   Retries the failed items grouped by their PST item path.
        /// </summary>
        private void RetryFailedMessages(UserStatistics statistics, IEnumerable<FailedItemRetry> failedItems)
        {
            // only retry failed items that are part of a message
            var failedPathServerIds = new HashSet<string>();
            // Only rows that carry a "PstItemPath" source id are retried. The HashSet makes each
            // path processed once even when several rows share it.
            foreach (var row in failedItems)
            {
                string sourceId;
                if (row.SourceIds.TryGetValue("PstItemPath", out sourceId))
                {
                    failedPathServerIds.Add(sourceId);
                }
            }

            // process the failed messages
            var mailExporter = new PstMailExporter(_configuration, _user, statistics, _monitor, GetFailedItemManager());

            foreach (var failedPathServerId in failedPathServerIds)
            {
                // Rows are matched when any source id value equals the path, not only the
                // PstItemPath key. failedItems is enumerated again for each path, so it should be
                // a re-readable collection.
                var pathItems = failedItems.Where(p => p.SourceIds.Values.Any(v => v.Equals(failedPathServerId)));

                mailExporter.ProcessFailedMessages(pathItems, failedPathServerId);
            }
        }

        /// <summary>
        ///   Updates the special folder name.
        /// </summary>
        private static void UpdateSpecialFolderName(string defaultFolderName, PstSpecialFolderType folderType, IList<string> names)
        {
            var name = PstMigrationHelper.GetSpecialFolderName(defaultFolderName, names, folderType);
            // Add throws if a default name repeats, so all DEFAULT_* names used in
            // UpdateSpecialFolderNames must be distinct.
            SpecialFolderNames.Add(defaultFolderName, name);
        }
    }
}
