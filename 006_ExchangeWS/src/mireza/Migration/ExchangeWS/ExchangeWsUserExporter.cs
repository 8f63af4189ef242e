/*
 * Exports one user's Exchange data through Exchange Web Services for a migration run. A resolver
 * built in the constructor creates the ExchangeService in Init, and every export step reads it
 * back through GetService, so Init or SetService must run first. ProcessAccount and ExportItems
 * use the user's object and export types, the import platform and per-user flags to decide which
 * exporters run: user settings, mail, contacts, calendar, tasks, notes, SharePoint documents and
 * team channel messages. Mail, calendar, tasks and notes share one lazily built CategoryManager,
 * and after each step the optional monitor processes what was stored. Public folders are listed
 * separately by walking the folder tree page by page.
 */
using mireza.Migration.Core;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using mireza.Common;
using mireza.Migration.Core.ItemStatus;
using mireza.Migration.ExchangeWS.ServiceResolver;
using mireza.Migration.ExchangeWS.O365Group;
using mireza.Migration.Core.ReportType;
using mireza.Migration.Google;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;

namespace mireza.Migration.ExchangeWS
{
    public partial class ExchangeWsUserExporter : UserExporterBase
    {
        static ExchangeWsUserExporter()
        {
            // Assigned once per type, so every instance logs under this class's name.
            _logger = LogManager.GetLogger(typeof(ExchangeWsUserExporter).Name); 
        }

        IOneDriveServiceReader _odsr;
        private bool _canProcessDocument = true;
        O365Group.IO365GroupsExporterHelper _helper;
        /// <summary>
        /// Builds the ExchangeService on demand from resolver arguments; the constructor only wires
        /// it to an endpoint resolver and tester, and no connection is made until Init.
        /// </summary>
        private readonly ExchangeServiceResolver _exchangeServiceResolver;
        /// <summary>
        /// Created by the first mail, calendar, task or note export that needs it and then reused
        /// by the others, so it keeps the user it was first built with.
        /// </summary>
        private CategoryManager _categoryManager;
		
		private ExchangeService exchangeService { get; set; }

        public ExchangeWsUserExporter(Configuration configuration) : base(configuration)
        {
            this._exchangeServiceResolver = new ExchangeServiceResolver(configuration, new ExchangeEndpointResolver(configuration), new ExchangeEndpointTester());
        }

        internal ExchangeService GetService() => exchangeService;
        internal void SetService(ExchangeService exService) => exchangeService = exService;
        string _unifiedGroupMicrosoftTeamUrl;

        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
            // Result gates most exports in ExportItems; it stays true until this override runs.
            _canProcessDocument = ExchangeImportMonitor.IsExchangeItemChecked(true, _user, _configuration);
        }


        public void Init(ExchangeServiceResolverArgs resolverArgs, bool processSites=false)
        {
            // Replaces any previous service; callers such as ListPublicFolders call this again
            // with their own arguments.
            exchangeService = _exchangeServiceResolver.CreateExchangeService(resolverArgs);
        }

        #region user folder

        public List<UserConfiguration> ListPublicFolders()
        {
            // Public-folder export needs its own connection settings, so the service is rebuilt
            // here before the root folder is read.
            var resolverArgs = ExchangeServiceResolverArgs.FromConfigurationForPublicFolderExport(_configuration);
            Init(resolverArgs);
            var folderRoot = GetService().GetPublicFolderRoot();
            return ListFoldersRecursive(folderRoot.FolderId);
        }

        /// <summary>
        /// Lists every folder below folderId, depth first, as UserConfiguration entries whose names
        /// carry the full backslash path. Results are fetched in pages of 1000, and each folder
        /// found is itself walked through ProcessListFolder.
        /// </summary>
        internal List<UserConfiguration> ListFoldersRecursive(FolderId folderId, UserConfiguration parentFolderUser = null)
        {
            var folders = new List<UserConfiguration>();

            PageView pageView = new IndexedPageView();
            pageView.MaxEntriesReturned = 1000;

            FolderShape folderShape = new FolderShape(ShapeType.AllProperties);

            var folderResponse = ProcessListFolder(folderId, parentFolderUser, ref folders, pageView, folderShape);
            // Keeps requesting pages from the offset the server returns until it reports the last
            // item, so a folder with 2500 children takes three requests (1000, 1000, 500).
            while (!folderResponse.IncludesLastItemInRange)
            {
                pageView = new IndexedPageView(folderResponse.IndexedPagingOffset);
                pageView.MaxEntriesReturned = 1000;

                folderResponse = ProcessListFolder(folderId, parentFolderUser, ref folders, pageView, folderShape);
            }

            return folders;
        }

