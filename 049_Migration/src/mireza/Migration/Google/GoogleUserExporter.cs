/*
 * Exports one Google Workspace account by handing each kind of content (settings, mail, chats,
 * contacts, calendars, tasks, spaces, drive, groups) to its own exporter, based on the user's
 * flags, its object types and the import platform. Process resolves the export address and builds
 * the Google services, then passes control to the base Process. ProcessAccount and
 * ProcessAccountFailedItems each start with PrependAccount. PrependAccount resolves the address
 * again, rebuilds the services, checks the settings for conflicts and loads the cached domain
 * users, whose domains are added to DomainReplacer.SourceDomains. State shared across methods
 * includes UserEmail, the service fields and _monitor.ProcessFolders, and ProcessDocuments also
 * rewrites _user.DocumentsPath while it runs.
 */
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Common.Utils;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Groups;
using mireza.Migration.Google.Export;
using mireza.Migration.Google.PeopleApi;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Linq;
using System.Net;

namespace mireza.Migration.Google
{
    /// <summary>
    ///     Exports the mail, chats, settings, contacts, calendars, tasks, spaces and drive items of a Google account.
    /// </summary>
    public class GoogleUserExporter : GMailMigratorBase
    {
        /// <summary>
        /// Runs once, before this type is first used, and gives the logger this class's name.
        /// </summary>
        static GoogleUserExporter()
        {
            _logger = NLog.LogManager.GetLogger(nameof(GoogleUserExporter));
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="GoogleUserExporter" /> class.
        /// </summary>
        /// <param name="configuration">App configuration.</param>
        public GoogleUserExporter(Configuration configuration)
            : base(configuration)
        {
        }

        /// <summary>
        ///     Starts the export process
        /// </summary>
        /// <returns>
        ///     The result status of the user export.
        /// </returns>
        /// <seealso cref="GoogleUserExporter.ProcessAccount" />
        public override ResultStatus Process(UserConfiguration user)
        {
            // The address has to be resolved before SetupServices, because the people service
            // wrapper is built with UserEmail.
            UserEmail = GoogleAddressUtil.GetEmail(user, _configuration, Direction.Export);
            SetupServices();

            return base.Process(user);
        }

        /// <summary>
        ///     Processes failed email items.
        /// </summary>
        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
            // Resolves the address, rebuilds the services and runs the setting checks, so a
            // conflicting configuration throws before any retry starts.
            PrependAccount(statistics);

            // Mail is retried only for User exports whose object type is User, Alias,
            // MicrosoftTeam or Privilege (see IsUserExportAccountProcess).
            if (_user.ProcessMail && IsUserExportAccountProcess())
            {
                _logger.Info("Failed Mails only for ExportObjectType == User.");

                // Fetches the failed items recorded for this import name, of type Mail, under the
                // export name shown in the statistics.
                var items = GetFailedItemManager().GetFailedItems(_configuration, _user.ImportName, MessageType.Mail,
                    statistics.UserExportName);
                
                if (items.IsNullOrEmpty())
                {
                    _logger.Debug("No failed items for {0}.", _user.ImportName);
                }
                else
                {
                    // The using block disposes the exporter as soon as the retry finishes.
                    using (var emailExporter = new GmailExporter(_configuration, _user,
                               statistics, _monitor, GetFailedItemManager()))
                    {
                        emailExporter.RetryFailedItems(items);
                    }
                }
            }

            // The drive retry uses a wider platform test than ProcessAccount: any Google import as
            // PlatformHelper judges it, plus both cloud storage cases.
            if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport) ||
                _configuration.MigrationPlatformImport == MigrationPlatformImport.CloudStorageImports ||
                _configuration.IsCloudStorageImport())
            {
                if (!_user.CanMigrateDocuments())
                {
                    // The drive block is the last step, so returning here only skips the drive
                    // retry.
                    return;
                }

                _logger.Info("Google Drive Failed Migrate items for {0}/{1}.", _user.ImportName,
                    statistics.UserExportName);

                var items = GetFailedItemManager().GetFailedItems(_configuration, _user.ImportName,
                    MessageType.Document, statistics.UserExportName);
                if (items.IsNullOrEmpty())
                {
                    _logger.Debug("No failed items for {0}.", _user.ImportName);
                    return;
                }

                _logger.Trace("Failed Google Drive items {items}", items?.Count());

                // In MAAS mode folders are not processed during a retry; otherwise they are.
                // ExportDocuments always sets this flag to true on its own.
                if (MigrationModeResolver.IsMaasMigrationMode)
                {
                    _monitor.ProcessFolders = false;
                }
                else
                {
                    _monitor.ProcessFolders = true;
                }

                // The owner email is looked up only for User exports and is null for every other
                // export type.
                using (var driveExporter = new DriveDocumentExporter(_configuration, _user, adminService,
                           new GoogleDriveAclReader(_configuration),
                           _user.ExportObjectType == UserType.User ? adminService.GetUserEmail(_user.ExportName) : null,
                           statistics,
                           _monitor, true, GetFailedItemManager()))
                {
                    driveExporter.RetryFailedItems(items);
                }
            }
        }

        /// <summary>
        /// Loads the cached domain users, adds their domains to the replacer, and for User exports
        /// fails when the export address is not among the cached users.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
            statistics.UpdateStatus("Getting user domain information.", MigrationState.InProgress);

            adminService.LoadCachedUsers(_user.ImportName,
                out System.Collections.Generic.Dictionary<string, string> userNames,
                out System.Collections.Generic.Dictionary<string, string> batchNames,
                UpdateUserCountInfo, true);

            var sourceDomains =
                    new System.Collections.Generic.HashSet<string>(
                        userNames.Keys.Select(StringUtil.GetEmailDomainPart)
                            .Distinct()
                            .Where(s => !string.IsNullOrEmpty(s)),
                        StringComparer.OrdinalIgnoreCase);

            DomainReplacer.SourceDomains.UnionWith(sourceDomains);

            // Checking of User exists
            if (user.ExportObjectType == UserType.User)
            {
                // The match depends on the comparer of the returned dictionary and uses the
                // UserEmail set by Process or PrependAccount.
                if (!userNames.ContainsKey(UserEmail))
                {
                    throw new GoogleExporterException("User not found on Google Workspace.");
                }
            }
        }

        /// <summary>
        /// Builds the export-side Gmail settings, admin and people services. This replaces whatever
        /// services were set up before, which is why each PrependAccount call recreates them.
        /// </summary>
        private void SetupServices()
        {
            gmailSettingsService = new GMailSettingsService(_configuration, true);
            adminService = GoogleAdminServiceFactory.GetAdminService(
                _configuration, _configuration.GoogleExportDomain, _configuration.GoogleExportAdminName, true);

            peopleService =
                new GooglePeopleServiceWrapper(_configuration, UserEmail, true);

            // This is a global ServicePointManager setting, so it affects every HTTP endpoint in
            // the process and not just this exporter.
            ServicePointManager.MaxServicePoints = 100;
        }

        /// <summary>
        /// Sets up services for the configured test account and test domain without a user
        /// configuration, so _user stays as it was.
        /// </summary>
        public void InitTests()
        {
            TestDomain = _configuration.GoogleExportDomain;
            UserEmail = _configuration.GoogleExportTestName;
            SetupServices();
        }

        /// <summary>
        /// Consumer Gmail source: signs in to the configured test account's mailbox over IMAP (as
        /// the IMAP export does) and lists its folders; a failed sign-in throws.
        /// </summary>
        public void TestConsumerImapConnection()
        {
            // The test name is used only when no address has been set yet, so an address set
            // earlier by Process or InitTests is kept.
            if (string.IsNullOrEmpty(UserEmail))
            {
                UserEmail = _configuration.GoogleExportTestName;
            }

            TestImapConnection();
        }

        /// <summary>
        /// Progress callback passed to LoadCachedUsers. messageFormat is used as the key to look up
        /// the statistics record that gets updated.
        /// </summary>
        private void UpdateUserCountInfo(string messageFormat, long userObjectCount,
            long activeUserCount, long sharedMailBoxObjectCount)
        {
            // Store count information  of scanned users
            UserStatistics userstatistics =
                StatisticsManager.GetUserStatistics(_configuration, messageFormat);
            // When both the user count and the shared-mailbox count are -1, the scan is reported
            // as finished. For example, (-1, 250, -1) reports 250 available licenses, while (40,
            // 0, 3) reports 40 user objects found.
            if (userObjectCount == -1 && sharedMailBoxObjectCount == -1)
            {
                userstatistics.UpdateStatus(
                    string.Format(
                        "Completed scan of Google Workspace account, {0} available user licenses found in the domain.",
                        activeUserCount), MigrationState.InProgress);
            }
            else
            {
                userstatistics.UpdateStatus(
                    string.Format("Found {0} user objects, on Google Workspace account.", userObjectCount),
                    MigrationState.InProgress);
            }
        }

        /// <summary>
        /// Runs the export steps in a fixed order: settings, mail, chats, then contacts, calendars,
        /// tasks, spaces and drive. Group objects on a GoogleApps import, Azure storage imports and
        /// group exports stop partway through. The batchNames loaded here are what decide whether
        /// calendars and tasks are skipped.
        /// </summary>
        protected override void ProcessAccount(UserStatistics statistics)
        {
            // Retrieve number of users and shared mailbox count from export domain.
            adminService.LoadCachedUsers(_user.ImportName, out System.Collections.Generic.Dictionary<string, string> userNames, out System.Collections.Generic.Dictionary<string, string> batchNames, UpdateUserCountInfo, true);

            // Prepend Account Statistics Data
            PrependAccount(statistics);

            // User settings are exported only when the target is neither cloud storage nor Azure
            // storage, and only for User objects that are not Vault exports.
            if (!_configuration.IsCloudStorageImport() && _configuration.MigrationPlatformImport != MigrationPlatformImport.AzureStorage
                && _user.ObjectType == UserType.User && _user.ExportObjectType != UserType.Vault)
            {
                // On an Exchange Web Services import, settings are skipped when the user's
                // Exchange item check fails.
                if (_configuration.IsExchangeWsImport() && !_user.IsExchangeItemChecked(_configuration))
                {
                    _logger.Debug("User will be skipped: IsExchangeItemChecked: {userName}.", _user.ExportName);
                }
                else
                {
                    ProcessUser(statistics);
                }
            }

            if (_user.ProcessMail && IsUserExportAccountProcess())
            {
                _logger.Info("Migrate Mails for Export User.");

                ProcessMails(statistics);
            }

            // Either the user flag or the global setting turns on chats, but only user export
            // accounts get them.
            if (_user.ProcessGoogleChat || _configuration.GoogleExportMigrateChats)
            {
                if (IsUserExportAccountProcess())
                {
                    _logger.Info("Migrete Google Chats for Export User.");

                    ProcessChats(statistics);
                }
            }

            // Both early returns below skip contacts, calendars, tasks, spaces and drive. Mail and
            // chats have already run by this point.
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps &&
                _user.ObjectType == UserType.Group)
            {
                _logger.Info("Processing user is Group, no need to process Calendars/Tasks.");
                return;
            }

            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.AzureStorage)
            {
                _logger.Info("This migration does not need to process Calendars/Tasks.");
                return;
            }

            // A group export replaces all of the remaining steps.
            if (IsGroupExport())
            {
                ProcessGroup(statistics);
                return;
            }

            if (IsHangoutsContacts())
            {
                _logger.Info("Migrating Google Contacts.");
                ExportContacts(statistics);

                if (_monitor != null)
                {
                    _monitor.ProcessContacts(statistics, false);
                }
            }

            if (IsCalendar())
            {
                // A user listed in batchNames does not get calendar or task migration, and the
                // skip is logged at error level.
                if (!batchNames.ContainsKey(_user.ExportName))
                {
                    _logger.Info("Migrating Google Calendars.");
                    ProcessGoogleCalendar(statistics);
                    if (_monitor != null)
                    {
                        _monitor.ProcessCalendar(statistics);
                    }
                }
                else
                {
                    _logger.Error("Skipping Calendar Migration for {userName}", _user.ExportName);
                }
            }

            if (IsTasks())
            {
                if (!batchNames.ContainsKey(_user.ExportName))
                {
                    _logger.Info("Migrating Google Tasks.");
                    ExportTasks(statistics);

                    if (_monitor != null)
                    {
                        _monitor.ProcessTasks(statistics);
                    }
                }
                else
                {
                    _logger.Error("Skipping  'Tasks' Migration for {userName}", _user.ExportName);
                }
            }

            if (IsChannelProcess())
            {
                _logger.Info("Migrating Google Sites.");
                ExportSitePages(statistics);
            }

            // This throws only after the earlier steps have already run, so the exports completed
            // before it are not undone.
            if (IsSite())
            {
                throw new GoogleExporterException(
                    "Sorry, the system is not able to Migrate Sites on Google Workspace-Google Workspace migration.");
            }

            // Drive export here needs the GoogleApps platform exactly, unlike the broader Google
            // test used in the failed-item retry.
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps ||
                _configuration.MigrationPlatformImport == MigrationPlatformImport.CloudStorageImports ||
                _configuration.IsCloudStorageImport())
            {
                if (_user.CanMigrateDocuments())
                {
                    _logger.Info("Migrating Google Drive.");
                    ProcessDocuments(statistics);
                }
            }
        }

        /// <summary>
        /// Recomputes UserEmail and the services from _user, so it gives a consistent state even
        /// when called without Process having run first.
        /// </summary>
        private void PrependAccount(IUserStatistics statistics)
        {
            UserEmail = GoogleAddressUtil.GetEmail(_user, _configuration, Direction.Export);
            SetupServices();

            // Both checks throw GoogleExporterException before any users are loaded or any status
            // is changed.
            Verify();
            VerifyDriveSettings();
            _logger.Info("CheckExportType Verify -> {0}", _user.ExportObjectType.ToString("F"));
            _logger.Info("ProcessMail {0}; ProcessCalendar {1}; ProcessContacts {2}", _user.ProcessMail, _user.ProcessCalendar, _user.ProcessContacts);

            statistics.UpdateStatus("Getting user domain information.", MigrationState.InProgress);

            adminService.LoadCachedUsers(_user.ImportName,
                out System.Collections.Generic.Dictionary<string, string> userNames,
                out System.Collections.Generic.Dictionary<string, string> batchNames,
                UpdateUserCountInfo, true);

            var sourceDomains =
                    new System.Collections.Generic.HashSet<string>(
                        userNames.Keys.Select(StringUtil.GetEmailDomainPart)
                            .Distinct()
                            .Where(s => !string.IsNullOrEmpty(s)),
                        StringComparer.OrdinalIgnoreCase);

            DomainReplacer.SourceDomains.UnionWith(sourceDomains);

            statistics.UpdateStatus("Retrieved user domain information.", MigrationState.InProgress);
        }

        /// <summary>
        /// True only for a GoogleApps import with sites enabled on a User object that is not a
        /// Vault export.
        /// </summary>
        private bool IsSitesProcess()
        {
            return _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps &&
                   _user.ProcessSites && _user.ObjectType == UserType.User && _user.ExportObjectType != UserType.Vault;
        }

        /// <summary>
        /// True for a Vault export on a GoogleApps import when the export and import domains match,
        /// ignoring case.
        /// </summary>
        private bool IsSite()
        {
            return _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps &&
                   _configuration.ExportDomain.Equals(_configuration.ImportDomain,
                       StringComparison.OrdinalIgnoreCase) && _user.ExportObjectType == UserType.Vault;
        }

        private bool IsTasks()
        {
            // Tasks need the flag, a User object and a non-Vault export.
            return _user.ProcessTasks && _user.ObjectType == UserType.User && _user.ExportObjectType != UserType.Vault;
        }

        private bool IsCalendar()
        {
            // Unlike tasks and contacts, calendars do not require a User object, which lets
            // Resource accounts through.
            return _user.ProcessCalendar && _user.ExportObjectType != UserType.Vault;
        }

        private bool IsHangoutsContacts()
        {
            return _user.ProcessContacts && _user.ObjectType == UserType.User && _user.ExportObjectType != UserType.Vault;
        }

        private bool IsGroupExport()
        {
            // Example: export type SharedMailbox with object type Alias gives true, while export
            // type User never does.
            return (_user.ExportObjectType == UserType.Alias || _user.ExportObjectType == UserType.SharedMailbox) &&
                   (_user.ObjectType == UserType.Alias || _user.ObjectType == UserType.MicrosoftTeam || _user.ObjectType == UserType.Privilege);
        }

        private bool IsChannelProcess()
        {
            // Spaces depend on a global setting and the user's channel flag, with no check on
            // object type.
            return _configuration.GoogleImportRehydrateSpaces && _user.ProcessChannels;
        }

        private void Verify()
        {
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps ||
               _configuration.MigrationPlatformImport == MigrationPlatformImport.AzureStorage)
            {
                var importUserEmail =
                      GoogleAddressUtil.GetEmail(_user, _configuration, Direction.Import);

                var exportUserEmail =
                    GoogleAddressUtil.GetEmail(_user, _configuration, Direction.Export);

                if (importUserEmail.Equals(exportUserEmail, StringComparison.OrdinalIgnoreCase))
                {
                    throw new GoogleExporterException("Export and Import account is identical.");
                }
            }
        }

        private void VerifyDriveSettings()
        {
            // All four conditions must hold for this to throw.
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps && _user.ProcessDocuments &&
                _configuration.GoogleMigrateItemsFromListedUsers && _configuration.GoogleMigrateNonOwnedFolderContents)
            {
                // If migrating items from listed user 
                // and migrating non owned folder contents 
                // then the destination setup via export name 
                // will be ignored.
                throw new GoogleExporterException("Conflicting setting, will cause migration error.");
            }
        }

        private bool IsUserExportAccountProcess()
        {
            // Export type must be User and object type one of User, Alias, MicrosoftTeam or
            // Privilege.
            return _user.ExportObjectType == UserType.User && (_user.ObjectType == UserType.User || _user.ObjectType == UserType.Alias || _user.ObjectType == UserType.MicrosoftTeam || _user.ObjectType == UserType.Privilege);
        }

        /// <summary>
        ///     Exports the user settings.
        /// </summary>
        private void ProcessUser(UserStatistics statistics)
        {
            statistics.UpdateStatus("Processing user settings.", MigrationState.InProgress);
            var settingsExporter = new GoogleUserSettingsExporter(_configuration, _user, gmailSettingsService, adminService);
            // Settings are read through the Gmail settings and admin services set up by
            // SetupServices.
            settingsExporter.ExportSettings(statistics);
            if (_monitor != null)
            {
                _monitor.ProcessUserItems(statistics);
            }
        }

        /// <summary>
        ///     Perform Google Platform Mail and Mailbox processing for User, Shared Mailbox and Alias Object Type.
        /// </summary>
        private void ProcessMails(UserStatistics statistics)
        {
            statistics.UpdateStatus("Migrate Mails for Export User.", MigrationState.InProgress);
            try
            {
                using (var emailExporter = new GmailExporter(_configuration, _user, statistics, _monitor, GetFailedItemManager()))
                {
                    emailExporter.ExportMail(MailProcessingMode.Mail);
                }
            }
            catch (Exception e)
            {
                // While a stop is in progress the error is not logged, but it is always rethrown.
                // The other export wrappers below follow the same pattern.
                if (!Controller.Stop)
                {
                    _logger.Error(e, "MailMigrate Error.");
                }

                throw;
            }
        }

        /// <summary>
        ///     Perform Google Chat processing for User, Shared Mailbox and Alias Object Type.
        /// </summary>
        private void ProcessChats(UserStatistics statistics)
        {
            statistics.UpdateStatus("Processing Google Chat messages.", MigrationState.InProgress);
            try
            {
                _logger.Debug("ProcessChats Get");
                using (var emailExporter = new GmailExporter(_configuration, _user, statistics, _monitor, GetFailedItemManager()))
                {
                    // Same exporter as for mail, but in chat mode.
                    emailExporter.ExportMail(MailProcessingMode.Chat);
                }
            }
            catch (Exception e)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(e, "ProcessChats Error.");
                }

                throw;
            }
        }

        /// <summary>
        ///     Export Contacts from source domain.
        /// </summary>
        private void ExportContacts(UserStatistics statistics)
        {
            try
            {
                var migrator = new ContactsExporter(_configuration, _user, peopleService);
                statistics.UpdateStatus("Processing contact items.", MigrationState.InProgress);
                // Contact groups are exported before the contacts themselves.
                migrator.ExportContactGroups(statistics);
                statistics.UpdateStatus("Migrating Google Contacts.", MigrationState.InProgress);
                migrator.ExportContacts(statistics);
            }
            catch (Exception e)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(e, "ExportContacts Error.");
                }

                throw;
            }
        }

        /// <summary>
        ///     Exports Google Tasks.
        /// </summary>
        private void ExportTasks(UserStatistics statistics)
        {
            try
            {
                // The task exporter is built on top of a calendar exporter created with its own
                // set.
                var taskSetIds = new HybridSet<string>(true);
                statistics.UpdateStatus("Migrating Google Tasks.", MigrationState.InProgress);
                IGoogleCalendarExporter calendarExporter =
                    new GoogleCalendarExporter(_configuration, _user, ref taskSetIds);
                var exporter = new GoogleTaskExporter(_configuration, _user, calendarExporter, true);
                exporter.ExportTasks(statistics);
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "ExportTasks Error.");
                }

                throw;
            }
        }

        /// <summary>
        ///     Exports Google Calendar.
        /// </summary>
        private void ProcessGoogleCalendar(UserStatistics statistics)
        {
            // The set is passed by ref, so the Clear in finally works on whichever set the
            // variable holds after construction, and it runs whether or not the export succeeds.
            var calendarSetIds = new HybridSet<string>(true);
            statistics.UpdateStatus("Migrating Google Calendars.", MigrationState.InProgress);

            try
            {
                _logger.Debug("ExportCalendar");

                IGoogleCalendarExporter calendarExporter =
                    new GoogleCalendarExporter(_configuration, _user, ref calendarSetIds);
                // Only User and Resource export types are processed; any other type does nothing
                // here.
                if (_user.ExportObjectType == UserType.User)
                {
                    calendarExporter.ProcessCalendars(statistics);
                }
                else if (_user.ExportObjectType == UserType.Resource)
                {
                    calendarExporter.ProcessResourceCalendar(statistics);
                }
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "ExportCalendar Error.");
                }

                throw;
            }
            finally
            {
                calendarSetIds.Clear();
            }
        }

        /// <summary>
        ///     Exports Google Drive
        /// </summary>
        private void ProcessDocuments(UserStatistics statistics)
        {
            try
            {
                statistics.UpdateStatus("Migrating Google Drive.", MigrationState.InProgress);
                // With no path set, the whole drive is exported in one pass.
                if (string.IsNullOrWhiteSpace(_user.DocumentsPath))
                {
                    ExportDocuments(statistics);
                    return;
                }

                // Each semicolon-separated path is written into _user.DocumentsPath before its
                // export. For example, "A;;B" exports A and then B, the empty entry is dropped,
                // and DocumentsPath is left as "B" afterwards.
                foreach (var path in _user.DocumentsPath.Split(new[] { ';' },
                                                                  StringSplitOptions.RemoveEmptyEntries))
                {
                    _user.DocumentsPath = path;
                    ExportDocuments(statistics);
                }
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "ExportDocuments Error.");
                }

                throw;
            }
        }

        /// <summary>
        ///     Exports Google Spaces
        /// </summary>
        private void ExportSitePages(UserStatistics statistics)
        {
            try
            {
                var spaceExport = new GoogleSpacesExporter(_configuration, _user, statistics, _monitor, true);
                spaceExport.ProcessSpaces(statistics);
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "ExportSitePages Error.");
                }

                throw;
            }
        }

        private void ExportDocuments(UserStatistics statistics)
        {
            // Folder processing is always on for a normal drive export, whatever a retry set
            // earlier.
            _monitor.ProcessFolders = true;
            using (var driveExporter = new DriveDocumentExporter(_configuration, _user, adminService,
                       new GoogleDriveAclReader(_configuration),
                       _user.ExportObjectType == UserType.User ? adminService.GetUserEmail(_user.ExportName) : null,
                       statistics,
                       _monitor, true, GetFailedItemManager()))
            {
                driveExporter.ExportDocuments();
            }
        }

        private void ProcessGroup(UserStatistics statistics)
        {
           // Hands the whole group export to the groups helper, which gets the monitor.
           IGroupsExporterHelper exporter = new GoogleGroupsExporterHelper(_configuration);
            exporter.ProcessGroup(statistics, _user, _monitor);
        }
    }
}
