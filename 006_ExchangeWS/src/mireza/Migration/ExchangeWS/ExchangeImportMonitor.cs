/*
 * Imports one user's, group's or public folder's exported items into an Exchange mailbox and into
 * OneDrive or SharePoint document stores. PreProcess builds the importer objects once, and these
 * are shared by every later call. CheckImport buffers exported ids per message type under
 * _syncRoot and hands full mail or document batches to PersistAll, which imports each batch on a
 * fresh background thread. ProcessStoredIds then imports what is left on the calling thread.
 * PostProcess takes back temporary group memberships and OneDrive administrator rights once the
 * run is over.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS.O365Group;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Holds all importer objects as lazily built fields, so the order of calls matters: User must
    /// be set and PreProcess or EnsureGroupCreated must run before the Process* methods rely on
    /// those fields.
    /// </summary>
    public class ExchangeImportMonitor : MonitorBase, IImportMonitor
    {
        #region Private Fields

        /// <summary>
        /// Set at the end of the first forced PreProcess, even when no Exchange importers were
        /// built, so setup is never retried.
        /// </summary>
        private bool _monitorInitialised;
        /// <summary>
        /// True only after InitialiseDocumentImporter built a DocumentImporter; PostProcess uses it
        /// to decide whether OneDrive administrator rights need removing.
        /// </summary>
        private bool _documentImporterInitialised;
        /// <summary>
        /// Built in PreProcess only for runs with Exchange items checked; the value from its fsz()
        /// is shared by the folder mapper, category manager, mail importer and settings importer.
        /// </summary>
        private ExchangeWsUserImporter _exchangeImporter;
        private ExchangeMailImporter _mailImporter;
        private ExchangeSettingsImporter _settingsImporter;
        private GroupImporter _groupImporter;
        private DocumentImporter _documentImporter;
        private OneDriveMigrator _oneDriveMigrator;
        private FolderMapper _folderMapper;
        private CategoryManager _categoryManager;
        /// <summary>
        /// Recomputed by each ShouldProcessDocuments call; when true, ProcessCalendar,
        /// ProcessTasks, ProcessContacts and ProcessNotes do nothing.
        /// </summary>
        private bool _processDocs;
        /// <summary>
        /// True for Group and PublicFolder objects, whose documents go to a group site rather than
        /// a personal OneDrive.
        /// </summary>
        private bool _processChannels;
        /// <summary>
        /// SharePointUrl returned by ProcessGroup; while empty, ShouldProcessDocuments refuses
        /// document work for groups and public folders.
        /// </summary>
        private string _groupSite;
        /// <summary>
        /// Guid.Empty until ProcessGroup gets a result, so EnsureGroupCreated treats the empty
        /// value as "group not yet created".
        /// </summary>
        private System.Guid _groupId;
        private static readonly Logger _logger = LogManager.GetLogger(StringTable.xp(1968695925));

        #endregion

        #region Public Constructors

        /// <summary>
        /// Only stores the configuration; every importer is created later, once User has been
        /// assigned through the interface property.
        /// </summary>
        public ExchangeImportMonitor(Configuration configuration)
        {
            _configuration = configuration;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// With forceInitialise false, or after the first completed setup, this returns without
        /// doing anything, so repeated calls from each Process* method are cheap.
        /// </summary>
        public void PreProcess(UserStatistics statistics, bool forceInitialise = true)
        {
            if (!_monitorInitialised && forceInitialise)
            {
                // Runs first for two reasons: it sets _processDocs, which the condition below
                // reads, and it creates _oneDriveMigrator, which the mail importer is given.
                InitialiseDocumentImporter(statistics);

                // Exchange importers are built only when the platform is not one of the three
                // listed exports, the run is not document-only, and the user has at least one
                // mailbox item type checked.
                if (!_configuration.MigrationPlatform.Equals(MigrationPlatformExport.COMMSEXPORT) &&
                    !_configuration.MigrationPlatform.Equals(MigrationPlatformExport.HTMLEXPORT) &&
                    !_configuration.MigrationPlatform.Equals(MigrationPlatformExport.IMAPEXPORT)
                    && !_processDocs && ExchangeImportMonitor.IsExchangeItemChecked(false, User, _configuration))
                {
                    _logger.Debug(StringTable.xp(1968695913));
                    statistics.UpdateStatus(StringTable.xp(1968694710), MigrationState.InProgress);
                    // Groups and public folders connect using the admin name as the mailbox
                    // address and pass false as the final flag; ordinary users use their derived
                    // import address and pass true.
                    _exchangeImporter = new ExchangeWsUserImporter(_configuration, User.ImportName,
                        _configuration.ExchangeWsAdminName, _configuration.ExchangeWsAdminPassword,
                        User.IsGroupOrPublicFolder() ? _configuration.ExchangeWsAdminName : AsUserEmailHelper.ImportExportAsEmailAddress(User.ImportName, _configuration.ExchangeWsDomainName, false),
                        User.Password, User.ObjectType != UserType.Group && !(User.ObjectType == UserType.PublicFolder));
                    statistics.UpdateStatus(StringTable.xp(1968694678), MigrationState.InProgress);
                    _logger.Debug(StringTable.xp(1968694665));
                    // The mapper, category manager and mail importer below all take the same fsz()
                    // value, so they share one connection object.
                    _folderMapper = new FolderMapper(_configuration, _exchangeImporter.fsz(), User);

                    _logger.Debug(StringTable.xp(1968694767));
                    _categoryManager = new CategoryManager(_exchangeImporter.fsz(), User);

                    _logger.Debug(StringTable.xp(1968694733));
                    _mailImporter = new ExchangeMailImporter(_configuration, _exchangeImporter.fsz(), User, _folderMapper, _categoryManager, _oneDriveMigrator);

                    _logger.Debug(StringTable.xp(1968694561));
                    // Discovery must run after the mapper exists and before the settings importer,
                    // which receives the populated mapper.
                    _folderMapper.StartDiscovery(GetRootFolder());

                    // Categories are initialised only when the import platform is reported as
                    // newer than 2007; older targets skip this step.
                    if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(_configuration.MigrationPlatformImport))
                    {
                        statistics.UpdateStatus(StringTable.xp(1968694633), MigrationState.InProgress);
                        _categoryManager.Initialize();
                    }

                    _settingsImporter = new ExchangeSettingsImporter(_configuration, _exchangeImporter.fsz(), _folderMapper, User);
                }

                _monitorInitialised = true;
                statistics.UpdateStatus(StringTable.xp(1968694607), MigrationState.InProgress);
            }
        }
        /// <summary>
        /// Creates the OneDrive migrator and document importer together, and only when
        /// ShouldProcessDocuments approves; otherwise both stay null and
        /// _documentImporterInitialised stays false.
        /// </summary>
        private void InitialiseDocumentImporter(UserStatistics d)
        {
            if (ShouldProcessDocuments())
            {
                // The status text depends on whether this is a shared-document or channel run, as
                // opposed to a personal OneDrive run.
                d.UpdateStatus(_processDocs || _processChannels
                    ? StringTable.xp(1968694400)
                    : StringTable.xp(1968694459), MigrationState.InProgress);
                _logger.Debug(StringTable.xp(1968694481));
                // _groupSite is passed through, which is why ProcessGroup must have run first for
                // groups and public folders.
                _oneDriveMigrator = new OneDriveMigrator(_configuration, _configuration.ExchangeWsAdminName, _configuration.ExchangeWsAdminPassword, _configuration.ExchangeWsDomainName,
                    OneDriveHelper.GetCheckSharePointAdminUrl(_configuration.ExchangeWsDomainName, _configuration.SharePointHybrid, _configuration.SharePointAdminUrl),
                    User, _groupSite);
                _oneDriveMigrator.InitializeOneDrive(_processDocs || _processChannels);

                _logger.Debug(StringTable.xp(1968694321));
                _documentImporter = new DocumentImporter(_configuration, User, _oneDriveMigrator);
                _documentImporterInitialised = true;
            }
        }
        /// <summary>
        /// Besides returning the decision, this sets _processDocs and _processChannels as side
        /// effects. Example: platform ONEDRIVE, object type USER, ProcessDocuments true gives
        /// _processDocs false (the object is not SHAREDOCUMENT) and _processesDocuments true, so
        /// the result is true.
        /// </summary>
        private bool ShouldProcessDocuments()
        {
            _processDocs = ((_configuration.MigrationPlatform.Equals(MigrationPlatformExport.HTMLEXPORT) ||
                _configuration.MigrationPlatform.Equals(MigrationPlatformExport.COMMSEXPORT) ||
                _configuration.MigrationPlatform.Equals(MigrationPlatformExport.IMAPEXPORT) ||
                _configuration.MigrationPlatform.Equals(MigrationPlatformExport.MANAGEDEXCHANGEPOP3EXPORT) ||
                _configuration.MigrationPlatform.Equals(MigrationPlatformExport.ONEDRIVE) ||
                _configuration.IsSharePointOnPremise()))
                && User.ObjectType == UserType.SHAREDOCUMENT
                ? User.ProcessDocuments
                : false;


            var _processesDocuments = (_configuration.MigrationPlatform.Equals(MigrationPlatformExport.HTMLEXPORT) ||
                _configuration.MigrationPlatform.Equals(MigrationPlatformExport.COMMSEXPORT) ||
                _configuration.MigrationPlatform.Equals(MigrationPlatformExport.IMAPEXPORT) ||
                _configuration.MigrationPlatform.Equals(MigrationPlatformExport.MANAGEDEXCHANGEPOP3EXPORT) ||
                _configuration.MigrationPlatform.Equals(MigrationPlatformExport.ONEDRIVE) ||
                _configuration.IsSharePointOnPremise())
                ? User.ProcessDocuments
                : false;

            // An ordinary USER with DocumentsMigrationType None counts as a folder run, so it
            // qualifies even when its document flags are off.
            var _processesFolders = (_configuration.DocumentsMigrationType == DocumentMigrationType.None &&
                (User.ObjectType == UserType.USER));

            _processChannels = User.ObjectType == UserType.PublicFolder || User.ObjectType == UserType.Group;

            // A group or public folder with no site yet fails here, before the type check, so no
            // document importer is built for it.
            if (string.IsNullOrEmpty(_groupSite) && _processChannels)
            {
                _logger.Debug(StringTable.xp(1968694290));
                return false;
            }
            return (
                (
               User.ObjectType == UserType.USER ||
               User.ObjectType == UserType.SHAREDOCUMENT ||
               User.ObjectType == UserType.USERDOCUMENT ||
               User.ObjectType == UserType.PublicFolder ||
               User.ObjectType == UserType.Group)
              && (_processDocs ||
               _processesDocuments ||
               _processesFolders || _processChannels));
        }

        /// <summary>
        /// A null user counts as having items checked. Channels count only when the channel export
        /// type is All or Chat, and isExport affects only the log text.
        /// </summary>
        public static bool IsExchangeItemChecked(bool isExport, UserConfiguration user, Configuration configuration)
        {
            if (user == null)
                return true;

            // Example: only ProcessChannels set, with ExportChannelMessageType neither All nor
            // Chat, gives false, so PreProcess builds no Exchange importers.
            bool isExchangeItemChecked = user.ProcessCalendar || user.ProcessContacts || user.ProcessMail || user.ProcessNotes || user.ProcessTasks
                || (user.ProcessChannels && (configuration.ExportChannelMessageType == ExportChatMessage.All
                                                    || configuration.ExportChannelMessageType == ExportChatMessage.Chat));
            _logger.Debug(StringTable.xp(1968694363), isExport ? StringTable.xp(1968695212) : StringTable.xp(1968695231), isExchangeItemChecked);

            return isExchangeItemChecked;
        }

        /// <summary>
        /// Picks the folder where discovery starts: one value for MANAGEDIMAP imports, another for
        /// groups and public folders, and a third for everything else.
        /// </summary>
        private StandardFolder GetRootFolder()
        {
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.MANAGEDIMAP)
                return (StandardFolder)17;

            return User.ObjectType.Equals(UserType.GROUP)
                || User.ObjectType.Equals(UserType.PUBLICFOLDER)
                ? (StandardFolder)11
                : (StandardFolder)10;
        }

        /// <summary>
        /// Stores the provided itemId ready for PersistAll or to be called automatically by PersistAll when a specified number of items are available per message type
        /// </summary>
        public void CheckImport(string id, long messageSize, UserStatistics statistics, MessageType messageType)
        {
            // The lock serialises this method with ProcessStoredIds, since both change the id
            // buffers and _mailBatchSize.
            lock (_syncRoot)
            {
                CheckException();

                // The first id received triggers setup, so importers exist before any batch is
                // persisted.
                PreProcess(statistics);

                switch (messageType)
                {
                    case MessageType.Mail:
                        // The flush happens before adding, once the new message would push the
                        // batch past 1048576 bytes or 100 ids are already held. Example: 900,000
                        // bytes buffered plus a 200,000-byte message gives 1,100,000 > 1,048,576,
                        // so the 900,000-byte batch is flushed and the new message starts the next
                        // batch.
                        if (_mailBatchSize + messageSize > 1048576L
                            || _exportedMailIds.Count >= 100)
                        {
                            _logger.Debug(string.Format(StringTable.xp(1968695185), _exportedMailIds.Count));

                            // A copy is passed because the buffer is cleared right after, while
                            // the background thread still reads its ids.
                            PersistAll(statistics, new List<string>(_exportedMailIds), messageType, _mailBatchSize);

                            _exportedMailIds.Clear();
                            _mailBatchSize = 0;
                        }
                        _exportedMailIds.Add(id);
                        _mailBatchSize += messageSize;
                        break;
                    case MessageType.Document:
                        // The group and its site must exist before documents are imported, because
                        // the document importer is built against _groupSite.
                        EnsureGroupCreated(statistics);
                        _logger.Debug(string.Format(StringTable.xp(1968695275), _exportedDocumentIds.Count));

                        //do individual per item importing if we aren't processing folders
                        //this will alleviate the need for memory and a longer delay before processing
                        if (!ProcessFolders && _exportedDocumentIds.Count >= 10)
                        {
                            _logger.Debug(string.Format(StringTable.xp(1968695078), _exportedDocumentIds.Count));

                            PersistAll(statistics, new List<string>(_exportedDocumentIds), MessageType.Document, 0);

                            _exportedDocumentIds.Clear();
                        }

                        _exportedDocumentIds.Add(id);

                        break;
                    case MessageType.ChatMessage:
                        // Chat ids are never flushed here; they are imported only by
                        // ProcessStoredIds.
                        _exportedChatMessageIds.Add(id);
                        break;
                    default:
                        break;
                }
            }
        }

        public void ProcessStoredIds(UserStatistics statistics, MessageType messageType, Dictionary<string, object> keyValues = null)
        {
            lock (_syncRoot)
            {
                CheckException();

                // Comes before the synchronous import, so the background batch started by
                // PersistAll is dealt with before the remainder is imported.
                JoinImportThread();

                switch (messageType)
                {
                    case MessageType.Mail:
                        {
                            // When PreProcess built no mail importer, the buffered mail ids are
                            // only logged and stay in the buffer.
                            if (_mailImporter != null)
                            {
                                _logger.Debug(StringTable.xp(1968695067));
                                _mailImporter.ImportMessagesByIds(statistics, new List<string>(_exportedMailIds), SetThreadException);

                                _exportedMailIds.Clear();
                                _mailBatchSize = 0;
                            }
                            else
                                _logger.Debug(StringTable.xp(1968695148));
                        }
                        break;
                    case MessageType.Document:
                        EnsureGroupCreated(statistics);

                        // Covers calls that arrive before any document setup, such as when
                        // PreProcess never ran with forceInitialise.
                        if (_oneDriveMigrator == null && _documentImporter == null)
                        {
                            InitialiseDocumentImporter(statistics);
                        }

                        _logger.Debug(string.Format(StringTable.xp(1968695104), _exportedDocumentIds.Count));

                        _documentImporter.ImportDocuments(statistics, new List<string>(_exportedDocumentIds), SetThreadException, SourceStreamGetter, ProcessFolders, GetRefreshedFileHash);
                        // Errors reported through SetThreadException during the import surface
                        // here, before the buffer is cleared.
                        CheckException();
                        _exportedDocumentIds.Clear();
                        break;
                    case MessageType.ChatMessage:
                        _logger.Debug(string.Format(StringTable.xp(1968694929), _exportedChatMessageIds.Count));
                        // Reuses the importer from ProcessGroup when there is one, so the group it
                        // created stays in use.
                        if (_groupImporter == null)
                        {
                            _groupImporter = new GroupImporter(_configuration, statistics, User);
                        }

                        if (_oneDriveMigrator == null && _documentImporter == null)
                        {
                            InitialiseDocumentImporter(statistics);
                        }


                        // _groupId is still Guid.Empty when no group was created for this object
                        // type.
                        _groupImporter.ImportGroupDocuments(_oneDriveMigrator, _documentImporter, _groupId, keyValues, new List<string>(_exportedChatMessageIds));
                        CheckException();

                        _exportedChatMessageIds.Clear();
                        break;
                }
            }
        }

        /// <summary>
        /// Runs its body once per monitor at most: after a successful ProcessGroup, _groupId is no
        /// longer empty. If ProcessGroup gets no result, the next call tries again.
        /// </summary>
        private void EnsureGroupCreated(UserStatistics d)
        {
            if (_groupId == Guid.Empty)
            {
                if (User.ObjectType == UserType.Group || User.ObjectType == UserType.PublicFolder)
                {
                    var id = Core.GroupHelper.GetGroupId(User.ImportName, _configuration.ImportDomain);

                    // The group takes GivenName as its name and FamilyName as its description, and
                    // starts with an empty member list.
                    InternalSystemGroup group = new InternalSystemGroup
                    {
                        Name = User.GivenName,
                        Description = User.FamilyName,
                        ImportId = User.ImportName,
                        ExportUserType = User.ExportObjectType,
                        ImportUserType = User.ObjectType,
                        Members = new List<InternalSystemGroupMember>(),
                        Id = id
                    };

                    // Records a group result with status 200 before the group is imported through
                    // ProcessGroup.
                    ItemResult.SaveGroupExportResult(_configuration, d, id, User.ImportName, StringTable.xp(1968695022), null, 200);

                    ProcessGroup(group, d);
                }
            }
        }

        private void PersistAll(UserStatistics statistics, List<string> ids, MessageType messageType, long batchSize)
        {
            // Deals with the previous thread and re-checks for its failure before starting a new
            // one, so at most one batch thread runs and a failed batch stops further batches.
            JoinImportThread();
            CheckException();

            ThreadStart threadStart = null;

            if (messageType == MessageType.Mail)
            {
                _logger.Debug(string.Format(StringTable.xp(1968694994), ids.Count));
                // The condition given to the semaphore is true only for batches over 10485760
                // bytes. Because CheckImport flushes before passing 1 MiB, that happens only when
                // a single buffered message alone is larger than this, for example one
                // 12,000,000-byte message.
                threadStart = (() => SemaphoreLocker.LockAndExecute(() => _mailImporter.ImportMessagesByIds(statistics, ids, SetThreadException), () => batchSize > 10485760L, -1, StringTable.xp(1968695849), string.Empty, -1));
            }
            else if (messageType == MessageType.Document)
            {
                if (_documentImporter == null)
                {
                    InitialiseDocumentImporter(statistics);
                }

                _logger.Debug(string.Format(StringTable.xp(1968694843), ids.Count));
                // The lambda captures ids, the copy made by the caller, so clearing the buffer
                // does not affect this batch.
                threadStart = (() => _documentImporter.ImportDocuments(statistics, ids, SetThreadException, SourceStreamGetter, ProcessFolders, GetRefreshedFileHash));
            }

            // A new thread is made for each batch and kept in _importThread, so the next
            // PersistAll or ProcessStoredIds can wait for it.
            _importThread = new Thread(threadStart);
            _importThread.Name = StringTable.xp(1968694792);
            _importThread.Start();
        }

        /// <summary>
        /// Skipped for shared-document runs; PreProcess makes sure the Exchange importer and mapper
        /// exist before fte is called.
        /// </summary>
        public void ProcessCalendar(UserStatistics statistics)
        {
            if (!_processDocs)
            {
                _logger.Debug(StringTable.xp(1968680959));
                CheckException();
                PreProcess(statistics);

                _exchangeImporter.fte(User, statistics, _folderMapper, _categoryManager);
            }

        }
        /// <summary>
        /// Site import is not handled by this monitor; it only logs a warning.
        /// </summary>
        public void ProcessSites(UserStatistics statistics)
        {
            _logger.Warn(StringTable.xp(1968694888));
        }

        public void ProcessTasks(UserStatistics statistics)
        {
            if (!_processDocs)
            {
                _logger.Debug(StringTable.xp(1968693667));
                CheckException();

                PreProcess(statistics);

                _exchangeImporter.fth(User, statistics, _folderMapper, _categoryManager);
            }
        }

        public void ProcessContacts(UserStatistics statistics, bool systemAddressBook)
        {
            if (!_processDocs)
            {
                _logger.Debug(StringTable.xp(1968673436));
                CheckException();
                PreProcess(statistics);

                _exchangeImporter.ftg(User, statistics, _folderMapper);
            }
        }

        /// <summary>
        /// Does not call PreProcess itself, so signatures, out-of-office and delegates are imported
        /// only if an earlier call built the settings importer.
        /// </summary>
        public void ProcessUserItems(UserStatistics statistics)
        {
            _logger.Debug(StringTable.xp(1968693658));
            if (_settingsImporter != null)
            {
                _settingsImporter.ImportSignatures(statistics, User.ImportName);
                _settingsImporter.ImportOutOfOffice(statistics, User.ImportName, AsUserEmailHelper.ImportExportAsEmailAddress(User.ImportName, _configuration.ExchangeWsDomainName, false));
                _settingsImporter.ImportDelegates(statistics, User.ImportName);
            }
        }

        /// <summary>
        /// Each call replaces _groupImporter. Its result sets _groupSite and _groupId, which
        /// ShouldProcessDocuments and EnsureGroupCreated depend on; other object types are ignored.
        /// </summary>
        public void ProcessGroup(InternalSystemGroup group, UserStatistics statistics)
        {
            if (User.ObjectType == UserType.Group || User.ObjectType == UserType.PublicFolder)
            {
                _logger.Debug(StringTable.xp(1968693758));
                CheckException();

                _groupImporter = new GroupImporter(_configuration, statistics, User);
                var result = _groupImporter.ImportSystemGroup(group);

                if (result != null)
                {
                    _groupSite = result.SharePointUrl;
                    _groupId = result.GroupId;
                }
                else
                    _logger.Debug(StringTable.xp(1968693717));
            }
        }

        /// <summary>
        /// Relies on PreProcess having built _documentImporter through InitialiseDocumentImporter.
        /// </summary>
        public void ProcessSharePointSite(UserStatistics statistics)
        {
            _logger.Debug(StringTable.xp(1968693559));
            CheckException();
            PreProcess(statistics);

            _documentImporter.ImportSharePointSiteMetadata();
        }

        public void ProcessNotes(UserStatistics statistics)
        {
            if (!_processDocs)
            {
                _logger.Debug(StringTable.xp(1968693529));
                CheckException();

                PreProcess(statistics);

                _exchangeImporter.fti(User, statistics, _folderMapper, _categoryManager);
            }

        }

        /// <summary>
        /// Group permissions are cleaned up first; OneDrive administrator rights are removed only
        /// for personal OneDrive runs, that is when a document importer was built for neither
        /// shared documents nor channels.
        /// </summary>
        public void PostProcess(UserStatistics statistics)
        {
            _logger.Debug(StringTable.xp(1968693616));

            CleanupGroupPermissions();

            //Remove administrator rights from the personal OneDrive
            if (_documentImporterInitialised && !_processDocs && !_processChannels)
            {
                // Each side has its own try block, so a failure on the import side is logged as a
                // warning and the export side is still processed.
                try
                {

                    IOneDriveConfig userOneDriveDetails = new OneDriveConfig(_configuration.ExchangeWsDomainName, User.ImportName,
                        OneDriveHelper.GetCheckSharePointAdminUrl(_configuration.ExchangeWsDomainName, _configuration.SharePointHybrid, _configuration.SharePointAdminUrl), false,
                        _configuration.SharePointHybrid, _configuration.SharePointMySitesUrl, _configuration.SharePointTeamSiteUrl);
                    var onedriveUserService = new OneDriveAdminService(_configuration, _configuration.ExchangeWsAdminName, _configuration.ExchangeWsAdminPassword, _configuration.ExchangeWsDomainName,
                        OneDriveHelper.GetCheckSharePointAdminUrl(_configuration.ExchangeWsDomainName, _configuration.SharePointHybrid, _configuration.SharePointAdminUrl), false, userOneDriveDetails, false);

                    userOneDriveDetails = OneDriveHelper.CheckEmailIsUserId(_configuration, userOneDriveDetails, false, _configuration.ExchangeWsAdminName, _configuration.ExchangeWsAdminPassword, _configuration.ExchangeWsDomainName, OneDriveHelper.GetCheckSharePointAdminUrl(_configuration.ExchangeWsDomainName, _configuration.SharePointHybrid, _configuration.SharePointAdminUrl), false);

                    // Skipped when the resolved OneDrive owner is the admin account itself
                    // (compared ignoring case), or when CheckEmailIsUserId returns null.
                    if (userOneDriveDetails != null && !_configuration.ExchangeWsAdminName.Equals(userOneDriveDetails.UserEmail, StringComparison.InvariantCultureIgnoreCase))
                    {
                        var results = onedriveUserService.GetOneDriveSiteDetails(User.ImportName);
                        onedriveUserService.AddRemoveAdministratorCollection(results.PersonalUrl, false, _configuration.ExchangeWsDomainName);
                    }

                }
                catch (Exception ex)
                {
                    _logger.Warn(StringTable.xp(1968693603) + ex.Message);
                }

                // The export-side cleanup uses the Export settings and the true flag, and applies
                // only when exporting from Exchange WS for an ordinary USER.
                if (_configuration.IsExchangeWsExport() && User.ExportObjectType == UserType.USER)
                {
                    try
                    {
                        IOneDriveConfig userOneDriveDetails = new OneDriveConfig(_configuration.ExchangeWsDomainNameExport, User.ExportName,

                        OneDriveHelper.GetCheckSharePointAdminUrl(_configuration.ExchangeWsDomainNameExport, _configuration.SharePointHybridExport, _configuration.SharePointAdminUrlExport), true,
                        _configuration.SharePointHybridExport, _configuration.SharePointMySitesUrlExport, _configuration.SharePointTeamSiteUrlExport);
                        var exportUpn = User.ExportName;
                        var onedriveUserService = new OneDriveAdminService(_configuration, _configuration.ExchangeWsAdminNameExport,
                        _configuration.ExchangeWsAdminPasswordExport, _configuration.ExchangeWsDomainNameExport,
                        OneDriveHelper.GetCheckSharePointAdminUrl(_configuration.ExchangeWsDomainNameExport, _configuration.SharePointHybridExport, _configuration.SharePointAdminUrlExport), true, userOneDriveDetails, false);

                        userOneDriveDetails = OneDriveHelper.CheckEmailIsUserId(_configuration, userOneDriveDetails, false, _configuration.ExchangeWsAdminNameExport, _configuration.ExchangeWsAdminPasswordExport, _configuration.ExchangeWsDomainNameExport, OneDriveHelper.GetCheckSharePointAdminUrl(_configuration.ExchangeWsDomainNameExport, _configuration.SharePointHybridExport, _configuration.SharePointAdminUrlExport), true);

                        if (userOneDriveDetails != null && !_configuration.ExchangeWsAdminNameExport.Equals(userOneDriveDetails.UserEmail, StringComparison.InvariantCultureIgnoreCase))
                        {
                            var results = onedriveUserService.GetOneDriveSiteDetails(exportUpn);
                            onedriveUserService.AddRemoveAdministratorCollection(results.PersonalUrl, false, _configuration.ExchangeWsDomainNameExport);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(StringTable.xp(1968693434) + ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// O365GroupHelper.PermissionsToRemove is reached through the type, not through this
        /// instance, and its entries are split by IsExport into import-side and export-side
        /// removals.
        /// </summary>
        private void CleanupGroupPermissions()
        {
            // no O365 group cleanup to do
            if (O365GroupHelper.PermissionsToRemove.Count == 0)
                return;

            IGraphServiceFactory graphServiceFactory = new GraphServiceFactory(_configuration);

            IGraphServiceWriter import = null;

            // The import side runs when Graph credentials are set for a Group, when the user is a
            // PublicFolder, or when any import-side entries are recorded.
            if ((!string.IsNullOrEmpty(_configuration.MicrosoftGraphClientId) &&
                !string.IsNullOrEmpty(_configuration.MicrosoftGraphClientSecret) &&
                User.ObjectType == UserType.Group) ||
                (User.ObjectType == UserType.PublicFolder ||
                O365GroupHelper.PermissionsToRemove.Count(d => !d.IsExport) > 0))
            {
                var importArgs = new GraphServiceInitArgs(false, _configuration.MicrosoftGraphPageSize);
                import = graphServiceFactory.CreateServiceWriter(importArgs);

                RemoveGroupPermissions(import, false);
            }

            // Mirrors the import-side check, using the export credentials, the export object type
            // and the entries with IsExport set.
            if ((!string.IsNullOrEmpty(_configuration.MicrosoftGraphClientIdExport) &&
                !string.IsNullOrEmpty(_configuration.MicrosoftGraphClientSecretExport) &&
                User.ExportObjectType == UserType.Group) ||
                (User.ExportObjectType == UserType.PublicFolder ||
                O365GroupHelper.PermissionsToRemove.Count(d => d.IsExport) > 0))
            {
                var exportArgs = new GraphServiceInitArgs(true, _configuration.MicrosoftGraphPageSizeExport);
                import = graphServiceFactory.CreateServiceWriter(exportArgs);

                RemoveGroupPermissions(import, true);
            }
        }
        /// <summary>
        /// Each recorded permission string is compared with two fixed strings: one leads to a
        /// member removal and the other to an owner removal, while any other string is ignored.
        /// </summary>
        private void RemoveGroupPermissions(IGraphServiceWriter writer, bool isExport)
        {
            foreach (var group in O365GroupHelper.PermissionsToRemove.Where(g => g.IsExport == isExport))
            {

                foreach (var user in group.PermissionsAdded)
                {
                    if (StringTable.xp(1968693496).Equals(user))
                    {
                        // Each removal has its own try block, so one failed removal is logged and
                        // the remaining entries are still processed.
                        try
                        {
                            writer.RemoveGroupMember(group.ActiveDirectoryUserId, group.GroupId);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, string.Format(StringTable.xp(1968693485), group.ActiveDirectoryUserId, group.GroupId));
                        }
                    }
                    else if (StringTable.xp(1968693285).Equals(user))
                    {
                        try
                        {
                            writer.RemoveGroupOwner(group.ActiveDirectoryUserId, group.GroupId);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, string.Format(StringTable.xp(1968693290), group.ActiveDirectoryUserId, group.GroupId));
                        }
                    }
                }
            }
        }
        public void PostExportComplete(UserStatistics statistics)
        {
        }

        #endregion

        #region Explicit Interface Properties

        /// <summary>
        /// These explicit members forward to the inherited properties, so a caller using
        /// IImportMonitor sets the same state that the methods above read.
        /// </summary>
        UserConfiguration IImportMonitor.User { get => User; set => User = value; }
        DisposableStreamGetter IImportMonitor.SourceStreamGetter { get => SourceStreamGetter; set => SourceStreamGetter = value; }
        GetRefreshedSourceFileHash IImportMonitor.GetRefreshedFileHash { get => GetRefreshedFileHash; set => GetRefreshedFileHash = value; }
        bool IImportMonitor.ProcessFolders { get => ProcessFolders; set => ProcessFolders = value; }
        #endregion
    }
}