        private FindFolderResponse ProcessListFolder(FolderId folderId, UserConfiguration parentFolderUser, ref List<UserConfiguration> folders, PageView pageView, FolderShape folderShape)
        {
            // Shallow traversal returns only direct children; depth comes from the recursive call
            // below.
            var response = GetService().FindFolder(folderId, folderShape, pageView, FolderQueryTraversal.Shallow, 0);

            for (int i = 0; i < response.Folders.Count; i++)
            {
                Folder folder = response.Folders[i];

                var folderType = UserType.PublicFolder;
                // A missing or mail class counts as a public folder, an appointment class counts
                // as a calendar, and any other class keeps the PublicFolder default.
                if (string.IsNullOrEmpty(folder.FolderClass) || folder.FolderClass.Equals("IPF.Note"))
                {
                    folderType = UserType.PublicFolder;
                }
                else if (folder.FolderClass.Equals("IPF.Appointment"))
                {
                    folderType = UserType.Calendar;
                }
                var user = new UserConfiguration(_configuration)
                {
                    ObjectType = folderType,
                    ExportObjectType = UserType.PublicFolder
                };
                if (parentFolderUser != null)
                {
                    // Child names build on the parent's, e.g. parent "Sales" and child "Reports"
                    // give "Sales\Reports" for both export and import names.
                    user.ExportName = $"{parentFolderUser.ExportName}\\{folder.DisplayName}";
                    user.ImportName = $"{parentFolderUser.ImportName}\\{folder.DisplayName}";
                }
                else
                {
                    user.ExportName = folder.DisplayName;
                    user.ImportName = folder.DisplayName;
                }

                // Only public-folder entries are returned; calendar folders are left out but their
                // children are still searched below.
                if (folderType.Equals(UserType.PublicFolder))
                {
                    folders.Add(user);
                }

                // process and get the public folders underneath
                folders.AddRange(ListFoldersRecursive(folder.FolderId, user));
            }

            return response;
        }
        #endregion


        public void TestConnection()
        {
            try
            {
                // Reading the Inbox is a simple request that fails when the endpoint or
                // credentials are not usable.
                GetService().GetFolder(StandardFolder.Inbox);
            }
            catch (WebException ws)
            {
                StringBuilder errorMessage = new StringBuilder();
                if (ws.Response != null)
                {
                    if (ws.Response.Headers != null)
                    {
                        // Collects every value of the client-error header and joins them with
                        // commas, e.g. two values give "a,b".
                        var errors = ws.Response.Headers.GetValues("X-EwsClient-Error");
                        string separator = string.Empty;
                        if (errors != null)
                        {
                            foreach (var error in errors)
                            {
                                errorMessage.Append(separator);
                                errorMessage.Append(error);
                                separator = ",";
                            }
                        }
                    }
                    using (var stream = new StreamReader(ws.Response.GetResponseStream()))
                    {
                        var response = stream.ReadToEnd();

                        // An "Unauthorized" response body gets an extra line pointing to tenant
                        // security defaults as a possible cause.
                        if (!string.IsNullOrEmpty(response) && response.Contains("Unauthorized"))
                        {
                            errorMessage.AppendLine();
                            errorMessage.Append(@"May be due to security defaults enforcements (see https://docs.microsoft.com/en-us/azure/active-directory/fundamentals/concept-fundamentals-security-defaults)");
                        }
                    }
                }
                // Only WebException is rewrapped here; other exceptions from GetFolder pass
                // through unchanged.
                throw new Exception($"Connection issue with Exchange CAS server: {ws.Message}\n{errorMessage.ToString()}");
            }

        }

