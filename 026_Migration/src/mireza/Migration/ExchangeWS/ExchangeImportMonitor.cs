/*
 * Receives exported item ids one at a time and routes them to Exchange Web Services, SharePoint,
 * OneDrive or Teams importers according to the item type. PreProcess builds the Exchange chain
 * (user importer, folder scanner, category manager, mail importer, user item importer) the first
 * time it runs to completion. SharePoint objects come from a factory that is created on first use.
 * CheckImport buffers ids in per-type lists and hands full mail and document batches to one
 * background thread; ProcessStoredIds waits for that thread and imports what remains. The group id
 * and site url set by ProcessGroup feed later document, planner, tab and chat imports, and both
 * entry points run under the SyncRoot lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.ExchangeWS.Import;
using mireza.Migration.ExchangeWS.MailRules;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.O365Group;
using mireza.Migration.SharePoint.O365Group.Interfaces;
using mireza.Migration.SharePoint.O365Group.Service;
using mireza.Migration.SharePoint.OneDriveOnline;
using Independentsoft.Exchange;
using NLog;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Relies on state inherited from MonitorBase (ExportedMailIds, ExportedDocumentIds,
    /// ExportedChatMessageIds, _mailBatchSize, _importThread, _ex, SyncRoot, User, _configuration),
    /// which this class reads and writes directly.
    /// </summary>
    public class ExchangeImportMonitor : MonitorBase, IImportMonitor, IDisposable
    {
        #region Exchangeservices
        /// <summary>
        /// Set at the end of the full PreProcess path, even when the Exchange branch was skipped,
        /// so later PreProcess calls leave the services as they are.
        /// </summary>
        private bool _isInitialised;

        /// <summary>
        /// Stays null for Google directory or drive exports, when OneDrive is enabled, or when the
        /// user has no Exchange items checked; the calendar, task, contact and note methods use a
        /// null-conditional call on it.
        /// </summary>
        private ExchangeWsUserImporter _exchangeWsUserImporter;

        /// <summary>
        /// When null, ProcessList starts no thread for a mail batch and ProcessStoredIds only logs,
        /// leaving the mail buffer as it is.
        /// </summary>
        private ExchangeMailImporter _mailImporter;

        /// <summary>
        /// Handles signatures and out-of-office settings, and is built last in PreProcess from the
        /// same service and folder scanner.
        /// </summary>
        private UserItemImporter _userItemImporter;

        /// <summary>
        /// Shared by the mail, user item and mailbox rules importers and by HadDestinationItem.
        /// They all look up folders and item hashes through this one scanner.
        /// </summary>
        private ExchangeFolderScanner _folderScanner;

        /// <summary>
        /// Passed to the mail importer and the calendar, task and note imports. Initialize is
        /// called only for import platform versions newer than 2007.
        /// </summary>
        private CategoryManager _categoryManager;

        /// <summary>
        /// Rewritten through the out parameter every time ShouldInitialiseSharePoint runs. When
        /// true, PreProcess skips the Exchange chain and the calendar, task, contact and note
        /// methods return at once.
        /// </summary>
        private bool _isOneDriveEnabled;

        /// <summary>
        /// Together with _isOneDriveEnabled, chooses between a OneDrive context and a group
        /// SharePoint context when the SharePoint service is created.
        /// </summary>
        private bool _isMigrateDocumentsInClonedTeam;

        /// <summary>
        /// Set by ProcessGroup from the created group and replaced by CheckUpdateSharePointSite
        /// when a document or chat batch names another site. For team channels, that change
        /// rebuilds the SharePoint service and document importer.
        /// </summary>
        private string _sharePointUrl;

        /// <summary>
        /// Guid.Empty until ProcessGroup stores the created group's id; EnsureGroupCreated treats
        /// Empty as "group not yet created". The planner and tab importers take its value when they
        /// are first built and keep it.
        /// </summary>
        private Guid _groupId;

        #endregion Exchangeservices

        #region Sharepoint

        /// <summary>
        /// Created lazily in several methods with different ConfigurationResolver flags; the first
        /// method to create it fixes those flags for the rest of the instance's life.
        /// </summary>
        private IOneDriveSharePointObjectFactory _sharePointObjectFactory;

        /// <summary>
        /// Built on first group or chat processing. Its Channels map gives the site key that chat
        /// import looks up by team name.
        /// </summary>
        private IO365GroupImporter _groupImporter;

        /// <summary>
        /// Replaced when a team channel's site changes, or when PreProcess is called with
        /// forceInitialiseDocumentImporter after initialisation.
        /// </summary>
        private IOneDriveImporter _documentImporter;

        /// <summary>
        /// Rebuilt together with the document importer whenever
        /// SetSharePointImportInitialisationAttributes is called with isO365Group set; otherwise
        /// the first instance is reused.
        /// </summary>
        private ISharePointOnlineService _sharePointService;

        private ITeamPlannerImporter _teamPlannerbImporter;

        /// <summary>
        /// Built once, on the first rules batch, with a folder map taken from the folder scanner at
        /// that moment.
        /// </summary>
        private IExchangeMailboxRulesImporter _mailboxRulesImporter;

        private ITeamChannelTabImporter _teamChannelTabImporter;

        private ITeamPrivateChatRehydrationMessageImporter _privateChatRehydrationMessageImporter;

        #endregion Sharepoint

        /// <summary>
        /// Guards Dispose so that a second call returns at once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// These per-type buffers are only appended to by CheckImport; their contents are imported
        /// when ProcessStoredIds is called with the matching message type.
        /// </summary>
        protected readonly List<string> ExportedPrivateChatRehydrationMessageIds =
            new List<string>();

        protected readonly List<string> ExportedTeamPlanIds = new List<string>();
        protected readonly List<string> ExportedTeamChannelTabIds = new List<string>();
        protected readonly List<string> ExportedMailRulesIds = new List<string>();
        protected readonly List<string> ExportedSiteMetadataIds = new List<string>();

        /// <summary>
        /// Only stores the configuration. User, SourceStreamGetter, GetRefreshedFileHash and
        /// ProcessFolders are assigned later through the IImportMonitor properties, and PreProcess
        /// dereferences User.
        /// </summary>
        public ExchangeImportMonitor(Configuration configuration)
        {
            _configuration = configuration;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only marks the instance disposed; no field is released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
        }

        /// <summary>
        /// Log
        /// </summary>
        private static readonly Logger Log = LogManager.GetLogger("ExchangeImportMonitor");

        /// <summary>
        /// The defaults run the full setup once: the first call with forceInitialise true builds
        /// everything and sets _isInitialised, and later calls take the early-return branch.
        /// Callers may pass forceInitialise false to skip setup entirely.
        /// </summary>
        public void PreProcess(
            IUserStatistics statistics,
            bool forceInitialise = true,
            bool forceInitialiseDocumentImporter = false)
        {
            // In the early-return branch, the only work possible is rebuilding the OneDrive
            // importer. Because && short-circuits, the SharePoint flags are re-evaluated only when
            // forceInitialiseDocumentImporter is true.
            if (forceInitialise == false || _isInitialised == true)
            {
                if (forceInitialiseDocumentImporter
                    && PlatformHelper.ShouldInitialiseSharePoint(
                        _configuration,
                        User,
                        _sharePointUrl,
                        out _isOneDriveEnabled,
                        out _isMigrateDocumentsInClonedTeam))
                {
                    // Makes sure the factory and SharePoint service exist first. The next call
                    // then replaces the document importer unconditionally, even if this call has
                    // just created one.
                    SetSharePointImportInitialisationAttributes(statistics, _sharePointUrl);
                    Log.Trace("Force initialising OneDrive importer for user {0}", User.ImportName);
                    _documentImporter = _sharePointObjectFactory.CreateOneDriveImporter(User, _sharePointService);
                }

                return;
            }

            // For delegate migrations, copies the export counters into the statistics record and
            // moves export-success log entries into the result stores before any import starts.
            if (PlatformHelper.ShouldMigrateDelegates(_configuration))
            {
                UpdateMigrationStatistics(statistics, User.ImportName);
                UpdateExportResult(_configuration, User.ImportName);
            }

            // Must run before the next condition, because it sets _isOneDriveEnabled through its
            // out parameter and that condition reads the flag.
            SetSharePointImportInitialisationAttributes(statistics, _sharePointUrl);

            // The Exchange chain is built only for exports other than the three Google directory
            // or drive platforms, and only when OneDrive import is not enabled.
            if (!_configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleDirectory)
                && !_configuration.MigrationPlatform.Equals(
                    MigrationPlatformExport.GoogleDirectoryStorageTransfer)
                && !_configuration.MigrationPlatform.Equals(MigrationPlatformExport.GoogleDrive)
                && _isOneDriveEnabled == false)
            {
                if (User.IsExchangeItemChecked(_configuration))
                {
                    Log.Debug("Instantiate of exchange service");
                    statistics.UpdateStatus(
                        "[PROCESSING STARTED] Initialising Exchange Service",
                        MigrationState.InProgress);

                    // Logs in with the admin name and password. The mailbox address is the admin
                    // itself for groups and public folders, and otherwise the user's address built
                    // from the import name and the Exchange domain.
                    _exchangeWsUserImporter = new ExchangeWsUserImporter(
                        _configuration,
                        User.ImportName,
                        _configuration.ExchangeWsAdminName,
                        _configuration.ExchangeWsAdminPassword,
                        User.IsGroupOrPublicFolder()
                            ? _configuration.ExchangeWsAdminName
                            : AsUserEmailHelper.ImportExportAsEmailAddress(
                                User.ImportName,
                                _configuration.ExchangeWsDomainName,
                                false),
                        User.Password,
                        User.ObjectType,
                        null
                    );

                    statistics.UpdateStatus("Exchange Service initialised", MigrationState.InProgress);

                    Log.Debug("Instantiate of document uploader");
                    // The scanner is constructed first because the mail importer and user item
                    // importer take it as an argument and share its folder and item tables.
                    _folderScanner = new ExchangeFolderScanner(
                        _configuration,
                        _exchangeWsUserImporter.GetExchangeService(),
                        User);

                    Log.Debug("Instantiate of contact importer");
                    _categoryManager = new CategoryManager(
                        _exchangeWsUserImporter.GetExchangeService(),
                        User);

                    Log.Debug("Instantiate of tasks importer");
                    // Receives _sharePointService, which is still null if SharePoint
                    // initialisation returned early.
                    _mailImporter = new ExchangeMailImporter(
                        _configuration,
                        _exchangeWsUserImporter.GetExchangeService(),
                        User,
                        _folderScanner,
                        _categoryManager,
                        _sharePointService);

                    Log.Debug("Instantiate of appointments importer");
                    // Starts the folder scan at the root picked by GetRootFolder, before the user
                    // item importer is created over the same scanner.
                    _folderScanner.BeginImportScan(GetRootFolder());

                    if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(_configuration.MigrationPlatformImport))
                    {
                        statistics.UpdateStatus(
                            "[PROCESSING STARTED] Instantiate of Exchange Calendar receive interval",
                            MigrationState.InProgress);
                        _categoryManager.Initialize();
                    }

                    _userItemImporter = new UserItemImporter(
                        _configuration,
                        _exchangeWsUserImporter.GetExchangeService(),
                        _folderScanner,
                        User);
                }
            }

            // Set even if no Exchange service was built, so an Exchange-less user is not
            // re-checked on every CheckImport.
            _isInitialised = true;

            statistics.UpdateStatus(
                "[PROCESSING STARTED] Exchange started  processing",
                MigrationState.InProgress);
        }

        /// <summary>
        /// Loads the destination record by user, copies eight export and import counters from a
        /// freshly loaded UserStatistics for the same user, and saves the destination through a
        /// DbAccessFactory store.
        /// </summary>
        private void UpdateMigrationStatistics(IUserStatistics destination, string user)
        {
            destination.Load(user);
            Log.Info("Parent Slave Id: {0}", destination.SlaveId);
            var sourceStatistics = new UserStatistics(user, _configuration, true);
            destination.OtherExportFailure = sourceStatistics.OtherExportFailure;
            destination.OtherExportSuccess = sourceStatistics.OtherExportSuccess;
            destination.OtherImportFailure = sourceStatistics.OtherImportFailure;
            destination.OtherImportSuccess = sourceStatistics.OtherImportSuccess;
            destination.TotalExportFailure = sourceStatistics.TotalExportFailure;
            destination.TotalExportSuccess = sourceStatistics.TotalExportSuccess;
            destination.TotalImportFailure = sourceStatistics.TotalImportFailure;
            destination.TotalImportSuccess = sourceStatistics.TotalImportSuccess;

            var userDb = DbAccessFactory.Create(
                _configuration,
                typeof(UserStatistics),
                null,
                true);
            userDb.Save(destination);
        }

        /// <summary>
        /// Applies one pass to the export results and then to the import results. Each log entry
        /// whose id contains "Export-Success" is loaded into one reused result object and saved to
        /// the main store. It is then deleted from the log unless its Code is 500. Example: three
        /// matching entries, one with Code 500, are all saved, two are deleted, and the 500 entry
        /// stays to be copied again on the next run.
        /// </summary>
        private void UpdateExportResult(Configuration config, string user)
        {
            var sourceResult = new ItemResultExport(config, user);
            var sourceDb = DbAccessFactory.Create(
                config,
                typeof(ItemResultExport),
                user,
                true);
            var sourceLogDb = DbAccessFactory.Create(
                config,
                typeof(ItemResultExport),
                user,
                true,
                true);

            var destinationResult = new ItemResultImport(config, user);
            var destinationDb = DbAccessFactory.Create(
                config,
                typeof(ItemResultImport),
                user,
                true);
            var destinationLogDb = DbAccessFactory.Create(
                config,
                typeof(ItemResultImport),
                user,
                true,
                true);

            foreach (TableEntry entry in sourceLogDb.GetAllEntries())
            {
                if (entry.Id.Contains("Export-Success"))
                {
                    sourceLogDb.Load(sourceResult, entry.Id);
                    sourceDb.Save(sourceResult);
                    // Entries with Code 500 stay in the log store, so a later call saves them
                    // again.
                    if (sourceResult.Code != 500)
                    {
                        sourceLogDb.Delete(entry.Id);
                    }
                }
            }

            // Same move, applied to the import result stores.
            foreach (TableEntry entry in destinationLogDb.GetAllEntries())
            {
                if (entry.Id.Contains("Export-Success"))
                {
                    destinationLogDb.Load(destinationResult, entry.Id);
                    destinationDb.Save(destinationResult);
                    if (destinationResult.Code != 500)
                    {
                        destinationLogDb.Delete(entry.Id);
                    }
                }
            }
        }

        /// <summary>
        /// PreProcess Sharepoint Online
        /// </summary>
        /// <param name="statistics"></param>
        /// <param name="sharePointUrl"></param>
        /// <param name="isO365Group"></param>
        private void SetSharePointImportInitialisationAttributes(
            IUserStatistics statistics,
            string sharePointUrl,
            bool isO365Group = false)
        {
            // Any exception is stored in _ex instead of escaping, and CheckException after the try
            // reports it the same way as failures recorded from the import thread.
            try
            {
                // Returns without creating anything when SharePoint is not needed; the out
                // parameters have still overwritten both flags by then.
                if (!PlatformHelper.ShouldInitialiseSharePoint(
                    _configuration,
                    User,
                    sharePointUrl,
                    out _isOneDriveEnabled,
                    out _isMigrateDocumentsInClonedTeam))
                {
                    return;
                }

                // The first creation here uses resolver flags false and true. ProcessGroup and
                // PostProcess create it with other flags only if it is still null.
                if (_sharePointObjectFactory == null)
                {
                    Log.Debug("OneDrive user/group with alias is initialized", ResourceTextLookup.LookupString(-1681646372));
                    _sharePointObjectFactory = new OneDriveSharePointObjectFactory(
                        new ConfigurationResolver(_configuration, false, true));
                }

                // The status text reports a OneDrive context when either flag is set, and a group
                // SharePoint context otherwise.
                statistics.UpdateStatus(
                    _isOneDriveEnabled || _isMigrateDocumentsInClonedTeam
                        ? "[PROCESSING STARTED] Instantiate of OneDrive context"
                        : "[PROCESSING STARTED] Instantiate of Sharepoint context for group",
                    MigrationState.InProgress);

                // isO365Group forces a new service for the current _sharePointUrl; without it, an
                // existing service is kept even if the url has changed.
                if (_sharePointService == null || isO365Group)
                {
                    _sharePointService =
                        _sharePointObjectFactory.CreateSharePointOnlineService(
                            User,
                            sharePointUrl,
                            false,
                            _isOneDriveEnabled || _isMigrateDocumentsInClonedTeam,
                            statistics);
                    _sharePointService.Initialise(
                        _isOneDriveEnabled || _isMigrateDocumentsInClonedTeam,
                        false);
                }

                // Rebuilt under the same condition, so the importer always wraps the service
                // chosen just above.
                if (_documentImporter == null || isO365Group)
                {
                    Log.Debug("Instantiate of OneDrive service");
                    _documentImporter = _sharePointObjectFactory.CreateOneDriveImporter(
                        User,
                        _sharePointService);
                }
            }
            catch (Exception ex)
            {
                _ex = ex;
            }

            CheckException();
        }

        /// <summary>
        /// Examples: a GoogleDrive import uses Root; a Group or PublicFolder user on another
        /// platform uses PublicFoldersRoot; any other user uses MsgFolderRoot.
        /// </summary>
        private Independentsoft.Exchange.StandardFolder GetRootFolder()
        {
            if (_configuration.MigrationPlatformImport ==
                MigrationPlatformImport.GoogleDrive)
            {
                return StandardFolder.Root;
            }

            if (!User.ObjectType.Equals(UserType.Group)
                && !User.ObjectType.Equals(UserType.PublicFolder))
            {
                return StandardFolder.MsgFolderRoot;
            }

            return StandardFolder.PublicFoldersRoot;
        }

        /// <summary>
        /// Check Import
        /// </summary>
        /// <param name="id"></param>
        /// <param name="messageSize"></param>
        /// <param name="statistics"></param>
        public void CheckImport(
            string id,
            long messageSize,
            IUserStatistics statistics,
            MessageType messageType,
            Dictionary<string, object> keyValues = null)
        {
            // Chat messages skip PreProcess, so buffering chat ids never triggers Exchange setup.
            lock (SyncRoot)
            {
                CheckException();

                if (messageType != MessageType.ChatMessage)
                {
                    PreProcess(statistics);
                }

                switch (messageType)
                {
                    case MessageType.Mail:
                        // A flush happens before the new id is added when the buffered size plus
                        // this message would pass 1 MiB, or when 100 ids are already buffered.
                        // Example: 900 KiB buffered plus a 200 KiB message gives 1100 KiB, which
                        // is over 1024 KiB; the old batch is sent and the new id starts a batch of
                        // 200 KiB.
                        if ((_mailBatchSize + messageSize > 1024L * 1024)
                            || (ExportedMailIds.Count >= 100))
                        {
                            Log.Debug("Processing Mail batch of {0}", ExportedMailIds.Count);
                            // A copy of the list is passed because the buffer is cleared right
                            // after, while the background thread may still be reading its ids.
                            ProcessList(
                                statistics,
                                new List<string>(ExportedMailIds),
                                messageType,
                                _mailBatchSize);
                            ExportedMailIds.Clear();
                            _mailBatchSize = 0L;
                        }

                        ExportedMailIds.Add(id);
                        _mailBatchSize += messageSize;
                        break;
                    case MessageType.Document:
                        // Teams and channel users need their group before any document goes to its
                        // site.
                        EnsureGroupCreated(statistics);

                        // CheckUpdateSharePointSite updates _sharePointUrl for every user type,
                        // but only team channels rebuild the service for the new site; other users
                        // only build it if it is still missing.
                        if (CheckUpdateSharePointSite(keyValues)
                            && User.ObjectType == UserType.TeamChannel)
                        {
                            SetSharePointImportInitialisationAttributes(
                                statistics,
                                _sharePointUrl,
                                true);
                        }
                        else if (_sharePointService == null || _documentImporter == null)
                        {
                            SetSharePointImportInitialisationAttributes(statistics, _sharePointUrl);
                        }

                        Log.Debug("Processing Document batch of {0}", ExportedDocumentIds.Count);

                        // The flush is checked before adding, so the eleventh id sends the first
                        // ten. With ProcessFolders on, ids are never flushed here and wait for
                        // ProcessStoredIds.
                        if (ProcessFolders == false && ExportedDocumentIds.Count >= 10)
                        {
                            Log.Debug("Processing Document batch of {0}", ExportedDocumentIds.Count);
                            ProcessList(
                                statistics,
                                new List<string>(ExportedDocumentIds),
                                MessageType.Document,
                                0L);
                            ExportedDocumentIds.Clear();
                        }

                        ExportedDocumentIds.Add(id);

                        break;
                    case MessageType.ChatMessage:
                        // Chat, planner, tab, rule, rehydration and site metadata ids are only
                        // buffered here; nothing is imported until ProcessStoredIds.
                        ExportedChatMessageIds.Add(id);
                        break;
                    case MessageType.TeamPlan:
                        ExportedTeamPlanIds.Add(id);
                        break;
                    case MessageType.ChannelTab:
                        ExportedTeamChannelTabIds.Add(id);
                        break;
                    case MessageType.MailRule:
                        ExportedMailRulesIds.Add(id);
                        break;
                    case MessageType.PrivateChatRehydrationMessage:
                        ExportedPrivateChatRehydrationMessageIds.Add(id);
                        break;
                    case MessageType.SiteMetadata:
                        ExportedSiteMetadataIds.Add(id);
                        break;
                }
            }
        }

        /// <summary>
        ///     This method will check site from current exported document list,
        /// </summary>
        /// <param name="keyValues"></param>
        private bool CheckUpdateSharePointSite(Dictionary<string, object> keyValues)
        {
            // Returns true and stores the new url when keyValues names a site and the current url
            // is empty or differs ignoring case. Example: current "SiteA" with "sitea" gives
            // false; with "SiteB" it gives true and _sharePointUrl becomes "SiteB". A missing key
            // is filled with the current url, which adds it to the caller's dictionary and makes
            // the comparison equal.
            if (keyValues == null)
            {
                keyValues = new Dictionary<string, object>();
            }

            if (!keyValues.ContainsKey(Constants.SITEURL))
            {
                keyValues.Add(Constants.SITEURL, _sharePointUrl);
            }

            if (keyValues.TryGetValue(Constants.SITEURL, out var siteName) && siteName != null)
            {
                if (string.IsNullOrEmpty(_sharePointUrl))
                {
                    _sharePointUrl = siteName.ToString();
                    return true;
                }

                if (!string.IsNullOrEmpty(_sharePointUrl)
                    && !_sharePointUrl.Equals(siteName.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    _sharePointUrl = siteName.ToString();
                    return true;
                }
            }

            return false;
        }

        public void ProcessStoredIds(
            IUserStatistics statistics,
            MessageType messageType,
            Dictionary<string, object> keyValues = null)
        {
            // Waits for any running batch thread and surfaces its recorded failure before the
            // final batch of any type is imported.
            lock (SyncRoot)
            {
                CheckException();
                JoinImportThread(statistics);

                switch (messageType)
                {
                    case MessageType.Mail:

                        if (_mailImporter != null)
                        {
                            Log.Debug("Start to process final mail batch for Slave={0}");
                            // The final mail batch is imported on the calling thread, not on the
                            // background thread used by ProcessList.
                            _mailImporter.ImportMessageIds(
                                statistics,
                                new List<string>(ExportedMailIds),
                                SetThreadException);
                            ExportedMailIds.Clear();
                            _mailBatchSize = 0L;
                        }
                        else
                        {
                            Log.Debug("Import skipped");
                        }

                        break;
                    case MessageType.Document:
                        // Passes the buffer itself, which ProcessDocumentList clears after
                        // importing.
                        ProcessDocumentList(
                            ExportedDocumentIds,
                            statistics,
                            keyValues);

                        break;
                    case MessageType.ChatMessage:
                        // True means the chat batch was skipped (no team name, channel entry or
                        // site key). The early return leaves the chat ids buffered and skips
                        // CheckException.
                        if (ProcessAndImportChatMessages(statistics, keyValues))
                        {
                            return;
                        }

                        CheckException();
                        ExportedChatMessageIds.Clear();

                        break;
                    case MessageType.TeamPlan:

                        ProcessPlannerPlans(statistics);

                        break;
                    case MessageType.ChannelTab:

                        ProcessChannelApps(statistics);

                        break;
                    case MessageType.MailRule:

                        // Mailbox rules are imported only when rule export is on and the run is a
                        // Google Apps export to an O365Group import; otherwise the rule buffer is
                        // left as it is.
                        if (_configuration.ExportMailboxRules
                            && _configuration.MigrationPlatform
                            == MigrationPlatformExport.GoogleAppsMigration
                            && _configuration.MigrationPlatformImport
                            == MigrationPlatformImport.O365Group)
                        {
                            ProcessMailboxRules(statistics);
                        }

                        break;
                    case MessageType.PrivateChatRehydrationMessage:

                        // Same platform pair is required; other combinations leave the rehydration
                        // buffer filled.
                        if (_configuration.MigrationPlatform
                            == MigrationPlatformExport.GoogleAppsMigration
                            && _configuration.MigrationPlatformImport
                            == MigrationPlatformImport.O365Group)
                        {
                            ProcessPrivateRehydrationMessageChats(statistics);
                        }

                        break;
                }
            }
        }

        private void ProcessPrivateRehydrationMessageChats(IUserStatistics statistics)
        {
            // Returning here does not clear the buffer, so ids gathered while rehydration is off
            // stay in memory.
            if (!_configuration.RehydrateTeamsPrivateChats)
            {
                return;
            }

            // Built with the statistics object from the first call and reused afterwards.
            if (_privateChatRehydrationMessageImporter == null)
            {
                _privateChatRehydrationMessageImporter = new TeamPrivateChatRehydrationMessageImporter(
                    _configuration,
                    User.ImportName,
                    statistics);
            }

            // Runs on the calling thread over the buffer itself, which is cleared only after the
            // import returns.
            _privateChatRehydrationMessageImporter.ImportRehydrationMessages(
                ExportedPrivateChatRehydrationMessageIds,
                true);

            CheckException();
            ExportedPrivateChatRehydrationMessageIds.Clear();
        }

        private void ProcessMailboxRules(IUserStatistics statistics)
        {
            // Needs the folder scanner and Exchange service built by PreProcess. If they were not
            // built, the resulting exception ends in the catch below.
            try
            {
                if (_mailboxRulesImporter == null)
                {
                    var folders = MailRulesBuilder.FoldersToDictionary(_folderScanner.GetMailFolders());
                    var rulesBuilder = new MailRulesBuilder(
                        _configuration,
                        null,
                        folders,
                        null);
                    _mailboxRulesImporter = new ExchangeMailboxRulesImporter(
                        _configuration,
                        statistics,
                        User,
                        _exchangeWsUserImporter.GetExchangeService(),
                        rulesBuilder);
                }

                _mailboxRulesImporter.ImportMailboxRules(ExportedMailRulesIds);
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so a failing rules batch does not stop the
                // rest of the import.
                Log.Error(e, "Error importing mailbox rules");
            }
            finally
            {
                // The buffer is cleared even after a failure, so failed rule ids are not retried.
                ExportedMailRulesIds.Clear();
            }
        }

        private void ProcessPlannerPlans(IUserStatistics statistics)
        {
            if (_teamPlannerbImporter == null)
            {
                // Takes the current _groupId as a string; a group created after this point is not
                // seen by this importer.
                _teamPlannerbImporter = new TeamPlannerImporter(
                    _configuration,
                    statistics,
                    User,
                    _groupId.ToString());
            }

            // Runs synchronously, and CheckException then surfaces any failure recorded during the
            // import before the ids are cleared.
            _teamPlannerbImporter.ImportTeamPlans(ExportedTeamPlanIds);

            CheckException();

            ExportedTeamPlanIds.Clear();
        }

        private void ProcessChannelApps(IUserStatistics statistics)
        {
            if (_teamChannelTabImporter == null)
            {
                // Same single creation with the group id captured at that moment, as for the
                // planner importer.
                _teamChannelTabImporter = new TeamChannelTabImporter(
                    _configuration,
                    statistics,
                    User,
                    _groupId.ToString());
            }

            _teamChannelTabImporter.ImportTeamChannelTabs(ExportedTeamChannelTabIds);

            ExportedTeamChannelTabIds.Clear();
        }

        /// <summary>
        /// Process and Import Microsoft Teams ChatMessages and its Channels
        /// </summary>
        private bool ProcessAndImportChatMessages(
            IUserStatistics statistics,
            Dictionary<string, object> information
        )
        {
            // information must be non-null, so a chat flush from ProcessStoredIds needs keyValues
            // supplied.
            ThrowIf.Argument.IsNull(statistics, nameof(statistics));
            ThrowIf.Argument.IsNull(information, nameof(information));

            Log.Debug("preprocess start {0}", ExportedChatMessageIds.Count);

            if (_sharePointObjectFactory == null)
            {
                _sharePointObjectFactory = new OneDriveSharePointObjectFactory(
                    new ConfigurationResolver(_configuration, false, true));
            }

            if (_groupImporter == null)
            {
                _groupImporter = _sharePointObjectFactory.CreateO365GroupImporter(User, statistics);
            }

            string sourceChatKey;
            // A missing team name makes the method return true, so the caller keeps the chat ids
            // for a later call.
            if (!information.TryGetValue(Constants.TEAMNAME, out var teamName))
            {
                Log.Warn(
                    "Team Name not available for channel importing team {0}",
                    ResourceTextLookup.LookupString(-1681646079)
                );
                return true;
            }

            if (teamName == null)
            {
                throw new ExchangeWSImporterException("Channel cannot be empty");
            }

            sourceChatKey = null;

            // The site key is taken from the group importer's channel map only when the caller
            // gave no SITEURL; otherwise sourceChatKey stays null.
            if (!information.ContainsKey(Constants.SITEURL))
            {
                _groupImporter.Channels.TryGetValue(teamName.ToString(), out sourceChatKey);
            }

            if (!information.TryGetValue(Constants.CHANNELNAME, out var channelName))
            {
                Log.Warn("Channel information not found for the channel {0} {1}", Constants.CHANNELNAME, teamName);

                return true;
            }

            // The value stored under CHANNELNAME must parse as a boolean ("True" or "false",
            // case-insensitive) and becomes IsPrivateChannel; anything else throws.
            if (!bool.TryParse(channelName.ToString(), out var privateChannel))
            {
                throw new ExchangeWSImporterException("Private Channel has wrong Value");
            }

            // Outside direct Teams migration, the channel's site must be known. It is written back
            // into information so that CheckUpdateSharePointSite can switch the SharePoint service
            // to that site.
            if (!_configuration.TeamsDirectMigration)
            {
                if (string.IsNullOrEmpty(sourceChatKey) && User.ObjectType == UserType.TeamChannel)
                {
                    Log.Debug("Source Key/OneDrive not found for key {0} and channel {1}", sourceChatKey, teamName);
                    return true;
                }

                if (!information.ContainsKey(Constants.SITEURL))
                {
                    information.Add(Constants.SITEURL, sourceChatKey);
                }

                if (CheckUpdateSharePointSite(information) && _configuration.TeamsDirectMigration == false)
                {
                    SetSharePointImportInitialisationAttributes(
                        statistics,
                        _sharePointUrl,
                        true);
                }
            }

            var oneThreadoneTeam = false;

            // The stored value is unboxed with a cast, so a value that is not a boolean throws
            // InvalidCastException instead of defaulting to false.
            if (information.TryGetValue(Constants.ONETHREADONETEAM, out var channelValue))
            {
                oneThreadoneTeam = (bool)channelValue;
            }

            // ChatIds gets a copy, so the caller clearing ExportedChatMessageIds afterwards does
            // not change what the group importer receives.
            var schParams = new MicrosoftTeamChannelMessageArgs
            {
                GroupId = _groupId,
                ChannelDetails = information,
                ChatIds = new List<string>(ExportedChatMessageIds),
                IsPrivateChannel = privateChannel,
                ChannelUrl = sourceChatKey,
                OneDriveImporter = _documentImporter,
                SharePointOnlineService = _sharePointService,
                IsLastChannelToProcess = oneThreadoneTeam
            };

            _groupImporter?.ProcessTeamChannelMessages(schParams);

            return false;
        }

        /// <summary>
        /// The current Exchange service importer is not providing the Group Exporting
        /// </summary>
        private void EnsureGroupCreated(IUserStatistics statistics)
        {
            // && binds tighter than ||, so the method returns when a group id is already known, or
            // when the user is neither a MicrosoftTeam nor a TeamChannel.
            if (_groupId != Guid.Empty
                || User.ObjectType != UserType.MicrosoftTeam
                && User.ObjectType != UserType.TeamChannel
            )
            {
                return;
            }

            // The id comes from the import name and import domain; the group is built with an
            // empty member list.
            var groupId = GroupHelper.GetGroupId(User.ImportName, _configuration.ImportDomain);

            var group = new InternalSystemGroup
            {
                Name = User.GivenName,
                Description = User.FamilyName,
                ImportId = User.ImportName,
                ExportUserType = User.ExportObjectType,
                ImportUserType = User.ObjectType,
                Members = new List<InternalSystemGroupMember>(),
                Id = groupId
            };

            // Records the group's export result with code 200 before ProcessGroup creates it on
            // the destination.
            ItemResult.SaveGroupExportResult(
                _configuration,
                statistics,
                groupId,
                User.ImportName,
                "Exchange Service Import", null, 200);

            // ProcessGroup sets _groupId, which makes later calls to this method return at once.
            ProcessGroup(group, statistics);
        }

        /// <summary>
        /// Process the Identifier list. This method should be called
        ///  by some scheduled process that deals with the communication with Import.
        /// </summary>
        private void ProcessList(IUserStatistics statistics, List<string> ids, MessageType type, long mailBatchSize)
        {
            // Waits for the previous batch thread and surfaces its failure before a new thread is
            // started, so at most one batch thread runs at a time.
            JoinImportThread(statistics);
            CheckException();

            ThreadStart threadStart = null;

            switch (type)
            {
                case MessageType.Mail:

                    if (_mailImporter != null)
                    {
                        Log.Debug("Start to process mail batch of {0}", ids.Count);
                        threadStart = () =>
                            {
                                // The import runs inside SemaphoreLocker under the name
                                // "@ProcessMailBatch". The predicate is true only for batches over
                                // 10 MiB. Example: a 12 MiB message added to an empty buffer is
                                // sent as the next flush with mailBatchSize of 12 MiB, so the
                                // predicate is true.
                                SemaphoreLocker.LockAndExecute(
                                    "@ProcessMailBatch",
                                    -1,
                                    () =>
                                    {
                                        _mailImporter.ImportMessageIds(
                                            statistics,
                                            ids,
                                            SetThreadException);
                                    },
                                    () => mailBatchSize > 10L * 1024 * 1024,
                                    string.Empty,
                                    -1);
                            };
                    }
                    else
                    {
                        Log.Debug("Mail Import skipped");
                    }

                    break;
                case MessageType.Document:

                    // Tries to create the document importer on demand; if SharePoint is not needed
                    // it stays null and no thread is started.
                    if (_documentImporter == null)
                    {
                        SetSharePointImportInitialisationAttributes(statistics, _sharePointUrl);
                    }

                    if (_documentImporter != null)
                    {
                        Log.Debug("Start to process document batch of {0}", ids.Count);

                        // PlatformHelper decides between version-batch import and plain document
                        // import from the configuration and the folder flag.
                        if (PlatformHelper.ShouldMigrateVersionsBatch(
                            _configuration,
                            ProcessFolders))
                        {
                            threadStart = () =>
                                _documentImporter.ProcessBatch(
                                    statistics,
                                    ids,
                                    SetThreadException,
                                    SourceStreamGetter,
                                    ProcessFolders,
                                    GetRefreshedFileHash);
                        }
                        else
                        {
                            threadStart = () =>
                                _documentImporter.ProcessDocuments(
                                    statistics,
                                    ids,
                                    SetThreadException,
                                    SourceStreamGetter,
                                    ProcessFolders,
                                    GetRefreshedFileHash,
                                    false);
                        }
                    }

                    break;
            }

            // The thread is kept in _importThread so the next ProcessList or ProcessStoredIds can
            // join it.
            if (threadStart != null)
            {
                _importThread = new Thread(threadStart)
                {
                    Name = ResourceTextLookup.LookupString(-1681645423)
                };
                _importThread.Start();
            }
        }

        public void ProcessCalendar(IUserStatistics statistics)
        {
            // OneDrive users have no Exchange chain, so there is no calendar to import into.
            if (_isOneDriveEnabled == true)
            {
                return;
            }

            // The Exchange importer is null when PreProcess skipped Exchange setup for a
            // non-OneDrive user; the calendar import is then skipped.
            Log.Debug("Skipping process calendar (already done on pre-process step)");
            CheckException();
            // After the first full run this PreProcess call returns early, so it only builds the
            // chain if setup has not run yet.
            PreProcess(statistics);
            _exchangeWsUserImporter?.ImportCalendars(User, statistics, _folderScanner, _categoryManager);
        }

        public void ProcessSites(IUserStatistics statistics)
        {
            // Site processing is not done by this monitor; it only logs a warning.
            Log.Warn(ResourceTextLookup.LookupString(-1681645455));
        }

        public void ProcessTasks(IUserStatistics statistics)
        {
            // Same guard and lazy setup as the calendar import, applied to tasks.
            if (_isOneDriveEnabled == true)
            {
                return;
            }

            Log.Debug("Skipping process tasks (already done on pre-process step)");
            CheckException();
            PreProcess(statistics);
            _exchangeWsUserImporter?.ImportTasks(User, statistics, _folderScanner, _categoryManager);
        }

        public void ProcessContacts(IUserStatistics statistics, bool systemAddressBook)
        {
            // Same guard and lazy setup, applied to contacts.
            if (_isOneDriveEnabled == true)
            {
                return;
            }

            Log.Debug("Start processing contact");
            CheckException();
            PreProcess(statistics);
            _exchangeWsUserImporter?.ImportContacts(User, statistics, _folderScanner);
        }

        public void ProcessUserItems(IUserStatistics statistics)
        {
            Log.Debug("Start processing User Items ...");

            // Runs only when PreProcess built the Exchange chain; the out-of-office call gets the
            // same address that PreProcess built for the mailbox login.
            if (_userItemImporter != null)
            {
                _userItemImporter.ImportSignature(statistics, User.ImportName);
                _userItemImporter.ImportOutOfOffice(statistics, User.ImportName, AsUserEmailHelper.ImportExportAsEmailAddress(User.ImportName, _configuration.ExchangeWsDomainName, false));
            }
        }

        public void ProcessGroup(InternalSystemGroup group, IUserStatistics statistics)
        {
            // Only MicrosoftTeam and TeamChannel users create a group; other user types return
            // without changes.
            if (User.ObjectType == UserType.MicrosoftTeam
                || User.ObjectType == UserType.TeamChannel
            )
            {
                var authMethod = _configuration.ExchangeWsAuthenticationMethod;

                // Any authentication method other than Mapi throws before anything is created.
                if (authMethod != ExchangeWSAuthenticationMethod.Mapi)
                {
                    throw new ExchangeWSImporterException($"Auth method {authMethod} is not supported");
                }

                Log.Debug("Process Group");
                CheckException();

                // This resolver's document flag comes from User.CanMigrateDocuments. It is used
                // only if no earlier method created the factory.
                if (_sharePointObjectFactory == null)
                {
                    _sharePointObjectFactory = new OneDriveSharePointObjectFactory(
                        new SharePoint.Common.ConfigurationResolver(
                            _configuration,
                            false,
                            User.CanMigrateDocuments()));
                }

                if (_groupImporter == null)
                {
                    _groupImporter =
                        _sharePointObjectFactory.CreateO365GroupImporter(User, statistics);
                }

                if (_groupImporter != null)
                {
                    // Stores the created group's id and site url, which later document, planner,
                    // tab and chat imports depend on.
                    var o365Group = _groupImporter.ProcessGroup(group);
                    _groupId = o365Group.GroupId;
                    _sharePointUrl = o365Group.SharePointUrl;
                }
            }
        }

        public void ProcessNotes(IUserStatistics statistics)
        {
            // Same guard and lazy setup as the calendar import, applied to notes.
            if (_isOneDriveEnabled == true)
            {
                return;
            }

            Log.Debug("Skipping process notes (already done on pre-process step)");
            CheckException();
            PreProcess(statistics);
            _exchangeWsUserImporter?.ImportNotes(User, statistics, _folderScanner, _categoryManager);
        }

        public void ProcessDocument(string id, IUserStatistics statistics)
        {
            // With null keyValues the site check compares the current url with itself, so
            // SharePoint objects are only created if missing.
            ProcessDocumentList(new List<string> { id }, statistics, null);
        }

        private void ProcessDocumentList(List<string> ids, IUserStatistics statistics, Dictionary<string, object> keyValues)
        {
            // Runs on the calling thread without joining the background batch thread.
            EnsureGroupCreated(statistics);

            if (CheckUpdateSharePointSite(keyValues)
                && User.ObjectType == UserType.TeamChannel)
            {
                SetSharePointImportInitialisationAttributes(
                    statistics,
                    _sharePointUrl,
                    true);
            }
            else if (_sharePointService == null || _documentImporter == null)
            {
                SetSharePointImportInitialisationAttributes(statistics, _sharePointUrl);
            }

            Log.Debug("Process Document list of {0}", ids.Count);

            // Partial mode ignores ids: it rebuilds the folder structure, then runs a folder pass
            // and a file pass over the whole store, and the id list is still cleared at the end.
            if (_configuration.IsPartialMigration)
            {
                Log.Trace("Execute migration on partial mode");

                var internalDb = DbAccessFactory.Create(
                    _configuration,
                    typeof(InternalDocument),
                    User.ImportName,
                    true);

                OneDrivePartialMigrationUtil.BuildAndSaveFolderStructure(
                    _configuration,
                    User.ImportName,
                    internalDb);

                statistics.UpdateStatus(
                    "[PROCESSING STARTED] Starting partial version check",
                    MigrationState.InProgress);

                _documentImporter?.ProcessDocuments(
                    statistics,
                    null,
                    SetThreadException,
                    SourceStreamGetter,
                    true,
                    GetRefreshedFileHash,
                    false);

                statistics.UpdateStatus(
                    "[PROCESSING STARTED] Starting partial version import",
                    MigrationState.InProgress);

                _documentImporter?.ProcessDocuments(
                    statistics,
                    null,
                    SetThreadException,
                    SourceStreamGetter,
                    false,
                    GetRefreshedFileHash,
                    false);
            }
            else
            {
                // Same choice between version batches and plain documents as in ProcessList, but
                // run synchronously.
                if (PlatformHelper.ShouldMigrateVersionsBatch(_configuration, ProcessFolders))
                {
                    _documentImporter?.ProcessBatch(
                        statistics,
                        ids,
                        SetThreadException,
                        SourceStreamGetter,
                        ProcessFolders,
                        GetRefreshedFileHash);
                }
                else
                {
                    _documentImporter?.ProcessDocuments(
                        statistics,
                        ids,
                        SetThreadException,
                        SourceStreamGetter,
                        ProcessFolders,
                        GetRefreshedFileHash,
                        false);
                }
            }

            CheckException();
            // Clears the list it was given; for ProcessStoredIds this is ExportedDocumentIds
            // itself, which empties the buffer.
            ids.Clear();
        }

        public void PostProcess(IUserStatistics statistics)
        {
            Log.Debug("Post process ...");

            // Failures are logged and not rethrown, so post-processing never fails the user's
            // migration.
            try
            {
                if (_sharePointObjectFactory == null)
                {
                    _sharePointObjectFactory = new OneDriveSharePointObjectFactory(
                        new ConfigurationResolver(
                            _configuration,
                            false,
                            false));
                }

                var graphGroupService = _sharePointObjectFactory.CreateGraphGroupService();
                graphGroupService?.CheckRemoveAdminO365Group(User);
            }
            catch (Exception ex)
            {
                Log.Error(
                    ex,
                    "CheckRemoveAdminO365Group failed, make sure the o365 group still added {0}",
                    ex.Message);
            }
        }

        public void PostExportComplete(IUserStatistics statistics)
        {
            // Does nothing when no document importer was created.
            _documentImporter?.PostImport();
        }

        public bool HadDestinationItem(
           MessageType type,
           string id,
           DateTime? date,
           string sourceId = null)
        {
            // Only mail and chat items are checked, and only against the folder scanner's item
            // table. Without a scanner every item counts as not present.
            if (_folderScanner == null)
            {
                return false;
            }

            if (type == MessageType.Mail || type == MessageType.ChatMessage)
            {
                // An item counts as present when either the hash of its raw id or the hash of its
                // metadata id (built from the import name) is in the table.
                return _folderScanner.GetMailItemTable().Contains(StringUtil.GetTagOrMd5(id))
                    || _folderScanner.GetMailItemTable().Contains(
                        StringUtil.GetTagOrMd5(
                            InternalBase.GetMetadataId(User.ImportName, id)));
            }

            return false;
        }

        public string GetUserStableId(UserConfiguration user)
        {
            // A stable id is resolved only for Mail users imported into O365Group; other
            // combinations get null.
            if (user.ObjectType != UserType.Mail
                || _configuration.MigrationPlatformImport
                != MigrationPlatformImport.O365Group)
            {
                return null;
            }

            var email = EmailAddressUtil.GetEmail(user.ImportName, _configuration.ImportDomain);

            try
            {
                Log.Debug("Loading user {0}", email);

                // If the reader is null, the null-conditional chain yields null; lookup errors are
                // logged and also give null.
                var destUserId = new GraphServiceFactory().CreateServiceReader(
                    new ConfigurationResolver(
                        _configuration,
                        false,
                        false))?.GetUser(email).Id;

                Log.Debug("User {0} id is {1}", email, destUserId);

                return destUserId;
            }
            catch (Exception e)
            {
                Log.Warn(e, "Error resolving destination user {0}, error: {1}", email, e.Message);

                return null;
            }
        }

        public IDictionary<string, long> GetApiStats() => ExchangeService.ApiStats;

        #region IImportMonitor Members

        /// <summary>
        /// These explicit interface members forward to the inherited properties, so callers holding
        /// an IImportMonitor must set them before PreProcess and the Process methods use them.
        /// </summary>
        UserConfiguration IImportMonitor.User
        {
            get => User;
            set => User = value;
        }

        DisposableStreamGetter IImportMonitor.SourceStreamGetter
        {
            get => SourceStreamGetter;
            set => SourceStreamGetter = value;
        }

        GetRefreshedSourceFileHash IImportMonitor.GetRefreshedFileHash
        {
            get => GetRefreshedFileHash;
            set => GetRefreshedFileHash = value;
        }

        bool IImportMonitor.ProcessFolders
        {
            get => ProcessFolders;
            set => ProcessFolders = value;
        }

        #endregion IImportMonitor Members
    }
}
