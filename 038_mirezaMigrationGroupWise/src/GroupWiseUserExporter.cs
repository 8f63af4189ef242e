/*
 * Exports one migration subject from GroupWise. It logs in through a trusted-application
 * connection, then routes by the user's type: external entities get a warning and are skipped,
 * resource entries exported as group or resource go to a groups helper, system-address-book mode
 * exports contacts only, and ordinary accounts export settings, mail, contacts, calendars and
 * tasks from the live account, its archive, or both. Process sets the system-address-book flag
 * before the base class runs, and ProcessAccount reads it. The methods share _user,
 * _configuration, _monitor and _logger, pass sets of exported ids by ref into the folder
 * exporters, and release every COM object they obtain in finally blocks.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using Interop.AdminTypeLibrary;
using Interop.GroupwareTypeLibrary;
using MelveVia.Grpc.Common.Models.Enums;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Xml.Linq;
using mireza.Migration.Core.Groups;

namespace mireza.Migration.GroupWise
{
    /// <summary>
    /// User exporter for GroupWise; it reuses the base-class processing pipeline and adds the
    /// GroupWise login, user discovery and per-store export steps.
    /// </summary>
    [Obfuscation(Feature = "virtualization", Exclude = false)]
    public class GroupWiseUserExporter : UserExporterBase
    {
        #region Fields

        /// <summary>
        /// Created once per exporter instance and reused for every login; after a failed login it
        /// is also asked for the error code.
        /// </summary>
        private readonly GroupWiseTrustedConnection _trustedConnection;
        /// <summary>
        /// Recomputed on each Process call. It chooses which name is used to log in and whether
        /// only the system address book is exported.
        /// </summary>
        private bool _systemAddressBook;

        static GroupWiseUserExporter()
        {
            // The logger is a static field on the base class, so it is assigned here, before any
            // instance of this type exists, rather than in the instance constructor.
            UserExporterBase._logger = LogManager.GetLogger("GroupWiseUserExporter");
        }

        public GroupWiseUserExporter(Configuration configuration)
            : base(configuration)
        {
            // Only builds the connection object from the configured application name and key; no
            // login happens until LoginTrusted.
            _trustedConnection = new GroupWiseTrustedConnection(_configuration.GroupWiseTrustedAppName, _configuration.GroupWiseTrustedAppKey);
        }

        /// <summary>
        /// Routes the current user and drives the whole export. The order matters: type checks come
        /// first so that skipped or group entries never log in, login comes next, then name
        /// resolution, then the export passes. The account is released in the finally block even
        /// when an early return or exception happens.
        /// </summary>
        protected override void ProcessAccount(UserStatistics statistics)
        {
            Account8 account = null;

            try
            {
                // The same set goes to the live pass and the archive pass, so with
                // ArchiveMigration.Both both passes record message ids in one collection.
                var exportedItemIds = new HybridSet<string>(true);

                // External entities end here with a warning status, before any login is attempted.
                if (_user.ObjectType == UserType.ExternalEntity)
                {
                    statistics.UpdateStatus("Warning: External entities cannot be migrated", MigrationState.Warning);
                    return;
                }

                // Both conditions must hold: for example, ExportObjectType Group with ObjectType
                // Mail fails the second test and is exported as a normal account.
                if ((_user.ExportObjectType == UserType.Group || _user.ExportObjectType == UserType.Resource) &&
                    _user.ObjectType == UserType.Resource)
                {
                    ProcessGroup(statistics);
                    return;
                }

                try
                {
                    // In system-address-book mode the login uses the configured GroupWise user
                    // name; otherwise it uses the user's export name.
                    account = LoginTrusted(_configuration.GroupWiseServerAddress, _configuration.GroupWiseServerPort, _systemAddressBook ? _configuration.GroupwiseUserName : _user.ExportName);
                }
                catch (Exception ex)
                {
                    // Currently GPRS api does not return a code in the exception response
                    if (_configuration.MigrationPlatform >= MigrationPlatformExport.GroupWise80)
                    {
                        // From GroupWise80 upward the connection's stored login error is appended
                        // in hexadecimal, so a code of 255 appears as "Code: FF".
                        var code = _trustedConnection.GetLoginError();
                        throw new GroupWiseExporterException(string.Format("{0} Code: {1}", ex.Message, code.ToString("X")));
                    }

                    // On older platforms the original exception is rethrown unchanged, keeping its
                    // stack trace.
                    throw;
                }

                if (!_systemAddressBook)
                {
                    // Always get GroupWise Users before processing an account
                    _logger.Info("Getting all GroupWise users for name resolution");

                    // Name resolution runs only for normal accounts; system-address-book mode
                    // skips it.
                    statistics.UpdateStatus("Preparing Migration Data", MigrationState.InProgress);

                    // The returned list is discarded here. The call matters because it adds every
                    // user it finds to UserCache.AllUsers for later name lookups.
                    GetGroupWiseUsers(
                        _configuration,
                        account,
                        _user.ImportName
                        );
                }

                if (_systemAddressBook)
                {
                    // Passing true sends contacts down the system-address-book path instead of the
                    // per-user address books.
                    ExportContacts(account, statistics, true);

                    if (_monitor != null)
                    {
                        // The monitor receives the same true flag, matching the
                        // system-address-book export just done.
                        _monitor.ProcessContacts(statistics, true);
                    }
                }
                else
                {
                    // Disabled and Both run the live account; Archive skips it. With Both, the
                    // live pass runs before the archive pass.
                    if (_configuration.ArchiveMigration == ArchiveMigration.Both || _configuration.ArchiveMigration == ArchiveMigration.Disabled)
                    {
                        ProcessAccount(account, statistics, false, ref exportedItemIds);
                    }

                    // Archive and Both run the archive pass, which reuses the id set filled by the
                    // live pass.
                    if (_configuration.ArchiveMigration == ArchiveMigration.Archive || _configuration.ArchiveMigration == ArchiveMigration.Both)
                    {
                        ProcessArchive(account, statistics, ref exportedItemIds);
                    }
                }
            }
            finally
            {
                // Release reference in a finally block to ensure it executes in all cases
                ComObjectReleaseUtil.Release(ref account);
            }
        }

        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
            // Retrying failed items is not offered for this platform, so the base-class
            // not-supported handling is used.
            base.ProcessFailedItemsNotSupported();
        }

        /// <summary>
        /// Intentionally empty: no platform precondition check is performed before this exporter
        /// runs.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
            // Do nothing for this exporter.
        }
        #endregion

        #region Methods

        /// <summary>
        /// Sets the flag before base.Process so that ProcessAccount, which the base pipeline
        /// reaches, reads a value matching the current configuration.
        /// </summary>
        [Obfuscation(Feature = "virtualization", Exclude = false)]
        public override ResultStatus Process(UserConfiguration user)
        {
            _systemAddressBook = _configuration.MigrationPlatform == MigrationPlatformExport.GroupWiseSystemAddressBook;
            return base.Process(user);
        }

        /// <summary>
        /// Checks its inputs, builds the server command line and performs the trusted login for the
        /// given name. The logged-in Account8 is returned to the caller, which owns it and must
        /// release it.
        /// </summary>
        private Account8 LoginTrusted(string serverAddress, int serverPort, string userName)
        {
            // The check covers _user because it is used in the log calls below; userName itself is
            // not checked.
            if (_user == null || serverAddress == null)
            {
                throw new GroupWiseExporterException("user and serverAddress must both be provided");
            }

            // Login a user
            string commandLine = "/ipa-" + serverAddress + " /ipp-" + serverPort;
            // The command line has the form "/ipa-<address> /ipp-<port>"; port 1677 gives
            // "/ipp-1677".
            _logger.Debug("Logging in user {UserImportName} with username {UserName} command line {CommandLine}", _user.ImportName, userName, commandLine);

            var result = _trustedConnection.LoginTrusted(userName, commandLine);
            _logger.Debug("User {UserImportName} logged in", _user.ImportName);
            return result;
        }

        /// <summary>
        /// Static, so other code can fill the name cache without an exporter instance. It tries the
        /// sources in a fixed order and returns the first list it gets. When every source fails it
        /// returns null, and then nothing is added to the cache.
        /// </summary>
        public static List<GroupWiseUser> GetGroupWiseUsers(Configuration configuration, Account8 account, string userId)
        {
            List<GroupWiseUser> groupWiseUsers = null;
            var groupWiseService = new GroupWiseService();
            // Whether resources are included in the list depends on the import platform, not on
            // the export platform.
            var resourceMigrationAllowed = PlatformHelper.IsResourceMigrationAllowed(configuration.MigrationPlatformImport);

            // GroupWise2014 uses only the REST-based list; it has no address-book fallback, so a
            // failure here returns null even when an account is available.
            if (configuration.MigrationPlatform == MigrationPlatformExport.GroupWise2014)
            {
                try
                {
                    groupWiseUsers = groupWiseService.GetGroupWise2014UserList(configuration, resourceMigrationAllowed);
                }
                catch (Exception ex)
                {
                    // The failure is logged as a warning and does not propagate; callers must
                    // handle a null result.
                    _logger.Warn("Unable to get GroupWise user list via Admin REST API. Message was: {ExMessage}", ex.Message);
                    groupWiseUsers = null;
                }
            }
            else
            {

                // When the configuration says users come from the system address book, the admin
                // API is skipped and the address-book fallback below runs directly.
                if (!configuration.GroupWiseUsersFromSystemAddressBook)
                {
                    try
                    {
                        // Get the list of dummy users in the GroupWise domain
                        if (!String.IsNullOrEmpty(configuration.GroupwiseAdminDomainPath))
                        {
                            // An explicit domain path takes priority; the domain and tree names
                            // are used only when the path is empty.
                            groupWiseService.Connect(configuration.GroupwiseAdminDomainPath);
                        }
                        else
                        {
                            groupWiseService.ConnectByDN(configuration.GroupWiseDomain, configuration.GroupWiseTreeName);
                        }

                        // Any failure in connecting or listing leaves the list null, which
                        // triggers the address-book retry.
                        groupWiseUsers = groupWiseService.GetGroupWiseUserList(resourceMigrationAllowed);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("Unable to get GroupWise user list via Admin API, retrying with Address Book. Message was: {ExMessage}", ex.Message);
                        groupWiseUsers = null;
                    }
                }

                // The fallback needs a logged-in account; with a null account the method returns
                // null after an admin-API failure.
                if (groupWiseUsers == null && account != null)
                {
                    try
                    {
                        // Retry to retrieve users via Address Book
                        groupWiseUsers = groupWiseService.GetGroupWiseUserListAddressBook(configuration, account);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("Unable to get GroupWise user list via Address Book, Configuration settings will be used. Message was: {ExMessage}", ex.Message);
                        groupWiseUsers = null;
                    }
                }
            }

            // Every returned user is converted and appended; this method does not check for users
            // already in the cache.
            if (groupWiseUsers != null)
                foreach (var user in groupWiseUsers)
                {
                    UserCache.AllUsers.Add(GroupWiseUser.ToUserConfiguration(configuration, user));
                }

            return groupWiseUsers;
        }

        /// <summary>
        /// Opens the user's archive from the logged-in account and exports it with the archive flag
        /// set. An explicit path must be an existing directory; an empty path asks the account for
        /// its default archive.
        /// </summary>
        private void ProcessArchive(Account8 account, UserStatistics statistics, ref HybridSet<string> exportedIds)
        {
            string archivePath = _user.ArchivePath;
            Account8 archiveAccount = null;

            if (!String.IsNullOrEmpty(archivePath))
            {
                _logger.Debug("Account has archive path, attempting to process archive");
                _logger.Debug("Checking archive path: {ArchivePath}", archivePath);

                // Ensure archive path is accessible
                if (!Directory.Exists(archivePath))
                {
                    _logger.Error("Unable to access archive path, please ensure that the path is available.");
                    // This throw is outside the try below, so it reaches the caller as-is instead
                    // of being wrapped again.
                    throw new GroupWiseExporterException(string.Format("Unable to access archive path: {0}", archivePath));
                }
            }
            else
            {
                _logger.Debug("Account has no archive path, attempting default.");
            }

            try
            {
                // A null archive path also takes the first branch, so GetArchiveAccount receives
                // an empty string rather than null.
                archiveAccount = String.IsNullOrEmpty(archivePath) ? account.GetArchiveAccount(string.Empty) : account.GetArchiveAccount(archivePath);
                ProcessAccount(archiveAccount, statistics, true, ref exportedIds);
            }
            catch (Exception ex)
            {
                // Unable to access archive
                _logger.Error(ex, "Unable to process archive for path: {ArchivePath}", archivePath);
                // Any failure in opening or exporting the archive becomes a
                // GroupWiseExporterException. The original exception is logged, but only its
                // message is carried into the new one.
                throw new GroupWiseExporterException("Unable to export archive. " + ex.Message);
            }
            finally
            {
                // The archive account is released whether or not the export succeeded.
                ComObjectReleaseUtil.Release(ref archiveAccount);
            }
        }

        /// <summary>
        /// Exports one store, live or archive, in a fixed order: account settings, mail, then
        /// contacts, calendar and tasks. Google Groups targets for groups or public folders, and
        /// Google Vault targets, stop after mail. Contacts are skipped on the archive pass.
        /// </summary>
        private void ProcessAccount(Account8 account, UserStatistics statistics, bool archive, ref HybridSet<string> exportedMessageIds)
        {
            // Archive processing
            if (archive)
            {
                _logger.Info("Processing archive account");
            }
            else
            {
                _logger.Info("Processing account");
            }

            // The Info line reports the user's mail, calendar and contact selections before any
            // export starts.
            _logger.Info("Items to process, mail: {0}, calendar: {1}, contacts: {2}", _user.ProcessMail, _user.ProcessCalendar, _user.ProcessContacts);

            // Set initial status
            statistics.UpdateStatus("Starting Export");

            // Process account settings
            if (_user.ObjectType == UserType.Mail) // Only user accounts will be processed
            {
                // Settings are exported only for mail users, and this also runs on the archive
                // pass because the archive flag is not checked here.
                ExportUserSettings(account, statistics);

                if (_monitor != null)
                {
                    _monitor.ProcessUserItems(statistics);
                }
            }

            // Resources take part in mail export as well as mail users, so a resource with only
            // mail selected still gets its mail exported.
            if (_user.ProcessMail && (_user.ObjectType == UserType.Mail || _user.ObjectType == UserType.Resource)) //Process mail for resources only if its the only option user have selected
            {
                // Now process the individual items
                _logger.Info("Processing mail");

                // The caller's id set is passed through, so the live and archive mail passes share
                // it.
                ExportMessages(account, statistics, ref exportedMessageIds, archive);
            }

            // The import platform is matched by its enum name as a string, not by an enum value.
            if (_configuration.MigrationPlatformImport.ToString() == "GoogleGroups" && _user.IsGroupOrPublicFolder())
            {
                _logger.Info("Migrating to Google Group, processing mail only");
                return;
            }

            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleVault)
            {
                // A Vault import stops here for every user type, so contacts, calendars and tasks
                // are never exported for it.
                _logger.Info("Migrating to Google Vault, processing mail only");
                return;
            }

            // Contacts come only from the live mailbox of mail users; the archive pass never
            // exports them.
            if (!archive && _user.ObjectType == UserType.Mail && _user.ProcessContacts)
            {
                _logger.Info("Processing contacts");

                ExportContacts(account, statistics, false);

                if (_monitor != null)
                {
                    _monitor.ProcessContacts(statistics, false);
                }
            }

            // Calendar and task export share a fresh set created on each call, so ids from the
            // live pass are not carried into the archive pass for these items.
            var exportedIds = new HybridSet<string>(true);

            if (_user.ProcessCalendar)
            {
                _logger.Info("Processing calendar");

                // Runs for any user type that selected calendar, including resources.
                ExportCalendars(account, statistics, archive, ref exportedIds);
                if (_monitor != null)
                {
                    _monitor.ProcessCalendar(statistics);
                }
            }

            // Tasks, like settings, are limited to mail users even when ProcessTasks is set.
            if (_user.ProcessTasks && _user.ObjectType == UserType.Mail) // Only user accounts will be processed
            {
                _logger.Info("Processing tasks");

                ExportTasks(account, statistics, archive, ref exportedIds);

                if (_monitor != null)
                {
                    _monitor.ProcessTasks(statistics);
                }
            }
        }

        private void ProcessGroup(UserStatistics statistics)
        {
            // Group export is delegated to a helper built from the configuration; no GroupWise
            // login is made on this path.
            IGroupsExporterHelper groupsHelper = new GroupWiseGroupsExporterHelper(_configuration);
            groupsHelper.ProcessGroup(statistics, _user, _monitor);
        }

        /// <summary>
        /// Runs signature, delegate and rule export in that order on one item exporter. If one step
        /// throws, the steps after it are skipped.
        /// </summary>
        private void ExportUserSettings(Account8 account, UserStatistics statistics)
        {
            try
            {
                // Update status
                statistics.UpdateStatus("Processing User Account Settings");

                GroupWiseUserItemExporter groupWiseUserItemExporter = new GroupWiseUserItemExporter(_configuration, account, _user.ImportName);
                groupWiseUserItemExporter.ExportUserSignature(statistics);

                groupWiseUserItemExporter.ExportAccountDelegates(statistics);
                groupWiseUserItemExporter.ExportAccountRules(statistics);
            }
            catch (Exception)
            {
                // The catch rethrows without changes, so exceptions reach the caller exactly as if
                // there were no try.
                throw;
            }
        }

        /// <summary>
        /// Runs the main-calendar exporter first, then exports each sub-calendar when all calendars
        /// are migrated, then the main calendar's own items. Incoming shared folders are skipped
        /// unless MigrateSharedCalendars is set. Errors are logged unless a stop was requested,
        /// then rethrown.
        /// </summary>
        private void ExportCalendars(Account8 account, UserStatistics statistics, bool archive, ref HybridSet<string> exportedIds)
        {
            // Update status
            statistics.UpdateStatus("Processing calendar");   

            try
            {
                var calendarExporter = new GroupWiseCalendarExporter(_configuration, (Folder6)account.Calendar, _user.ImportName, CalendarType.MainCalendar);
                // The first argument is true only when all calendars are migrated and the user is
                // a mail user, the same condition that gates the sub-calendar loop below.
                calendarExporter.Export(_configuration.MigrateAllCalendars && _user.ObjectType == UserType.Mail, account);

                // Process subfolders
                if (_configuration.MigrateAllCalendars && _user.ObjectType == UserType.Mail)
                {
                    // AllFolders may be null, in which case no sub-calendars are exported and the
                    // main calendar is still processed.
                    var folders = account.Calendar.AllFolders;

                    if (folders != null)
                    {
                        foreach (Folder6 folder in folders)
                        {
                            // Check if folder is shared outside domain
                            if (GroupWiseFolder.IsSharedIncomingFolder(folder) && !_configuration.MigrateSharedCalendars)
                            {
                                // Skipped folders are only logged; they are not counted as errors.
                                _logger.Debug("Calendar {CalendarName} is incoming shared folder and appointments will not be migrated", folder.Name);
                            }
                            else
                            {
                                statistics.UpdateStatus(string.Format("Processing calendar (processing '{0}')", folder.Name));
                             
                                var groupWiseFolder = new GroupWiseFolder(_configuration, account, folder, _user, false, true, false, archive,
                                    false, false, false);
                                // Sub-calendars and the main calendar share one id set for the
                                // whole call.
                                groupWiseFolder.ProcessCalendar(statistics, CalendarType.SubCalendar, ref exportedIds);
                            }
                        }
                    }
                }

                // check if folder is shared outside domain
                if (GroupWiseFolder.IsSharedIncomingFolder((Folder6)account.Calendar) && !_configuration.MigrateSharedCalendars)
                {
                    // The shared-folder rule is applied to the main calendar too, so with
                    // MigrateSharedCalendars off a shared main calendar exports nothing.
                    _logger.Debug("Main calendar is incoming shared folder (!) and will not be migrated");
                }
                else
                {
                    // Update status
                    statistics.UpdateStatus(string.Format("Processing calendar (processing '{0}')", ((Folder6)account.Calendar).Name));

                    var groupWiseFolder = new GroupWiseFolder(_configuration, account, (Folder6)account.Calendar, _user, false, true, false, archive, false, false, false);
                    groupWiseFolder.ProcessCalendar(statistics, CalendarType.MainCalendar, ref exportedIds);
                }
            }
            catch (Exception ex)
            {
                // While Controller.Stop is set, the exception is rethrown without an error log, so
                // stop-time failures are not logged as unexpected.
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "Unexpected exception when exporting calendars.");
                }

                throw;
            }
        }

        /// <summary>
        /// Export tasks
        /// </summary>
        private void ExportTasks(Account8 account, UserStatistics statistics, bool archive, ref HybridSet<string> exportedIds)
        {
            // Update status
            statistics.UpdateStatus("Processing tasks");

            // Declared outside the try so that the finally block can release the checklist folder
            // even when the cast or the export fails.
            Folder6 checklist = null;
            try
            {
                checklist = (Folder6)account.Checklist;
                statistics.UpdateStatus(string.Format("Processing tasks (processing '{0}')", checklist.Name));

                var groupWiseFolder = new GroupWiseFolder(_configuration, account, checklist, _user, false, true, true, archive, false, false, false);
                // Tasks use the id set that ExportCalendars has already filled in the same store
                // pass.
                groupWiseFolder.ProcessChecklist(statistics, ref exportedIds);
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "Unexpected exception when exporting tasks.");
                }

                throw;
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref checklist);
            }
        }

        /// <summary>
        /// Exports either the system address book or the user's address books. A fresh pair of
        /// contact and group id sets is created on each call and shared by every pass inside it.
        /// </summary>
        private void ExportContacts(Account8 account, UserStatistics statistics, bool systemAddressBook)
        {
            var exportedContactIds = new HybridSet<string>(true);
            var exportedGroupIds = new HybridSet<string>(true);

            // Update status
            statistics.UpdateStatus("Processing contacts");   

            try
            {
                if (systemAddressBook)
                {
                    // System-address-book mode exports only the system book and does not scan the
                    // account's address-book collection.
                    ProcessSystemAddressBook(account, statistics, exportedContactIds, exportedGroupIds);
                }
                else if (account.AddressBooks != null)
                {
                    // Four passes in a fixed order: user books then system books with processUsers
                    // true, then the same pair with processUsers false. All of the first kind
                    // finish before any of the second starts.
                    ProcessAddressBooks(account, statistics, exportedContactIds, exportedGroupIds, false, true);
                    ProcessAddressBooks(account, statistics, exportedContactIds, exportedGroupIds, true, true);
                    ProcessAddressBooks(account, statistics, exportedContactIds, exportedGroupIds, false, false);
                    ProcessAddressBooks(account, statistics, exportedContactIds, exportedGroupIds, true, false);
                }
            }
            catch (Exception ex)
            {
                // Logging is suppressed while stopping, as in the other export methods; the
                // exception is always rethrown.
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "Unexpected exception when exporting contacts.");
                }

                throw;
            }
        }

        /// <summary>
        /// Exports the account's system address book with one exporter, processing users first and
        /// other entries second, then calls MarkSystemAddressBookOperations. The address book is
        /// released in the finally block.
        /// </summary>
        private void ProcessSystemAddressBook(Account8 account, UserStatistics statistics, HybridSet<string> exportedContactIds, HybridSet<string> exportedGroupIds)
        {
            AddressBook addressBook = null;

            try
            {
                statistics.UpdateStatus("Processing System Address Book");

                _logger.Info("Processing System Address Book");

                addressBook = account.SystemAddressBook;

                // ProcessSystemAddressBook is set only here; the per-account address-book path
                // builds exporters without it.
                var groupWiseAddressBookExporter = new GroupWiseAddressBookExporter(_configuration, account, addressBook, _user, exportedContactIds, exportedGroupIds)
                {
                    ProcessSystemAddressBook = true,
                };
                groupWiseAddressBookExporter.ProcessAddressBook(statistics, true);
                groupWiseAddressBookExporter.ProcessAddressBook(statistics, false);

                groupWiseAddressBookExporter.MarkSystemAddressBookOperations();
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref addressBook);
            }
        }

        /// <summary>
        /// Walks the account's address-book collection, which is 1-based, keeps only books whose
        /// type matches systemAddressBooks, then applies the migration rules. Each book is released
        /// in the finally block; exceptions are not caught and end the remaining passes in
        /// ExportContacts.
        /// </summary>
        private void ProcessAddressBooks(Account8 account, UserStatistics statistics, HybridSet<string> exportedContactIds, HybridSet<string> exportedGroupIds, bool systemAddressBooks, bool processUsers)
        {
            // Indexes run from 1 to Count inclusive; for a Count of 3 the loop visits items 1, 2
            // and 3. Count is read again on each iteration.
            for (int iCounter = 1; iCounter < account.AddressBooks.Count + 1; iCounter++)
            {
                AddressBook addressBook = null;

                try
                {
                    addressBook = account.AddressBooks.Item(iCounter);

                    _logger.Debug("Address book: {AddressBookName}, Type: {AddressBookObjType}, SubType: {AddressBookSubtype} ", addressBook.Name, addressBook.ObjType, addressBook.Subtype);

                    // Check that system address book
                    if ((systemAddressBooks && addressBook.ObjType == AddressBookTypeConstants.gwSystemABType) || (!systemAddressBooks && addressBook.ObjType == AddressBookTypeConstants.gwUserABType))
                    {
                        if (AllowAddressBookMigration(addressBook))
                        {
                            var groupWiseAddressBookExporter = new GroupWiseAddressBookExporter(_configuration, account, addressBook, _user, exportedContactIds, exportedGroupIds);
                            groupWiseAddressBookExporter.ProcessAddressBook(statistics, processUsers);
                        }
                    }
                }
                finally
                {
                    ComObjectReleaseUtil.Release(ref addressBook);
                }
            }
        }

        /// <summary>
        /// From GroupWise80 upward it returns false only for books shared from outside, and only
        /// when MigrateSharedContacts is off. Below GroupWise80 it always returns true.
        /// </summary>
        private bool AllowSharedAddressBookMigration(AddressBook addressBook)
        {
            if (_configuration.MigrationPlatform >= MigrationPlatformExport.GroupWise80)
            {
                // Returning early also skips the debug log and the cast below.
                if (_configuration.MigrateSharedContacts) return true;

                var addressBook3 = (AddressBook3)addressBook;

                _logger.Debug("Address book folder: {0}, sharing: {1}.",
                    string.IsNullOrEmpty(addressBook.Name) ? "Unknown" : addressBook.Name, addressBook3.Shared);

                // Do not allow to migrate shared external address books    
                if (addressBook3.Shared == SharedFolderConstants.gwSharedFolderExternal)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Applies the AddressBookMigration setting to one book and returns true only when the
        /// setting selects it and the shared-book check also passes. Every other case logs a skip
        /// and returns false.
        /// </summary>
        private bool AllowAddressBookMigration(AddressBook addressBook)
        {
            //Note Personal = User and Frequent address books, Public = system

            //Note There is only one system AB

            if (_configuration.AddressBookMigration == AddressBookMigration.PersonalAndPublicAddressBooks)
            {
                // This setting admits every book type, limited only by the shared-book check.
                return AllowSharedAddressBookMigration(addressBook);
            }
            if (addressBook.ObjType == AddressBookTypeConstants.gwUserABType)
            {
                //Personal Address Books
                if (_configuration.AddressBookMigration == AddressBookMigration.PersonalAddressBooks)
                {
                    // With PersonalAddressBooks, every user-type book is eligible whatever its
                    // subtype.
                    return AllowSharedAddressBookMigration(addressBook);
                }

                if (_configuration.AddressBookMigration == AddressBookMigration.PersonalAddressBooksAndFrequent || _configuration.AddressBookMigration == AddressBookMigration.PersonalAddressBooksPublicFolders)
                {
                    // Under these two settings, a user-type book passes only when its subtype is
                    // the frequent-recipients one; any other subtype falls through to the skip.
                    if (addressBook.Subtype == AddressBookSubtypeConstants.gwFrequentRecipientsAndDocRefAddressBook)
                    {
                        return AllowSharedAddressBookMigration(addressBook);
                    }
                }
                else if (_configuration.AddressBookMigration == AddressBookMigration.FrequentPublicContactsSystemAddressBook || _configuration.AddressBookMigration == AddressBookMigration.FrequentRecipientsAndDocReferences)
                {
                    // Under these two settings, it is the reverse: a user-type book passes only
                    // when its subtype is not the frequent-recipients one.
                    if (addressBook.Subtype != AddressBookSubtypeConstants.gwFrequentRecipientsAndDocRefAddressBook)
                    {
                        return AllowSharedAddressBookMigration(addressBook);
                    }
                }
            }
            else if (addressBook.ObjType == AddressBookTypeConstants.gwSystemABType)
            {
                //Public Address Books
                if (_configuration.AddressBookMigration == AddressBookMigration.SystemAddressBook || _configuration.AddressBookMigration == AddressBookMigration.FrequentPublicContactsSystemAddressBook || _configuration.AddressBookMigration == AddressBookMigration.PersonalAddressBooksPublicFolders)
                {
                    // System-type books pass only under these three settings.
                    return AllowSharedAddressBookMigration(addressBook);
                }
            }

            // A null or empty name is logged as "Unknown".
            _logger.Debug("Skipping address book folder: {0}, folder not migrated due to user settings.", string.IsNullOrEmpty(addressBook.Name) ? "Unknown" : addressBook.Name);
            return false;
        }

        /// <summary>
        /// Exports every mail folder of the store, then sent items, then trash. A folder that
        /// cannot be read is recorded as a folder error and skipped, so one bad folder does not
        /// stop the rest. The collection is released in the finally block, and any other failure is
        /// logged unless stopping and then rethrown.
        /// </summary>
        private void ExportMessages(Account8 account, UserStatistics statistics, ref HybridSet<string> exportedMessageIds, bool archive)
        {
            // Update status
            statistics.UpdateStatus("Processing mail");

            Folders folders = null;

            try
            {
                folders = account.AllFolders;

                // Count is read before the loop; a null collection would throw here and go to the
                // outer catch.
                _logger.Debug("Number of folders is {FoldersCount}", folders.Count);
                _logger.Debug("Account is archive: {AccountArchived}", account.Archived);

                string mailBoxName = account.MailBox.Name;
                // fullName is reused: each folder's lookup replaces it, and the sent-items lookup
                // does too.
                string fullName = string.Empty;

                // Process regular folders
                for (int iCounter = 1; iCounter < folders.Count + 1; iCounter++)
                {
                    Folder6 folder6 = null;
                    // The flags are reset for every folder before GetFullName fills them through
                    // ref.
                    bool isBaseFolder = false, inbox = false, outbox = false;
                    try
                    {
                        folder6 = (Folder6)folders.Item(iCounter);
                        fullName = GroupWiseFolder.GetFullName(_configuration, folder6, mailBoxName, ref isBaseFolder, ref inbox, ref outbox);
                    }
                    catch (Exception ex)
                    {
                        // The error is saved under "Mail Folder: Number " plus the index, for
                        // example "Mail Folder: Number 4".
                        _logger.Warn("Unable to get folder number: {I}, message is: {ExMessage}", iCounter, ex.Message);
                        ItemResult.SaveFolderError(_configuration, statistics, _user.ImportName,
                            "Mail Folder: Number " + iCounter, ex);
                        folder6 = null;
                    }

                    if (folder6 != null)
                    {
                        try
                        {
                            // The continue still runs the finally block, so the folder is
                            // released, but FlushMemory is skipped for that iteration.
                            if (folder6.ObjType == FolderTypeConstants.gwChecklist)
                            {
                                // Ignore it's a task - but deleted items folder is sometimes of this type
                                continue;
                            }
                            else
                            {
                                _logger.Debug("Processing folder name: {FolderName}", fullName);

                                // The base-folder flag from GetFullName chooses the inbox location
                                // in the filter; false marks this as not the sent folder.
                                if (AllowFolderMigration(fullName, isBaseFolder, false))
                                {
                                    // An empty full name is shown as "Mailbox" in the status text.
                                    statistics.UpdateStatus(String.Format("Processing mail ('{0}')", String.IsNullOrEmpty(fullName) ? "Mailbox" : fullName));

                                    var groupWiseFolder = new GroupWiseFolder(_configuration, account, folder6, _user, false, false, false,
                                        archive, isBaseFolder, outbox, inbox, fullName, _monitor);

                                    // All folders write to the caller's message id set.
                                    groupWiseFolder.ProcessMail(statistics, ref exportedMessageIds);
                                }
                            }
                        }
                        finally
                        {
                            ComObjectReleaseUtil.Release(ref folder6);
                        }
                    }
                    else
                    {
                        // Reached only after the lookup above failed and was saved as a folder
                        // error.
                        _logger.Warn("Unable to process folder number: {I}, folder is null", iCounter);
                    }

                    // Release memory
                    MemoryUtils.FlushMemory(true);
                }

                // Process sent items

                Folder6 sentFolder = null;
                // These flags are separate from the loop's flags, so values from the last loop
                // folder do not carry over.
                bool sentIsBaseFolder = false, sentInbox = false, sentOutbox = false;

                try
                {
                    sentFolder = (Folder6)account.SentItems;
                    fullName = GroupWiseFolder.GetFullName(_configuration, sentFolder, mailBoxName, ref sentIsBaseFolder, ref sentInbox, ref sentOutbox);
                }
                catch (Exception ex)
                {
                    // A failed sent-items lookup is recorded like a failed folder, and trash
                    // export still runs.
                    _logger.Warn("Unable to get sent items folder, message is: {ExMessage}", ex.Message);
                    ItemResult.SaveFolderError(_configuration, statistics, _user.ImportName,
                        "Mail Folder: Sent Items", ex);
                    sentFolder = null;
                }

                if (sentFolder != null)
                {
                    try
                    {
                        // Sent items are processed unless the folder reports the checklist type, as in
                        // the main pass, and when it passes the folder filter. The sent flag is passed as true to both.
                        if (sentFolder.ObjType != FolderTypeConstants.gwChecklist && AllowFolderMigration(fullName, sentIsBaseFolder, true))
                        {
                            _logger.Debug("Processing folder name: {FolderName}", fullName);

                            statistics.UpdateStatus(String.Format("Processing mail ('{0}')", fullName));

                            var groupWiseFolder = new GroupWiseFolder(_configuration, account, sentFolder, _user, true, false, false, archive, sentIsBaseFolder, sentOutbox, sentInbox, fullName, _monitor);
                            groupWiseFolder.ProcessMail(statistics, ref exportedMessageIds);
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref sentFolder);
                    }
                }
                else
                {
                    _logger.Warn("Unable to process sent items, folder is null");
                }

                // Process trash
                try
                {
                    // Trash is exported only when MigrationFolders is All.
                    if (_configuration.MigrationFolders == MigrationFolders.All)
                    {
                        var groupWiseTrash = new GroupWiseTrash(_configuration, account, _user, account.Trash, _monitor);
                        // Trash shares the message id set with the other mail folders.
                        groupWiseTrash.ProcessTrash(statistics, ref exportedMessageIds);
                    }
                    else
                    {
                        _logger.Debug("Skipping processing trash folder");
                    }
                }
                catch (Exception ex)
                {
                    // Trash errors are logged and not rethrown, so monitor processing below still
                    // runs.
                    _logger.Error(ex, "Error processing trash");
                }

                if (_monitor != null)
                {
                    // Stored mail ids reach the monitor only after all folders, sent items and
                    // trash are done.
                    _monitor.ProcessStoredIds(statistics, MessageType.Mail);
                }
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "Unexpected exception when processing folders for mail account.");
                }

                throw;
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref folders);
            }
        }

        private bool AllowFolderMigration(string folderName, bool insideMailbox, bool insideSentItems)
        {
            // Instance shortcut that passes this exporter's configuration to the static overload.
            return AllowFolderMigration(this._configuration, folderName, insideMailbox, insideSentItems);
        }

        /// <summary>
        /// Converts the two flags to a folder location and applies the name filter. The sent flag
        /// wins: both true gives Sent, mailbox only gives Inbox, neither gives Other.
        /// </summary>
        internal static bool AllowFolderMigration(Configuration configuration, string folderName, bool insideMailbox, bool insideSentItems)
        {
            FolderLocation location = FolderLocation.Other;

            if (insideSentItems) location = FolderLocation.Sent;
            else if (insideMailbox) location = FolderLocation.Inbox;

            return FolderNameUtils.AllowFolderMigration(configuration, folderName, location);
        }
        #endregion
    }
}