        /// <summary>
        /// True when importing to one of the three Google document platforms a Site whose documents
        /// are selected; such users are routed to document export instead of mail-type exports.
        /// </summary>
        private bool SkipProcessingDocuments(UserConfiguration user)
        {
            return (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleDuo ||
                _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleDrive ||
                _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleGSuite)
                && user.ExportObjectType == UserType.Site
                && user.ProcessDocuments;
        }

        /// <summary>
        /// Same test as SkipProcessingDocuments but for shared and auto-mapped mailboxes.
        /// </summary>
        private bool SkipProcessingSharedMailboxDocuments(UserConfiguration user)
        {
            return (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleDuo ||
                _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleDrive ||
                _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleGSuite)
                && ((user.ExportObjectType == UserType.SharedMailbox || user.ExportObjectType == UserType.AutoMapped)
                && user.ProcessDocuments);
        }

        protected override void ProcessAccount(UserStatistics statistics)
        {
            // In document mode only the document exporter is initialised here; the mail branch
            // below is not taken.
            bool exportMode = IsDocumentExportMode();

            if (exportMode)
            {
                try
                {
                    InitDocumentExporter(_user, _user.UserIdExport);
                }
                catch (Exception inner)
                {
                    statistics.UpdateStatus("An error occurred while calling init gdocs helper", MigrationState.Error);
                    _logger.Error(inner);

                    // Rethrows with the export name so the failing user is identifiable in the
                    // caller's error handling; the status is already set to Error.
                    throw new Exception($"Group: {_user.ExportName}, Action: Process folders. Details: {inner.Message}", inner);
                }
            }
            else
            {
                // User items such as out-of-office, signatures and delegates are exported only for
                // mailbox-like targets that are exported as a Mailbox.
                if (_user.ObjectType == UserType.Mailbox || _user.ObjectType == UserType.SharedMailbox
                        || _user.ObjectType == UserType.AutoMapped || _user.ObjectType == UserType.PublicFolder)
                {
                    if (_user.ExportObjectType == UserType.Mailbox)
                    {
                        ExportUserItems(_user, statistics);
                    }
                }

                if (CanExportDocuments())
                {
                    ExportSharePointDocuments(_user, statistics);
                }
            }
        }

        /// <summary>
        /// Because SkipProcessingDocuments already requires ProcessDocuments, this is true exactly
        /// when the export type is Site, AutoMapped, SharedMailbox or Mailbox and ProcessDocuments
        /// is set.
        /// </summary>
        private bool IsDocumentExportMode()
        {
            return (_user.ExportObjectType == UserType.Site ||
                _user.ExportObjectType == UserType.AutoMapped ||
                _user.ExportObjectType == UserType.SharedMailbox ||
                _user.ExportObjectType == UserType.Mailbox)
                && (SkipProcessingDocuments(_user) || _user.ProcessDocuments);
        }

        private string GetExportEmailAddress(UserConfiguration user)
        {
            if (!StringUtil.IsValidEmail(user.ExportName))
            {
                return user.ExportName + "@" + _configuration.ExchangeWsDomainNameExport;
            }
            return user.ExportName;
        }

        private void ExportPublicFolderMail(UserStatistics statistics, FolderMapper folderMapper)
        {
            if (_user.ProcessMail)
            {
                if (_user.ObjectType == UserType.Mailbox || _user.ObjectType == UserType.Group
                    || _user.ObjectType == UserType.AutoMapped || _user.ObjectType == UserType.SharedMailbox)
                {
                    _logger.Info("Processing mail");
                    // Unlike ExportItems, the mail folders are limited to the user's public folder
                    // paths and to Inbox and Mail folder types.
                    ExportMailItems(_user, statistics, folderMapper, folderMapper.SelectFolderRecords(_user.PublicFolderPaths, new List<BasicFolderType> { BasicFolderType.Inbox, BasicFolderType.Mail }));
                }
            }
        }

