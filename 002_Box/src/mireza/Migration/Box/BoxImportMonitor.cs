/*
 * Collects document ids handed over during an export and forwards them to Box through a
 * DocumentMigrator. The first CheckImport call runs PreProcess once, which builds the Box upload
 * service and migrator only for user objects whose export platform and settings allow documents.
 * CheckImport buffers ids under the shared lock and, when folders are not processed, sends each
 * full batch on a background thread. ProcessStoredIds waits for that thread and pushes the
 * remaining ids on the calling thread. Calendar, contact, group, site, task, note and user-item
 * calls only log a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using mireza.Migration.Core;
using NLog;

namespace mireza.Migration.Box
{
    public class BoxImportMonitor : MonitorBase, IImportMonitor
    {
        static Logger logger = LogManager.GetLogger("ie.cloud.exchange.Box.BoxExport");

        DocumentMigrator boxExportManager;
        BoxDocumentMigrationService boxUploader;
        UserConfiguration user;
        /// <summary>
        /// Set after the first PreProcess run, so later calls skip setup even when no migrator was
        /// created.
        /// </summary>
        bool started = false;
        bool IMPORT_HISTORY = true;

        public BoxImportMonitor(Configuration configuration)
        {
            _configuration = configuration;

        }

        public void CheckImport(string id, long messageSize, UserStatistics statistics, MessageType messageType)
        {

            lock (_syncRoot)
            {
                CheckException();
                PreProcess(statistics);

                // PreProcess still runs for other message types, but only document ids are
                // buffered.
                if (messageType != MessageType.Document)
                    return;

                logger.Debug("Checking Box history with size {0}", _exportedDocumentIds.Count);

                // With ten ids buffered, the eleventh call pushes a copy of those ten, clears the
                // buffer and then adds its own id, leaving one. When ProcessFolders is true
                // nothing is pushed here, and every id waits for ProcessStoredIds.
                if (!ProcessFolders && _exportedDocumentIds.Count >= 10)
                {
                    logger.Debug("Sending batch to import with size {0}", _exportedDocumentIds.Count);

                    // A copy is passed because the background thread reads its list while this
                    // buffer is cleared and refilled.
                    PushDocuments(statistics, new List<string>(_exportedDocumentIds), MessageType.Document);

                    _exportedDocumentIds.Clear();
                }

                _exportedDocumentIds.Add(id);
            }
        }

        public void PostProcess(UserStatistics statistics)
        {
        }

        /// <summary>
        /// Setup happens only on the first call, which also takes the user from the base User
        /// property if none is set yet.
        /// </summary>
        public void PreProcess(UserStatistics statistics, bool forceInitialise = true)
        {
            if (!started)
            {
                if (user == null)
                    user = User;

                // Documents are exported only for the listed Exchange web services and Outlook API
                // platforms; any other platform gives false whatever user.ProcessDocuments says.
                var exportDocuments = (_configuration.MigrationPlatform.Equals(MigrationPlatformExport.Exchangewebservices2010)
                    || _configuration.MigrationPlatform.Equals(MigrationPlatformExport.Exchangewebservices2013SP1)
                    || _configuration.MigrationPlatform.Equals(MigrationPlatformExport.Outlookapi) || _configuration.IsExchangeWsExport())
                    ? user.ProcessDocuments
                    : false;

                if (user.ObjectType == UserType.User && exportDocuments)
                {
                    // A given name X and family name Y give the destination "X[Y]".
                    var destinationUser = $"{user.GivenName}[{user.FamilyName}]";

                    boxUploader = new BoxDocumentMigrationService(_configuration, user.ImportName, _configuration.BoxClientId,
                        _configuration.BoxClientSecret, _configuration.BoxAdminEmail, destinationUser);

                    // The uploader is set up before the migrator that uses it is built.
                    boxUploader.SetUp();

                    logger.Debug("Set Upload user context");
                    boxExportManager = new DocumentMigrator(_configuration, boxUploader, user);


                }
                started = true;

                // The status is set to running even when no migrator was created.
                statistics.UpdateStatus("processing", MigrationState.Running);

            }


        }

        public void ProcessCalendar(UserStatistics statistics)
        {
            logger.Warn("Users with boxes don't have calendars");
        }

        public void ProcessContacts(UserStatistics statistics, bool systemAddressBook)
        {
            logger.Warn("Users with boxes don't have calendars");
        }

        public void ProcessGroup(InternalSystemGroup group, UserStatistics statistics)
        {
            logger.Warn("Not process groups for boxes");

        }

        public void ProcessSites(UserStatistics statistics)
        {
            logger.Warn("Not process sites for boxes");
        }

        public void ProcessSharePointSite(UserStatistics statistics)
        {
            logger.Warn("Not process sharepoint libraries for boxes");

        }

        public void ProcessStoredIds(UserStatistics statistics, MessageType messageType, Dictionary<string, object> keyValues = null)
        {
            lock (_syncRoot)
            {
                CheckException();
                // Waiting for any background batch first keeps the final push from overlapping it.
                JoinImportThread();

                // Without a migrator, buffered ids stay in the list and are not cleared.
                if (boxExportManager != null)
                {
                    logger.Debug("Pushing documents to Box with size {0}", _exportedDocumentIds.Count);

                    boxExportManager.ImportDocuments(statistics, new List<string>(_exportedDocumentIds),
                        new ErrorCallback(SetThreadException), SourceStreamGetter, ProcessFolders);

                    // Surfaces errors that the synchronous import reported through
                    // SetThreadException.
                    CheckException();

                    _exportedDocumentIds.Clear();
                }

            }
        }

        public void ProcessTasks(UserStatistics statistics)
        {
            logger.Warn("Users with boxes don't have tasks");


        }

        public void ProcessUserItems(UserStatistics statistics)
        {
            logger.Warn("Not process user items for boxes");

        }

        public void ProcessNotes(UserStatistics statistics)
        {
            logger.Warn("Not process notes for boxes");

        }

        /// <summary>
        /// Called under the lock from CheckImport; joining the previous thread first means only one
        /// batch upload runs at a time, and the caller blocks until it ends.
        /// </summary>
        private void PushDocuments(UserStatistics statistics, List<string> ids, MessageType messageType)
        {
            JoinImportThread();
            CheckException();


            ThreadStart threadStart = null;

            logger.Debug("Pushing documents to box with size {0}", ids.Count);

            threadStart = () =>
            {
                boxExportManager.ImportDocuments(statistics, ids,
                    new ErrorCallback(SetThreadException),
                    SourceStreamGetter, ProcessFolders);
            };

            _importThread = new Thread(threadStart) { Name = "push documents" };
            _importThread.Start();



        }


        public void PostExportComplete(UserStatistics statistics)
        {
        }

        /// <summary>
        /// These explicit interface members forward straight to the base class properties.
        /// </summary>
        UserConfiguration IImportMonitor.User { get => base.User; set => base.User = value; }
        DisposableStreamGetter IImportMonitor.SourceStreamGetter { get => base.SourceStreamGetter; set => base.SourceStreamGetter = value; }
        GetRefreshedSourceFileHash IImportMonitor.GetRefreshedFileHash { get => base.GetRefreshedFileHash; set => base.GetRefreshedFileHash = value; }
        bool IImportMonitor.ProcessFolders { get => base.ProcessFolders; set => base.ProcessFolders = value; }
    }
}
