/*
 * Exports one GroupWise user's data, or a group's, or the system address book, through the
 * UserExporterBase pipeline. Process sets the address-book-only flag and hands over to the base
 * class. The ProcessAccount override then branches by object type, logs in as the user through a
 * trusted connection and fills the user cache for name resolution. It then runs mailbox and
 * archive passes that cover settings, mail, contacts, calendars and tasks. A HybridSet of exported
 * message ids is shared by the mailbox and archive passes, and each COM object taken from the
 * account is released in a finally block once used.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using NLog;
using mireza.Migration.Core;
using System.Reflection;
using Interop.GroupwareTypeLibrary;
using mireza.Common;

namespace mireza.Migration.GroupWise
{
    /// <summary>
    /// Per-user exporter; _user, _configuration, _monitor and _logger come from the base class and
    /// are read throughout, so every private method here depends on the user currently set there.
    /// </summary>
    [Obfuscation(Feature = "virtualization", Exclude = false)]
    public class GroupWiseUserExporter : UserExporterBase
    {

        /// <summary>
        /// Built once per exporter from the trusted application name and key; every login goes
        /// through it, and after a failed login it supplies the error code.
        /// </summary>
        private readonly GroupWiseTrustedConnection _trustedConnection;

        /// <summary>
        /// Static constructor: assigns the shared logger before any instance or static member of
        /// this class runs, including the static GetGroupWiseUsers.
        /// </summary>
        static GroupWiseUserExporter()
        {
            _logger = LogManager.GetLogger("GroupWiseUserExporter");
        }

        /// <summary>
        /// True when the export platform is the system address book; refreshed on each Process call
        /// and read by ProcessAccount to pick the login name and the contacts-only path.
        /// </summary>
        private bool _systemAddressBook = false;

        #region Constructor

        /// <summary>
        /// The base constructor runs first, so _configuration is already set when the trusted
        /// connection is created from it.
        /// </summary>
        public GroupWiseUserExporter(Core.Configuration configuration)
            : base(configuration)
        {
            _trustedConnection =
                new GroupWiseTrustedConnection(_configuration.GroupWiseTrustedAppName, _configuration.GroupWiseTrustedAppKey);
        }

        #endregion

        #region User Exporter

        /// <summary>
        /// Main per-user flow. External entities are reported as not migrated. Groups are handed to
        /// the groups helper. Anything else logs in, loads users for name resolution and then
        /// exports either the system address book or the mailbox and archive selected by
        /// ArchiveMigration. The account is released in the finally block on every exit path.
        /// </summary>
        protected override void ProcessAccount(UserStatistics statistics)
        {
            Account8 account = null;

            try
            {
                // Created once per user and passed by ref to both the mailbox and the archive
                // pass, so ids recorded while exporting the mailbox are still present when the
                // archive is exported.
                var exportedMessageIds = new HybridSet<String>(useBloomFilter: true);

                #region "Unsupported type"
                if (_user.ObjectType == UserType.ExternalEntity)
                {
                    statistics.UpdateStatus("Warning: External entities cannot be migrated", MigrationState.NotMigrated);
                    return;
                }
                #endregion

                #region "Group or resource"
                // Both conditions must hold: the source object must be a group and its export type
                // a resource or group. A group exported as a user falls through to a normal
                // mailbox login.
                if ((_user.ExportObjectType == UserType.Resource ||
                    _user.ExportObjectType == UserType.Group) && _user.ObjectType == UserType.Group)
                {
                    ProcessGroup(statistics);
                    return;
                }
                #endregion

                // Login with Impersonation
                try
                {
                    // In address-book mode the configured admin user name is used instead of the
                    // user's export name, since the system address book is read through that
                    // account.
                    account = LoginTrusted(_configuration.GroupWiseServerAddress,
                                           _configuration.GroupWiseServerPort,
                                           _systemAddressBook ? _configuration.GroupwiseUserName : _user.ExportName);
                }
                catch (System.Exception ex)
                {
                    // GW 2012 or higher use TrustedAppConnect.
                    if (_configuration.MigrationPlatform >= MigrationPlatformExport.GroupWise_2012)
                    {
                        // The hex code is appended to the message, e.g. an original message "Login
                        // failed" with error 255 becomes "Login failed Code: FF"; below
                        // GroupWise_2012 the exception is rethrown unchanged.
                        var loginError = _trustedConnection.GetLoginError();
                        throw new System.Exception(string.Format("{0} Code: {1}", ex.Message, loginError.ToString("X")));
                    }

                    throw;
                }


                #region "Prepare Users, Contacts and Groups for Name Resolution"

                // Name resolution data is only loaded for mailbox exports; the static call adds
                // the found users to UserCache.AllUsers and its returned list is not used here.
                if (!_systemAddressBook)
                {
                    _logger.Info("Getting all GroupWise users for name resolution");
                    statistics.UpdateStatus("Preparing Migration Data", MigrationState.Processing);
                    GetGroupWiseUsers(_configuration, account, _user.ImportName);
                }

                #endregion

                // Process System Address Book
                if (_systemAddressBook)
                {
                    // The third argument routes ExportContacts to the system address book path
                    // only; mail, calendar and tasks are never exported in this mode.
                    ExportContacts(account, statistics, true);

                    // Process contacts backup interface
                    if (_monitor != null)
                        _monitor.ProcessContacts(statistics, true);
                    return;
                }

                // Process Account
                if (_configuration.ArchiveMigration == ArchiveMigration.MailboxOnly || _configuration.ArchiveMigration == ArchiveMigration.BothMailboxAndArchive)
                {
                    // Mailbox pass, run for MailboxOnly and BothMailboxAndArchive; with Both it
                    // runs before the archive pass and shares the id set with it.
                    ProcessAccount(account, statistics, false, ref exportedMessageIds);
                }

                // Process archive
                if (_configuration.ArchiveMigration == ArchiveMigration.ArchiveOnly || _configuration.ArchiveMigration == ArchiveMigration.BothMailboxAndArchive)
                {
                    // Archive pass, run for ArchiveOnly and BothMailboxAndArchive; it opens a
                    // separate archive account from the logged-in account.
                    ProcessArchive(account, statistics, ref exportedMessageIds);
                }

            }
            finally
            {
                ComObjectReleaseUtil.Release<Account8>(ref account);

            }

        }

        /// <summary>
        /// Empty override; it does not call the base implementation, so whatever check the base
        /// class performs here is not run for this exporter.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
            // Do nothing
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        public override ResultStatus Process(UserConfiguration user)
        {
            // Must be assigned before base.Process so that ProcessAccount, which reads the flag,
            // sees the value for the current configuration rather than a previous call's.
            _systemAddressBook =
                 _configuration.MigrationPlatform == MigrationPlatformExport.GroupWiseSystemAddressBook;

            return base.Process(user);
        }

        #endregion

        #region GroupWise

        /// <summary>
        /// Requires a current user and a server address, otherwise throws
        /// GroupWiseExporterException. The address and port are turned into a command line for the
        /// trusted connection, which performs the actual login for userName and returns the
        /// account.
        /// </summary>
        private Account8 LoginTrusted(string serverAddress, int serverPort, string userName)
        {

            if (_user == null
                || serverAddress == null
                )
                throw new GroupWiseExporterException(string.Format("user and serverAddress must both be provided"));

            // Example: server "srv" and port 1677 give the command line "/ipa-srv /ipp-1677".
            string commandLine = "/ipa-" + serverAddress + " /ipp-" + serverPort;
            _logger.Debug("Logging in user " + _user.ImportName + " with username " + userName + " command line " + commandLine);
   
            var account = _trustedConnection.LoginTrusted(userName, commandLine);

            _logger.Debug("User " + _user.ImportName + " logged in");

            return account;

        }

        /// <summary>
        /// Opens the archive for the user's ArchivePath, or with an empty path when none is
        /// configured, and exports it as an archive pass. A configured path that is not an existing
        /// directory fails before any archive is opened. Any failure while opening or exporting is
        /// logged and rethrown as GroupWiseExporterException carrying the inner message, and the
        /// archive account is always released.
        /// </summary>
        private void ProcessArchive(Account8 account, UserStatistics statistics, ref HybridSet<String> exportedIds)
        {
            var archivePath = _user.ArchivePath;

            if (!String.IsNullOrEmpty(archivePath))
            {
                _logger.Debug("Account has archive path, attempting to process archive");
                _logger.Debug("Checking archive path: " + archivePath);

                // check if archivepath can be accessed
                if (!(Directory.Exists(archivePath)))
                {
                    _logger.Error("Unable to access archive path, please ensure that the path is available.");
                    throw new GroupWiseExporterException(string.Format("Unable to access archive path: {0}", archivePath));
                }
            }
            else
            {
                _logger.Debug("Account has no archive path, attempting default.");
			}

            Account8 archiveAccount = null;

            try
            {
                if (!String.IsNullOrEmpty(archivePath))
                {
                    archiveAccount = (Account8)((DIGWAccount8)account).GetArchiveAccount(archivePath);                   
                }
                else
                {
                    archiveAccount = (Account8)((DIGWAccount8)account).GetArchiveAccount(String.Empty);                    
                }

                ProcessAccount(archiveAccount, statistics, true, ref exportedIds);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to process archive for path: " + archivePath);
                throw new GroupWiseExporterException("Unable to export archive. " + ex.Message);
            }
            finally
            {
                ComObjectReleaseUtil.Release<Account8>(ref archiveAccount);
            }
        }

        #region Private methods (process account)

        /// <summary>
        /// Exports one opened account, either the mailbox or an archive. Settings are exported only
        /// for users and mail for users and groups. For the Google_GmailGroups import with a group
        /// or public folder, and for the Google_GmailVault import, nothing past mail is exported.
        /// Otherwise contacts (mailbox only), calendars and tasks follow.
        /// </summary>
        private void ProcessAccount(Account8 account, UserStatistics statistics, bool archive, ref HybridSet<String> exportedMessageIds)
        {
            if (archive)
                _logger.Info("Processing archive account");
            else
                _logger.Info("Processing account");

            _logger.Info("Items to process, mail: {0}, calendar: {1}, contacts: {2}", _user.ProcessMail.ToString(), _user.ProcessCalendar.ToString(), _user.ProcessContacts.ToString());

            statistics.UpdateStatus("Starting Export", MigrationState.Processing);
            
            // Process user settings (signatures, delegates, rules). Disabled on secondary accounts and groups
            if (_user.ObjectType == UserType.User)
            {
                ExportUserSettings(account, statistics);

                if (_monitor != null)
                    _monitor.ProcessUserItems(statistics);
            }


            // Export mail
            if (_user.ProcessMail && (_user.ObjectType == UserType.User || _user.ObjectType == UserType.Group))
            {
                _logger.Info("Processing mail");
                ExportMessages(account, statistics, ref exportedMessageIds, archive);
            }

            // Skip items for which there isn't a destination
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.Google_GmailGroups 
                && _user.IsGroupOrPublicFolder())
            {
                _logger.Info("Migrating to Google Group, processing mail only");

            }
            else if(_configuration.MigrationPlatformImport == MigrationPlatformImport.Google_GmailVault)
            {
                _logger.Info("Migrating to Google Vault, processing mail only");
            }
            else
            {

				// No other items for archives (so far)
                // Process Contacts
                if (!archive && _user.ObjectType == UserType.User)
                {
                    if (_user.ProcessContacts)
                    {
                        _logger.Info("Processing contacts");
                        ExportContacts(account, statistics, false);

                        if (_monitor != null)
                            _monitor.ProcessContacts(statistics, false);
                    }
                }


                // A fresh set for this pass, separate from the message id set; calendar and task
                // export share it, so ids recorded by the calendar export are present when tasks
                // are exported, but nothing carries over between the mailbox and archive passes.
                var exportedIds = new HybridSet<String>(useBloomFilter: true);

                if (_user.ProcessCalendar)
                {
                    _logger.Info("Processing calendar");
                    ExportCalendars(account, statistics, archive, ref exportedIds);

                    if (_monitor != null)
                        _monitor.ProcessCalendar(statistics);
                }

                // Tasks require a user object, unlike the calendar, which also runs for groups
                // when ProcessCalendar is set.
                if (_user.ProcessTasks && _user.ObjectType == UserType.User)
                {
                    _logger.Info("Processing tasks");
                    ExportTasks(account, statistics, archive, ref exportedIds);

                    if (_monitor != null)
                        _monitor.ProcessTasks(statistics);
                }
            }
        }

        #endregion

        #region Private methods (process group)

        /// <summary>
        /// Groups are not logged into; the helper exports them with the current user and monitor.
        /// </summary>
        private void ProcessGroup(UserStatistics statistics)
        {
            Core.Groups.IGroupsExporterHelper groupsExporterHelper = new GroupWiseGroupsExporterHelper(_configuration);
            groupsExporterHelper.ProcessGroup(statistics, _user, _monitor);
        }

        #endregion

        #region Private methods (user settings)

        /// <summary>
        /// Signature, delegates and rules are exported in that order from one item exporter bound
        /// to this account and the user's import name; an exception from any of them stops the
        /// remaining ones and propagates to the caller.
        /// </summary>
        private void ExportUserSettings(Account8 account, UserStatistics statistics)
        {
            try
            {
                statistics.UpdateStatus("Processing User Account Settings", MigrationState.Processing);

                var itemExporter = new GroupWiseUserItemExporter(_configuration, account, _user.ImportName);
                itemExporter.ExportUserSignature(statistics);
                itemExporter.ExportAccountDelegates(statistics);
                itemExporter.ExportAccountRules(statistics);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Private methods (calendar)

        /// <summary>
        /// Runs the calendar exporter on the main calendar, then, when MigrateAllCalendars is set
        /// for a user, every subfolder of the calendar. Last it exports the main calendar folder's
        /// appointments as MainCalendar. Incoming shared folders, including the main calendar
        /// itself, are skipped unless MigrateSharedCalendars is set. Errors are logged unless a
        /// stop was requested, and are always rethrown.
        /// </summary>
        private void ExportCalendars(Account8 account, UserStatistics statistics, bool archive, ref HybridSet<String> exportedIds)
        {
            statistics.UpdateStatus("Processing calendar", MigrationState.Processing);

            try
            {
                // Export main calendar
                var exporter = new GroupWiseCalendarExporter(_configuration, (Folder6)((DIGWAccount8)account).Calendar, _user.ImportName, CalendarType.MainCalendar);
                // The first argument is true only when all calendars are migrated and the owner is
                // a user, matching the condition for the subfolder loop below.
                exporter.Export(_configuration.MigrateAllCalendars && _user.ObjectType == UserType.User, account);

                // Export subcalendars
                if (_configuration.MigrateAllCalendars && _user.ObjectType == UserType.User)
                {
                    var allFolders = ((DIGWFolder)account.Calendar).AllFolders;

                    if (allFolders != null)
                    {
                        // Every folder under the calendar is exported as a SubCalendar using the
                        // shared id set, so the main calendar export that follows sees their ids.
                        foreach (Folder6 folder in (DIGWFolders)allFolders)
                        {
                            if (GroupWiseFolder.IsSharedIncomingFolder(folder) &&
                                !_configuration.MigrateSharedCalendars)
                            {
                                _logger.Debug("Calendar " + folder.Name +
                                              " is incoming shared folder and appointments will not be migrated");
                                continue;
                            }

                            statistics.UpdateStatus(
                                (string.Format("Processing calendar (processing '{0}')", (object)folder.Name)),
                                MigrationState.Processing);

                            var groupWiseFolder = new GroupWiseFolder(_configuration, account, folder, _user, false, true,
                                false, archive);

                            groupWiseFolder.ProcessCalendar(statistics, CalendarType.SubCalendar, ref exportedIds);
                        }

                        allFolders = null;
                    }
                }
                // Process main calendar itself
                if (GroupWiseFolder.IsSharedIncomingFolder((Folder6)account.Calendar) &&
                    !_configuration.MigrateSharedCalendars)
                {
                    _logger.Debug(
                        "Main calendar is incoming shared folder (!) and will not be migrated");
                    return;
                }

                statistics.UpdateStatus(
                    (string.Format("Processing calendar (processing '{0}')", ((Folder6)account.Calendar).Name)),
                    MigrationState.Processing);

                var groupWiseFolder1 = new GroupWiseFolder(_configuration, account, (Folder6)account.Calendar, _user, false, true,
                                              false, archive);

                groupWiseFolder1.ProcessCalendar(statistics, CalendarType.MainCalendar, ref exportedIds);
            }
            catch (Exception ex)
            {
                // When the controller is stopping, the exception is still rethrown but not logged
                // as an error.
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "Unexpected exception when exporting calendars.");
                }
                throw;
            }
        }

        #endregion

        #region Private methods (tasks)

        /// <summary>
        /// Exports the account's checklist folder as tasks through
        /// GroupWiseFolder.ProcessChecklist, sharing the id set filled by the calendar export; the
        /// folder is released in finally, and errors are logged unless stopping and then rethrown.
        /// </summary>
        private void ExportTasks(Account8 account, UserStatistics statistics, bool archive, ref HybridSet<String> exportedIds)
        {
            statistics.UpdateStatus("Processing tasks", MigrationState.Processing);

            Folder6 checklist = null;

            try
            {
                // Process to-do list
                checklist = (Folder6)account.Checklist;

                statistics.UpdateStatus(
                    (string.Format("Processing tasks (processing '{0}')", (object)checklist.Name)),
                    MigrationState.Processing);

                // Compared with the calendar folders, the third flag is true here, which selects
                // the checklist configuration of GroupWiseFolder.
                var groupWiseFolder = new GroupWiseFolder(_configuration, account, checklist, _user, false, true, true, archive);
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
                ComObjectReleaseUtil.Release<Folder6>(ref checklist);
            }

        }

        #endregion

        #region Private methods (contacts)

        /// <summary>
        /// Two fresh sets, one for contact ids and one for group ids, are shared by every address
        /// book processed in this call. In system address book mode only the system book is read.
        /// Otherwise, when the account has address books, four passes run in a fixed order.
        /// </summary>
        private void ExportContacts(Account8 account, UserStatistics statistics, bool systemAddressBook)
        {
            var exportedContactIds = new HybridSet<String>(useBloomFilter: true);
            var exportedGroupIds = new HybridSet<String>(useBloomFilter: true);

            statistics.UpdateStatus("Processing contacts", MigrationState.Processing);

            try
            {
                // Process system address book
                if (systemAddressBook)
                {
                    ProcessSystemAddressBook(account, statistics, exportedContactIds, exportedGroupIds);
                    return;
                }

                // Order matters: the processUsers=true pass runs over personal and then system
                // books before the processUsers=false pass runs over both, so every first-pass
                // item from all books is recorded before any second-pass item.
                if (((DIGWAccount8)account).AddressBooks != null)
                {
                    // Process personal addressbooks 
                    ProcessAddressBooks(account, statistics, exportedContactIds, exportedGroupIds, false, true);

                    // Process shared (system/domain) addressbooks
                    ProcessAddressBooks(account, statistics, exportedContactIds, exportedGroupIds, true, true);

                    // Personal addressblooks
                    ProcessAddressBooks(account, statistics, exportedContactIds, exportedGroupIds, false, false);

                    // Shared (system/domain) addressblooks
                    ProcessAddressBooks(account, statistics, exportedContactIds, exportedGroupIds, true, false);
                }
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "Unexpected exception when exporting contacts.");
                }

                throw;
            }
        }

        /// <summary>
        /// Exports the account's system address book by itself. It runs the users pass and then the
        /// other pass on one exporter flagged with ProcessSystemAddressBook, and only then calls
        /// MarkSystemAddressBookOperations. The book is released even if an exception is thrown.
        /// </summary>
        private void ProcessSystemAddressBook(Account8 account, UserStatistics statistics, HybridSet<String> exportedContactIds, HybridSet<String> exportedGroupIds)
        {
            AddressBook systemAddressBook = null;

            try
            {
                statistics.UpdateStatus("Processing System Address Book", MigrationState.Processing);
                _logger.Info("Processing System Address Book");

                systemAddressBook = ((DIGWAccount8)account).SystemAddressBook;
                var groupWiseAddressBook = new GroupWiseAddressBookExporter(_configuration, account, systemAddressBook, _user, exportedContactIds, exportedGroupIds);

                groupWiseAddressBook.ProcessSystemAddressBook = true;
                groupWiseAddressBook.ProcessAddressBook(statistics, true);
                groupWiseAddressBook.ProcessAddressBook(statistics, false);
                groupWiseAddressBook.MarkSystemAddressBookOperations();
            }

            finally
            {
                ComObjectReleaseUtil.Release<AddressBook>(ref systemAddressBook);
            }
        }

        /// <summary>
        /// Walks the account's address books and exports those of the requested kind that
        /// AllowAddressBookMigration accepts. Books of any other object type are skipped without a
        /// check, and each book is released after its iteration.
        /// </summary>
        private void ProcessAddressBooks(Account8 account, UserStatistics statistics, HybridSet<String> exportedContactIds, HybridSet<String> exportedGroupIds, bool systemAddressBooks, bool processUsers)
        {
            // The COM collection is 1-based, so Count 3 visits items 1, 2 and 3; Count is read
            // again on every iteration.
            for (var i = 1; i < ((DIGWAddressBooks)((DIGWAccount8)account).AddressBooks).Count + 1; i++)
            {
                AddressBook addressBook = null;

                try
                {
                    addressBook = ((DIGWAddressBooks)((DIGWAccount8)account).AddressBooks).Item(i);

                    _logger.Debug("Address book: {0}, Type: {1}, SubType: {2} ", ((DIGWCAddressBook)addressBook).Name, ((DIGWCAddressBook)addressBook).ObjType, ((DIGWCAddressBook)addressBook).Subtype);

                    // Process system addressbooks or personal addressbooks that are not system
                    if ((systemAddressBooks && ((DIGWCAddressBook)addressBook).ObjType == AddressBookTypeConstants.DIGWAddressBookTypeSystemAddressBook)
                                || ((!systemAddressBooks) && ((DIGWCAddressBook)addressBook).ObjType == AddressBookTypeConstants.DIGWAddressBookTypePersonalAddressBook))
                    {
                        if (AllowAddressBookMigration(addressBook))
                        {
                            var groupWiseAddressBook = new GroupWiseAddressBookExporter(_configuration, account, addressBook, _user, exportedContactIds, exportedGroupIds);
                            groupWiseAddressBook.ProcessAddressBook(statistics, processUsers);
                        }
                    }
                }
                finally
                {
                    ComObjectReleaseUtil.Release<AddressBook>(ref addressBook);
                }
            }
        }

        /// <summary>
        /// Decides whether a book may be migrated based on its sharing state. Below GroupWise_2012,
        /// or with MigrateSharedContacts set, it always allows. Otherwise it reads the AddressBook3
        /// Shared property and rejects only books shared to this user by someone else (incoming);
        /// outgoing and unshared books pass.
        /// </summary>
        private bool AllowSharedAddressBookMigration(AddressBook addressBook)
        {
            if (_configuration.MigrationPlatform < MigrationPlatformExport.GroupWise_2012)
            {
                return true;
            }

            if (_configuration.MigrateSharedContacts)
            {
                return true;
            }

            var addressBook2013 = (AddressBook3)addressBook;
            _logger.Debug("Address book folder: {0}, sharing: {1}.", string.IsNullOrEmpty(((DIGWCAddressBook)addressBook).Name) ? "Unknown" : ((DIGWCAddressBook)addressBook).Name, addressBook2013.Shared);       
            return addressBook2013.Shared != SharedFolderConstants.DIGWSharedFolderIncoming;
        }

        /// <summary>
        /// Maps the AddressBookMigration setting, the book type and its subtype to a decision. Each
        /// accepted path still ends in AllowSharedAddressBookMigration; any combination not matched
        /// logs a skip and returns false.
        /// </summary>
        private bool AllowAddressBookMigration(AddressBook addressBook)
        {
            // With ProcessNone the type and subtype are never examined; the result is whatever the
            // sharing check returns.
            if (_configuration.AddressBookMigration == AddressBookMigration.ProcessNone)
            {
                return AllowSharedAddressBookMigration(addressBook);
            }

            // Personal address book
            if (((DIGWCAddressBook)addressBook).ObjType == AddressBookTypeConstants.DIGWAddressBookTypePersonalAddressBook)
            {
                if (_configuration.AddressBookMigration == AddressBookMigration.ProcessOnlyShared)
                {
                    return AllowSharedAddressBookMigration(addressBook);
                }

                // Trace: with ProcessOnlyPersonal and a personal book of the shared subtype, this
                // returns the sharing check. With a different subtype none of the branches match,
                // so the book reaches the skip log and false.
                if (_configuration.AddressBookMigration == AddressBookMigration.ProcessOnlyPersonal
                    || _configuration.AddressBookMigration == AddressBookMigration.ProcessAllBothPersonalAndShared)
                {
                    if (((DIGWCAddressBook)addressBook).Subtype == AddressBookSubtypeConstants.DIGWAddressBookSubTypeShared)
                    {
                        return AllowSharedAddressBookMigration(addressBook);
                    }
                }

                // These two settings accept personal books only when the subtype is not the shared
                // one, the opposite of the branch above.
                if (_configuration.AddressBookMigration == AddressBookMigration.SkipPersonalAndSharedAddressBooks
                    || _configuration.AddressBookMigration == AddressBookMigration.ProcessSharedPersonalSkipNone)
                {
                    if (((DIGWCAddressBook)addressBook).Subtype != AddressBookSubtypeConstants.DIGWAddressBookSubTypeShared)
                    {
                        return AllowSharedAddressBookMigration(addressBook);
                    }
                }

            }
            else if (((DIGWCAddressBook)addressBook).ObjType == AddressBookTypeConstants.DIGWAddressBookTypeSystemAddressBook)
            {
                // System address book
                if (_configuration.AddressBookMigration == AddressBookMigration.ProcessOnlySystem
                            || _configuration.AddressBookMigration == AddressBookMigration.ProcessAllBothPersonalAndShared
                            || _configuration.AddressBookMigration == AddressBookMigration.ProcessSharedPersonalSkipNone)
                {
                    return AllowSharedAddressBookMigration(addressBook);
                }

            }

            _logger.Debug("Skipping address book folder: {0}, folder not migrated due to user settings.", string.IsNullOrEmpty(((DIGWCAddressBook)addressBook).Name) ? "Unknown" : ((DIGWCAddressBook)addressBook).Name);
            return false;
        }

        #endregion

        #region Private methods (mail)
        
        /// <summary>
        /// Exports mail from every folder in AllFolders and then from the sent items folder, each
        /// through GroupWiseFolder.ProcessMail with the shared id set. It then lets the monitor
        /// process stored ids. A folder that cannot be read is recorded as a folder error and
        /// skipped, while any other failure is logged unless stopping and rethrown; the folder
        /// collection is released at the end.
        /// </summary>
        private void ExportMessages(Account8 account, UserStatistics statistics, ref HybridSet<String> exportedMessageIds, bool archive)
        {
            statistics.UpdateStatus("Processing mail", MigrationState.Processing);

            Folders folders = null;

            try
            {
                folders = ((DIGWAccount8)account).AllFolders;

                _logger.Debug(string.Format("Number of folders is {0}", folders.Count));
                _logger.Debug(string.Format("Account is archive: {0}", ((DIGWAccount8)account).Archived));

                // Mailbox name passed to GetFullName, which uses it to compute each folder's full
                // name and whether the folder lies in the mailbox or is shared in either
                // direction.
                var mailBoxName = ((DIGWFolder)((DIGWAccount8)account).MailBox).Name;
                string folderName = String.Empty;

                // 1-based COM indexing: for Count 4, i takes 1 to 4.
                for (var i = 1; i < folders.Count + 1; i++)
                {

                    #region Folder
                    Folder6 folder = null;
                    bool inMailBox = false;
                    bool incomingSharedFolder = false;
                    bool outgoingSharedFolder = false;

                    // Folder
                    try
                    {
                        folder = (Folder6)folders.Item(i);
                        folderName = GroupWiseFolder.GetFullName(_configuration, folder, mailBoxName,
                                                      out inMailBox, out incomingSharedFolder, out outgoingSharedFolder);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(string.Format("Unable to get folder number: {0}, message is: {1}", i, ex.Message));
                        // The error is saved under a label built from the index, e.g. "Mail
                        // Folder: Number 3", and the loop continues with the next folder.
                        Core.ItemResult.SaveFolderError(_configuration, statistics, _user.ImportName, "Mail Folder: Number " + i, ex);
                        folder = null;
                    }
                    #endregion

                    if (folder != null)
                    {
                        try
                        {
                            // GroupWise recovery folder
                            if (folder.ObjType == FolderTypeConstants.DIGWFolderTypeGWPersRecover)
                                continue;

                            _logger.Debug("Processing folder name: " + folderName);

                            // insideSentItems is false here; sent items get their own pass below
                            // with that flag set.
                            if (AllowFolderMigration(folderName, inMailBox, false))
                            {
                                // An empty full name, such as the mailbox root, is shown as
                                // "Mailbox" in the status text.
                                statistics.UpdateStatus(string.Format("Processing mail ('{0}')", string.IsNullOrEmpty(folderName)?"Mailbox":folderName), MigrationState.Processing);

                                // The folder gets the location flags from GetFullName and the
                                // monitor; the first boolean is false here and true only for the
                                // sent items folder below.
                                var groupWiseFolder = new GroupWiseFolder(_configuration, account, folder, _user, false, false, false, archive, inMailBox, outgoingSharedFolder, incomingSharedFolder, folderName, _monitor);
                                groupWiseFolder.ProcessMail(statistics, ref exportedMessageIds);
                            }

                        }
                        finally
                        {
                            ComObjectReleaseUtil.Release<Folder6>(ref folder);
                        }
                    }
                    else
                    {
                        _logger.Warn(string.Format("Unable to process folder number: {0}, folder is null", i));
                    }

                    // Called after each folder so memory is flushed between folders rather than
                    // once after the whole mailbox.
                    MemoryUtils.FlushMemory(true);
                }

                #region Sent items
                Folder6 sentItemsFolder = null;
                bool sentItems_inMailBox = false;
                bool sentItems_incomingSharedFolder = false;
                bool sentItems_outgoingSharedFolder = false;

                // Sent items
                try
                {
                    // Sent items are taken directly from the account, so this folder is exported
                    // in its own pass regardless of what the loop above did; folderName is reused
                    // from the loop.
                    sentItemsFolder = (Folder6)((DIGWAccount8)account).SentItems;
                    folderName = GroupWiseFolder.GetFullName(_configuration, (Folder6)sentItemsFolder, mailBoxName,
                                                  out sentItems_inMailBox,
                                                  out sentItems_incomingSharedFolder,
                                                  out sentItems_outgoingSharedFolder);

                }
                catch (Exception ex)
                {
                    _logger.Warn("Unable to get sent items folder, message is: " + ex.Message);
                    Core.ItemResult.SaveFolderError(_configuration, statistics, _user.ImportName, "Mail Folder: Sent Items", ex);
                    sentItemsFolder = null;
                }
                #endregion

                if (sentItemsFolder != null)
                {
                    try
                    {
                        // Same recovery-folder test as in the loop, combined with the folder
                        // filter using the SentItems location.
                        if ((sentItemsFolder).ObjType != FolderTypeConstants.DIGWFolderTypeGWPersRecover && AllowFolderMigration(folderName, sentItems_inMailBox, true))
                        {
                            _logger.Debug("Processing folder name: " + folderName);

                            statistics.UpdateStatus(string.Format("Processing mail ('{0}')", folderName), MigrationState.Processing);

                            var groupWiseFolder = new GroupWiseFolder(_configuration, account, sentItemsFolder, _user, true,
                                                           false, false, archive, sentItems_inMailBox,
                                                           sentItems_outgoingSharedFolder,
                                                           sentItems_incomingSharedFolder, folderName, _monitor);
                            groupWiseFolder.ProcessMail(statistics, ref exportedMessageIds);
                        }

                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release<Folder6>(ref sentItemsFolder);
                    }
                }
                else
                {
                    _logger.Warn("Unable to process sent items, folder is null");
                }


                // process missing contact or location ids (if any)
                if (_monitor != null)
                    _monitor.ProcessStoredIds(statistics, Core.MessageType.Mail, null);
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
                ComObjectReleaseUtil.Release<Folders>(ref folders);
            }
        }

        /// <summary>
        /// Instance shortcut that supplies the exporter's own configuration to the static overload.
        /// </summary>
        private bool AllowFolderMigration(string folderName, bool insideMailbox, bool insideSentItems)
        {
            return AllowFolderMigration(_configuration, folderName, insideMailbox, insideSentItems);
        }

        /// <summary>
        /// Maps the two flags to a folder location and lets FolderNameUtils decide by folder name
        /// and location. SentItems takes precedence over MailBox: with both flags true the location
        /// is SentItems, and with neither it is Other.
        /// </summary>
        internal static bool AllowFolderMigration(Configuration configuration, string folderName, bool insideMailbox, bool insideSentItems)
        {

            Core.Enums.FolderLocation location = Core.Enums.FolderLocation.Other;

            if (insideSentItems)
            {
                location = Core.Enums.FolderLocation.SentItems;
            }
            else if (insideMailbox)
            {
                location = Core.Enums.FolderLocation.MailBox;
            }

            return FolderNameUtils.AllowFolderMigration(configuration, folderName, location);

        }

        #endregion

        #endregion

        /// <summary>
        /// Loads the GroupWise user list into UserCache.AllUsers and returns it, or null if every
        /// source failed. GroupWise_2014 uses only GetGroupWise2014UserList. Other platforms try
        /// the admin API (unless GroupWiseUsersFromSystemAddressBook is set) and fall back to the
        /// given account's address book. Every failure is only logged as a warning.
        /// </summary>
        public static List<GroupWiseUser> GetGroupWiseUsers(Core.Configuration configuration, Account8 account, string userId)
        {

            List<GroupWiseUser> users = null;

            var groupWiseService = new GroupWiseService();

            // Whether resources are included depends on the import platform and is passed to every
            // list source below.
            var useResources =
                mireza.Migration.Core.PlatformHelper.IsResourceMigrationAllowed(configuration.MigrationPlatformImport);

            // GroupWise 2014
            if (configuration.MigrationPlatform == MigrationPlatformExport.GroupWise_2014)
            {
                try
                {
                    users = groupWiseService.GetGroupWise2014UserList(configuration, useResources);
                }
                catch (System.Exception ex)
                {
                    _logger.Warn("Unable to get GroupWise user list via Admin REST API. Message was: " + ex.Message);
                    users = null;
                }
            }
            else
            {
                // Try to get all users from GroupWise first, and if any error retrieve from local user's addressbook.
                if (!configuration.GroupWiseUsersFromSystemAddressBook)
                {
                    try
                    {
                        // A configured domain path takes priority; only when it is null or empty
                        // is the connection made by domain and tree name.
                        if (!string.IsNullOrEmpty(configuration.GroupwiseAdminDomainPath))
                        {
                            // Using Domain Path (most common)
                            groupWiseService.Connect(configuration.GroupwiseAdminDomainPath);
                        }
                        else
                        {
                            groupWiseService.ConnectByDN(configuration.GroupWiseDomain, configuration.GroupWiseTreeName);
                        }
                        users = groupWiseService.GetGroupWiseUserList(useResources);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("Unable to get GroupWise user list via Admin API, retrying with Address Book. Message was: " + ex.Message);
                        users = null;
                    }
                }

                // Try to get all users from Local user's addressbook
                if (users == null && account != null)
                {
                    try
                    {
                        users = groupWiseService.GetGroupWiseUserListAddressBook(configuration, account);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("Unable to get GroupWise user list via Address Book, Configuration settings will be used. Message was: " + ex.Message);
                        users = null;
                    }

                }
            }

            if (users != null)
            {
                // Each user is converted to a UserConfiguration before being added to the shared
                // cache, so the cache holds the same type as configured users.
                foreach (var gwUser in users)
                {
                    UserCache.AllUsers.Add(GroupWiseUser.ToUserConfiguration(configuration, gwUser));
                }
            }

            return users;

        }

    }

}