        private void ExportItems(UserStatistics statistics, FolderMapper folderMapper)
        {
            // For a Drive-only import every mail-type export is skipped and only documents and
            // team messages below may run.
            if (_configuration.MigrationPlatformImport != MigrationPlatformImport.GoogleDrive)
            {
                if (!SkipProcessingDocuments(_user) && _user.ExportObjectType == UserType.Mailbox
                    && _configuration.MigrationPlatformImport != MigrationPlatformImport.Office365 && _canProcessDocument)
                {
                    ExportUserItems(_user, statistics);
                }

                if (_user.ProcessMail && _canProcessDocument)
                {
                    if (_user.ObjectType == UserType.Mailbox || _user.ObjectType == UserType.Group
                        || _user.ObjectType == UserType.AutoMapped || _user.ObjectType == UserType.SharedMailbox)
                    {
                        if (!SkipProcessingDocuments(_user))
                        {
                            _logger.Info("Processing mail");
                            ExportMailItems(_user, statistics, folderMapper, folderMapper.GetMailFolderRecords());
                        }
                    }
                }

                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleGSuite && _user.IsGroupOrPublicFolder())
                {
                    _logger.Info("Group or public folder: only mail items are processed");
                }

                // With no recoverable items requested on an Office 365 import the method returns
                // here, so contacts, calendar, tasks, notes, documents and team messages are all
                // skipped for this user.
                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.Office365
                    && _configuration.ExchangeWsIncludeRecoverableMailItems == RecoverableItemsMigration.None)
                {
                    _logger.Info("Recoverable items are not included, no further items are processed");
                    return;
                }

                if (_user.ObjectType == UserType.Mailbox && !SkipProcessingDocuments(_user) && _canProcessDocument)
                {
                    ExportContacts(_user, statistics, folderMapper);
                }

                if (!SkipProcessingDocuments(_user) && _canProcessDocument)
                {
                    // Groups and public folders get no calendar export; only mailboxes get tasks
                    // and notes.
                    if (_user.ObjectType != UserType.Group && _user.ObjectType != UserType.PublicFolder)
                    {
                        ExportCalendarItems(_user, statistics, folderMapper);
                    }

                    if (_user.ObjectType == UserType.Mailbox)
                    {
                        ExportTasks(_user, statistics, folderMapper);
                        ExportNotes(_user, statistics, folderMapper);
                    }
                }
            }

            if (CanExportDocuments())
            {
                ExportSharePointDocuments(_user, statistics);
            }

            // Runs after documents so that team messages are exported last for shared mailboxes.
            if (ShouldProcessMicrosoftTeam())
            {
                ProcessMicrosoftTeam(statistics);
            }
        }

        private bool ShouldProcessMicrosoftTeam()
        {
            // True only for users exported as a shared mailbox whose object type is not Contacts,
            // Tasks, PublicFolder or Calendar.
            return _user.ExportObjectType == UserType.SharedMailbox
                && (_user.ObjectType != UserType.Contacts && _user.ObjectType != UserType.Tasks
                && _user.ObjectType != UserType.PublicFolder && !(_user.ObjectType == UserType.Calendar));
        }

        private bool CanExportDocuments()
        {
            return _user.CanMigrateDocuments() || SkipProcessingDocuments(_user);
        }

        private void ExportNotes(UserConfiguration user, UserStatistics statistics, FolderMapper folderMapper)
        {
            // Notes are exported only when the import side is also Exchange Web Services.
            if (user.ProcessNotes && _configuration.IsExchangeWsImport())
            {
                statistics.UpdateStatus("Processing notes", MigrationState.InProgress);
                // The first export that needs categories builds and initialises the manager; later
                // exports reuse it.
                if (_categoryManager == null)
                {
                    _categoryManager = new CategoryManager(GetService(), user);
                    _categoryManager.Initialize();
                }

                _logger.Info("Start export notes");
                var noteExporter = new NoteExporter(_configuration, GetService(), user, folderMapper, _categoryManager);
                noteExporter.ExportNotes(statistics);
                if (_monitor != null)
                {
                    _monitor.ProcessNotes(statistics);
                }
            }
        }

        internal void ExportMailItems(UserConfiguration user, UserStatistics statistics, FolderMapper folderMapper, List<FolderInfo> folders)
        {
            if (user.ProcessMail)
            {
                statistics.UpdateStatus("Processing mail", MigrationState.InProgress);
                if (_categoryManager == null)
                {
                    _categoryManager = new CategoryManager(GetService(), user);
                    _categoryManager.Initialize();
                }

                _logger.Info("Start export mail");
                var emailExporter = new EmailExporter(_configuration, GetService(), folderMapper, user, _categoryManager, _monitor);
                // The exporter receives the folder list chosen by the caller, which is all mail
                // folders or the public-folder subset.
                emailExporter.Export(statistics, folders);
                if (_monitor != null)
                {
                    _monitor.ProcessStoredIds(statistics, MessageType.Mail, null);
                }
            }
        }

        internal void ExportUserItems(UserConfiguration user, UserStatistics statistics)
        {
            statistics.UpdateStatus("Processing user items", MigrationState.InProgress);
            _logger.Info("Start export user items");
            var itemMigrator = new ExchangeWsItemMigrator(_configuration, GetService(), user);
            // Out-of-office and delegates need a full address, built from the export name when it
            // is not one already.
            itemMigrator.MigrateOutOfOffice(statistics, GetExportEmailAddress(user));
            itemMigrator.MigrateSignatures(statistics);
            itemMigrator.MigrateDelegates(statistics, GetExportEmailAddress(user));
            if (_monitor != null)
            {
                _monitor.ProcessUserItems(statistics);
            }
        }

        internal void ExportCalendarItems(UserConfiguration user, UserStatistics statistics, FolderMapper folderMapper)
        {
            if (user.ProcessCalendar)
            {
                statistics.UpdateStatus("Processing calendar", MigrationState.InProgress);
                if (_categoryManager == null)
                {
                    _categoryManager = new CategoryManager(GetService(), user);
                    _categoryManager.Initialize();
                }

                _logger.Info("Start export calendar");
                var calendarMigrator = new CalendarMigrator(_configuration, GetService(), user, folderMapper, _categoryManager);
                calendarMigrator.ExportCalendars(statistics);
                if (_monitor != null)
                {
                    _monitor.ProcessCalendar(statistics);
                }
            }
        }

        internal void ExportContacts(UserConfiguration user, UserStatistics statistics, FolderMapper folderMapper)
        {
            if (user.ProcessContacts)
            {
                statistics.UpdateStatus("Processing contacts", MigrationState.InProgress);
                _logger.Info("Start export contacts");
                var contactExporter = new ContactExporter(_configuration, GetService(), user, folderMapper);
                contactExporter.ExportUser(statistics);
                if (_monitor != null)
                {
                    // The false argument is passed on to the monitor unchanged; its meaning is
                    // decided by the monitor.
                    _monitor.ProcessContacts(statistics, false);
                }
            }
        }

        internal void ExportTasks(UserConfiguration user, UserStatistics statistics, FolderMapper folderMapper)
        {
            if (user.ProcessTasks)
            {
                statistics.UpdateStatus("Processing tasks", MigrationState.InProgress);
                if (_categoryManager == null)
                {
                    _categoryManager = new CategoryManager(GetService(), user);
                    _categoryManager.Initialize();
                }

                _logger.Info("Start export tasks");
                var taskExporter = new TaskFolderExporter(_configuration, GetService(), user, folderMapper, _categoryManager);
                taskExporter.ExportTasks(statistics);
                if (_monitor != null)
                {
                    _monitor.ProcessTasks(statistics);
                }
            }
        }

        internal void ExportSharePointDocuments(UserConfiguration user, UserStatistics statistics)
        {
            // Documents are read only when the export platform is SharePoint; for any other
            // platform this method does nothing.
            if (_configuration.MigrationPlatform == MigrationPlatformExport.SharePoint)
            {
                if (SkipProcessingDocuments(_user) || _user.ProcessDocuments)
                {
                    statistics.UpdateStatus("Processing documents", MigrationState.InProgress);
                    _logger.Info("Start export documents");
                    // The worker reads through _odsr and moves documents in batches of
                    // SharePointBatchSizeExport.
                    var importWorker = new OneDriveImportWorker(_configuration, _odsr, user, _monitor, statistics);
                    importWorker.StartMigration(_configuration.SharePointBatchSizeExport);
                    if (_monitor != null)
                    {
                        _monitor.ProcessStoredIds(statistics, MessageType.Document, null);
                    }

                    // Sharing-link notices are sent only after the documents are stored, since
                    // they are read from records written during that run.
                    if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport) && _configuration.NotifySharingLinkMembers)
                    {
                        SendNotificationSharingLink();
                    }
                }
            }
        }

        private void ProcessUnifiedGroupSites(UserStatistics statistics)
        {
            _helper = new O365GroupExporterHelper(_configuration);
            _helper.ProcessGroup(statistics, _user, _monitor);
            // Keeps the team address found for the group; the helper itself is kept so
            // ProcessMicrosoftTeam can export channel messages later.
            _unifiedGroupMicrosoftTeamUrl = _helper.UnifiedGroupMicrosoftTeamUrl;
        }

        private void ProcessMicrosoftTeam(UserStatistics statistics)
        {
            statistics.UpdateStatus("Processing Microsoft Team", MigrationState.InProgress);
            // Channel messages need a monitor, a helper set by ProcessUnifiedGroupSites and a
            // message type other than None; otherwise only the status changes.
            if (_monitor != null && _helper != null && _configuration.ExportChannelMessageType != ExportChatMessage.None)
            {
                _helper.ExportChannelMessages();
            }
        }

        private void SendNotificationSharingLink()
        {
            try
            {
                // Repeats the caller's flag check so that a direct call still sends nothing when
                // notifications are off.
                if (!_configuration.NotifySharingLinkMembers)
                {
                    return;
                }

                // Records are read from the store keyed by the user's import name.
                var db = DbAccessFactory.Create(_configuration, typeof(InternalSharingLinkNotification), _user.ImportName);
                var notificationItems = db.GetObjects<InternalSharingLinkNotification>();

                if (notificationItems == null || !notificationItems.Any())
                {
                    _logger.Trace("No sharing link records to retrieve from the database");
                    return;
                }

                Chilkat.Email chilkatEmailMessage;
                var gmailClient = new GoogleEmailSendService();
                var messageSubject = $"[Google Docs Management] Introducing Google’s sharing controls - your {_user.ExportName} sites do not apply inherited permissions";
                var message = @"Hi there,<br><br>We’ve recently noticed that the following file's were shared with Internal visibility under the Sites Documents (<a href='https://developers.google.com/workspace/drive/api/v3/reference/permissions'>More details</a>). Below you can find all the shared files:<p>{0}</p><br>You can expect a file to be shared with the mentioned users in your Google Workspace under the My Drive folder.<br><br>Let us know if you have any additional questions.<br><br>Thanks,<br><br>Google<br><br>";

                // One message goes to each sharing user, listing every file recorded for that
                // address.
                foreach (var email in notificationItems.GroupBy(d => d.SharingUserEmail))
                {
                    try
                    {
                        var m = string.Join("", email.Distinct().Select(d =>
                        {
                            // Titles and URLs are HTML-encoded before being placed in the markup,
                            // so a title containing "<" shows as text.
                            return "<div style='margin-left:20px'><span>" + WebUtility.HtmlEncode(d.FileTitle) + "</span> <a href='" + WebUtility.HtmlEncode(d.FileUrl) + "'>" + WebUtility.HtmlEncode(d.FileUrl) + "</a></div><br>";
                        }));

                        // The template holds a single {0} placeholder, which receives the joined
                        // file list.
                        var body = string.Format(message, m);

                        chilkatEmailMessage = new Chilkat.Email
                        {
                            Subject = messageSubject
                        };
                        // The plain-text part is the same markup with "<html>" and "<br>" removed;
                        // the HTML part wraps the body in an opening html tag.
                        chilkatEmailMessage.SetTextBody(body.Replace("<html>", string.Empty).Replace("<br>", string.Empty), "text/html");
                        chilkatEmailMessage.SetHtmlBody("<html>" + body + "<br>");
                        string to = email.Key;
                        chilkatEmailMessage.AddTo(string.Empty, to);

                        gmailClient.SendEmail(_configuration, chilkatEmailMessage);
                    }
                    catch (Exception inner)
                    {
                        // A failed send is logged and the loop moves on to the next recipient.
                        _logger.Error(inner, "An error occurred while sending mail to " + email.Key);
                    }
                }

                // The stored records are cleared after the loop even when some sends failed, so
                // those notices are not retried.
                db.Clear();
            }
            catch (Exception ex)
            {
                // Any other failure, including reading the store, is logged and does not stop the
                // export.
                _logger.Error(ex, $"Unexpected error occurred while sending sharing link with external notification from the data base");
            }
        }
    }
}
