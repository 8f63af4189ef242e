/*
 * Migrates one Notes user's data: it opens a Domino COM session (under Windows impersonation when
 * configured, with retries), builds the list of mail and archive databases from the user record
 * and configuration, checks them and rewrites server names to mapped IPs, then exports mail,
 * contacts, calendar and tasks in that order. ProcessAccount owns the session for the whole run
 * and releases it in a finally block. The Process* helpers log and rethrow, so a failing category
 * skips the ones after it. TestConnection is a separate short path that only checks that the
 * session and the configured user database can be opened.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Groups;
using Domino;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace mireza.Migration.Notes
{
    public class NotesUserExporter : UserExporterBase
    {
        static NotesUserExporter()
        {
            // Sets the inherited logger, named after this class, once before any instance is used.
            _logger = LogManager.GetLogger(nameof(NotesUserExporter));
        }

        public NotesUserExporter(Configuration configuration) : base(configuration) { }

        private string GetUserFriendlyName() 
        {
            // Falls back to "Unknown" when either the user or its ImportName is null.
            return _user?.ImportName?? "Unknown";
        }

        /// <summary>
        /// Starts the retry counter at 0, which allows the most attempts in InitializeSession.
        /// </summary>
        private NotesSession InitSession() => InitSession(0); 

        private NotesSession InitSession(int retry)
        {
            // In multi-server mode the session is created inside the impersonated Windows context,
            // using the configured account, password and logon type, so Notes connects as that
            // account rather than as the process identity.
            if (_configuration.MultiServerMigration)
            {
                _logger.Info("Impersonate user {WindowsUserName} to connect to Notes.", _configuration.NotesWindowsUserName);
                return Impersonator.RunAsUser(_configuration.NotesWindowsUserName, _configuration.NotesWindowsPassword, _configuration.NotesLogonType,
                    () => InitializeSession(retry));
            }
            else
            {
                return InitializeSession(retry);
            }
        }

        /// <summary>
        /// Recursive retry: each attempt sleeps 2 s, then creates and initializes a session with
        /// the admin password. A failure releases the half-built COM object and retries with retry
        /// + 1 until retry exceeds 10. From 0 that is 12 attempts (retry 0 through 11), and the
        /// attempt at retry 11 rethrows.
        /// </summary>
        private NotesSession InitializeSession(int retry) 
        {
            NotesSession session = null;
            try
            {
                Thread.Sleep(2000);
                session = new NotesSessionClass();
                session.Initialize(_configuration.NotesAdminPassword);
                return session;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Retry to initialize Notes session");
                // Release any remote session
                if (session != null)
                {
                    // Fully releases the COM reference so a session that failed to initialize is
                    // not kept alive between attempts.
                    Marshal.FinalReleaseComObject(session);
                }
                if(retry > 10)
                {
                    throw;
                }
                return InitializeSession(retry + 1);
            }
        }

        public void TestConnection()
        {
            // Starting at 9 limits the check to three attempts: retry 9 and 10 recurse, and retry
            // 11 rethrows.
            NotesSession session = InitSession(9);
            if (session == null)
                throw new NotesExporterException("Null Notes session");
            // Keeps MIME content as MIME instead of having Notes convert it to rich text.
            session.ConvertMime = false;

            _logger.Debug("Testing connection to {server} on db {dbname}", _configuration.NotesServerAddress, _configuration.NotesUserDatabase);
            // The false argument opens the existing database without creating it. A null result
            // means the server or path could not be opened.
            NotesDatabase db = session.GetDatabase(_configuration.NotesServerAddress, _configuration.NotesUserDatabase, false);
            if (db == null)
            {
                if (session != null)
                {
                    Marshal.FinalReleaseComObject(session);
                }
                throw new DatabaseException("Null user database");
            }

            if (db != null)
            {
                Marshal.FinalReleaseComObject(db);
            }

            if (session != null)
            {
                Marshal.FinalReleaseComObject(session);
            }
        }

        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
            // Failed-item reprocessing is handed to the base handler for unsupported sources.
            base.ProcessFailedItemsNotSupported();
        }

        /// <summary>
        /// Empty, so no platform pre-check runs for this exporter.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
        }

        /// <summary>
        /// Runs the whole account migration on one session. It resolves the database list (users
        /// only), notifies the monitor, loads the directory cache, then processes mail, contacts,
        /// calendar and tasks. The early returns and any exception still reach the finally block
        /// that releases the session.
        /// </summary>
        protected override void ProcessAccount(UserStatistics statistics)
        {
            _logger.Info("===============================> Process Account");
            _logger.Info("*UserF" + $" Mail: {_user.ProcessMail}" +
                        $" Calendar: {_user.ProcessCalendar}" +
                        $" Contacts: {_user.ProcessContacts}");
            statistics.UpdateStatus("+ Init Notes connection", MigrationState.InProgress);
            _logger.Info("Initializing Notes session...");
            _logger.Debug("Wait for Notes connection MUTEX lock........");
            // Session creation runs through MutexLocker under a fixed lock name, with 60000 passed
            // as its last argument. Every caller using that name goes through the same lock.
            NotesSession session = MutexLocker.LockAndExecute(() => InitSession(),
                "MutexLockNotesConnectionForProcessAccount", 60000);
            _logger.Debug("Notes session initialization MUTEX release...");
            _logger.Info("Notes version: " + session.NotesVersion.Trim() +
                " Platform: " + session.Platform.Trim());
            session.ConvertMime = false;

            try
            {
                string[] mailFiles = null;
                List<string> mailPath = new List<string>() {};

                // mailFiles stays null for non-user export types. Mail processing checks for that
                // null, and the later exporters receive it as is.
                if (_user.ExportObjectType.Equals(UserType.User))
                {
                    if (_configuration.NotesArchiveMigration == ArchiveMigration.ARCHIVE_ONLY ||
                        _configuration.NotesArchiveMigration == ArchiveMigration.BOTH)
                    {
                        // Feed archive folderspaths
                        UserConfiguration archiveUser =
                            MutexLocker.LockAndExecute(() => GetUserConfiguration(session), "MutexLockUserConfigurationRetrieval");
                        _user.BaseArchivePath = archiveUser.BaseArchivePath;
                        _user.ObjectRef = archiveUser.ObjectRef;

                        if(_configuration.NotesArchiveMigration == ArchiveMigration.ARCHIVE_ONLY ||
                            _configuration.NotesArchiveMigration == ArchiveMigration.BOTH)
                        {
                            // Paths are ';'-separated, and empty entries are dropped:
                            // "a.nsf;;srv!!b.nsf" gives two entries.
                            mailPath.AddRange(_user.BaseArchivePath.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                        }

                        if (_configuration.NotesArchiveMigration == ArchiveMigration.NORMAL ||
                            _configuration.NotesArchiveMigration == ArchiveMigration.BOTH)
                        {
                            mailPath.AddRange(_user.ArchivePath.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                        }
                    }
                    else
                        mailPath.AddRange(_user.ArchivePath.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));

                    // Validation runs before IP mapping, so the check sees the original
                    // server!!path notation.
                    CheckMailPath(mailPath);
                    MapResolveServersToIPs(mailPath);

                    mailFiles = mailPath.ToArray();

                    // An empty list ends the account with an exception before any export starts.
                    if (mailFiles.Length == 0)
                        throw new NotesExporterException("No mail file/server found");
                }

                // In LOAD_API_ONLY mode the monitor is not told about user items, and the method
                // returns right after mail processing.
                if (_configuration.MigrationPlatformImport.ToString() != "LOAD_API_ONLY")
                {
                    if (_user.ObjectType == UserType.User)
                    {
                        _monitor?.ProcessUserItems(statistics);
                    }
                }

                _logger.Info("Archiving configuration retrieval...");
                statistics.UpdateStatus("+ Retrieve Configuration", MigrationState.InProgress);

                // A directory failure is only logged. The assignment is then skipped, so
                // UserCache.AllUsers keeps whatever it held before, and the migration continues.
                try
                {
                    NotesUserService notesUserService = new (_configuration);
                    UserCache.AllUsers = notesUserService.GetAllUsersCached();
                    _logger.Info("Retrieved {usersCount} users from directory", UserCache.AllUsers.Count); 
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Error checking directory: {message}", ex.Message);
                }

                if (_user.ProcessMail)
                {
                    if ((_user.ObjectType == UserType.User ||
                        _user.ObjectType == UserType.MAILDATABASE) && mailFiles != null)
                    {
                        _logger.Info("Now processing user account mail...");
                        ProcessMail(session, statistics, mailFiles);
                    }
                }

                // Groups and public folders stop here when exporting to file, after mail has
                // already been attempted.
                if (_configuration.MigrationPlatformImport.ToString() == "EXPORT_TO_FILE" && _user.IsGroupOrPublicFolder())
                {
                    _logger.Info("Groups export is not supported");
                    return;
                }

                if (_configuration.MigrationPlatformImport.ToString() == "LOAD_API_ONLY")
                {
                    _logger.Info("Database path missing, Nothing to process.");
                    return;
                }
                
                // Contacts and tasks run only for user objects. Calendar also runs for other
                // object types, and ProcessCalendar chooses the path.
                if (_user.ProcessContacts && _user.ObjectType == UserType.User)
                {
                    _logger.Info("Now processing user account contacts...");
                    ProcessContacts(session, statistics, mailFiles);

                    if (_monitor != null)
                        _monitor.ProcessContacts(statistics, false);
                }
                
                if (_user.ProcessCalendar)
                {
                    _logger.Info("Now processing user account calendar...");
                    ProcessCalendar(session, statistics, mailFiles);

                    if (_monitor != null)
                        _monitor.ProcessCalendar(statistics);
                }

                if (_user.ProcessTasks && _user.ObjectType == UserType.User)
                {
                    _logger.Info("Now processing user account tasks...");
                    ProcessTasks(session, statistics, mailFiles);

                    if (_monitor != null)
                        _monitor.ProcessTasks(statistics);
                }

            }
            finally
            {
                // Releases the session on every exit path, including the early returns and
                // exceptions from any category.
                Marshal.ReleaseComObject(session);
            }
        }

        /// <summary>
        /// An entry passes if it is a rooted path or an existing file. Otherwise it must split on
        /// '!' into exactly two parts, as in "srv!!mail\a.nsf". A relative, missing "mail\a.nsf"
        /// (one part) or "a!b!c" (three parts) throws and stops the account.
        /// </summary>
        private void CheckMailPath(List<string> mailPath)
        {
            foreach (string item in mailPath)
            {
                _logger.Debug("Mail database path checking: {item}", item);
                //Checking database path
                if (!Path.IsPathRooted(item) && !File.Exists(item))
                {
                    if(item.Split(new char[] { '!' }, StringSplitOptions.RemoveEmptyEntries).Length != 2)
                    {
                        string errorMessage = $"Mail database cannot be found: {item}";
                        _logger.Error(errorMessage);
                        throw new NotesExporterException(errorMessage);
                    }
                }
            }
        }

        private void MapResolveServersToIPs(List<string> mailPath)
        {
            // With no mappings configured, every entry is left as it is.
            if (_configuration.NotesServerToIPMapping.Count > 0)
            {
                //Bypass calling server address, open it directly an internal domain and not dns
                //Replace each item notation, server!!path with IP!!path using name-value mapping, name=server [to lowercase original]
                for (int i = 0; i < mailPath.Count; i++)
                {
                    // RemoveEmptyEntries turns "server!!path" into two parts. Entries without '!'
                    // give one part and are skipped.
                    string[] result = mailPath[i].Split(new char[] { '!' }, StringSplitOptions.RemoveEmptyEntries);

                    //Should have 2 items server!!path
                    if (result.Length > 1)
                    {
                        // Normalizes the server part before matching: "tcp:srv01" becomes "SRV01".
                        // The case-insensitive comparison then matches any case of the configured
                        // name.
                        string dbServerName = NotesDbWithoutReplicaId(result[0]);
                        _logger.Debug("Analyzing server: {server}", dbServerName);

                        foreach (var nameValueItem in _configuration.NotesServerToIPMapping)
                        {
                            if (nameValueItem.Name.Equals(dbServerName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                string dbfileNameMappedIP = $"{nameValueItem.Value}!!{result[1]}";
                                _logger.Debug("Replacement for {olditem} => {newitem}", mailPath[i], dbfileNameMappedIP);
                                // Replaces the entry in place with "value!!path". The break makes
                                // the first matching mapping win.
                                mailPath[i] = dbfileNameMappedIP;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remove the protocol prefixes from a Notes server address and return it in upper case
        /// </summary>
        private string NotesDbWithoutReplicaId(string notesAddress)
        {
            // Upper-cases first so the upper-case prefixes below match any input casing.
            string result = notesAddress.ToUpper();
            List<string> listOfProtocols = new List<string>();
            listOfProtocols.Add("TCP:");
            listOfProtocols.Add("NOTESS:");
            listOfProtocols.Add("NOTES:");

            // Every occurrence of each listed prefix is removed, not only a leading one.
            foreach (string protocol in listOfProtocols)
            {
                if (result.Contains(protocol))
                {
                    result = result.Replace(protocol, string.Empty);
                }
            }
            _logger.Debug("Converting notes address from {address} to {to}", notesAddress, result);
            return result;
        }

        private UserConfiguration GetUserConfiguration(NotesSession session)
        {
            _logger.Debug("Retrieving archive configuration from mail database for user: {username}", _user.ExportName);
            int retryAttempts = 0;

            // Retries the lookup in a loop. Attempts run with retryAttempts 0 to 3, so four in
            // all, and a failure at 3 rethrows. Between attempts the thread waits 500 ms plus a
            // random multiple of 100 ms, so a draw of 5 waits 1000 ms.
            while (true)
            {
                NotesView userView = null;
                NotesDocument userDoc = null;

                try
                {
                    userView = NotesUserService.GetUserView(_configuration, session);
                    if (userView == null)
                    {
                        throw new NotesExporterException("Null user view");
                    }

                    // Looks the user up by ExportName with an exact match. A missing document
                    // throws into the retry path.
                    userDoc = userView.GetDocumentByKey(_user.ExportName, true);
                    if (userDoc == null)
                    {
                        throw new NotesExporterException("Null user document");
                    }

                    // Reads the user document's items into a dictionary, with the result discarded
                    // here.
                    NotesItemHelper.ReadItemsToDictionary(_configuration, userDoc, "User Document");

                    // The server connection map passed here is the one NotesUserService returns
                    // from its cached map.
                    Dictionary<string, string> dictNotesServerConnection = NotesUserService.GetCachedServerConnectionMap(session, _configuration);

                    UserConfiguration userAccount = NotesUserService.GetUserConfiguration(_configuration, session, userDoc, dictNotesServerConnection);
                    if (userAccount == null)
                    {
                        throw new NotesExporterException("Null user configuration");
                    }

                    return userAccount;

                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Failed to retrieve user config for {user}: {message}.. Attempt {count}",
                        _user.ExportName, ex.Message, retryAttempts);

                    if (retryAttempts > 2)
                        throw;

                    Thread.CurrentThread.Join(500 + SafeRandom.Next(1, 20) * 100);
                    retryAttempts++;
                }
                finally
                {
                    // Releases the document and view on every attempt, including the successful
                    // return, so no COM references are kept between attempts.
                    if (userDoc != null) Marshal.ReleaseComObject(userDoc);
                    if (userView != null) Marshal.ReleaseComObject(userView);
                }
            }
        }


        private void ProcessMail(NotesSession session, UserStatistics statistics, string[] filesList)
        {
            statistics.UpdateStatus("Now processing user account mail...", MigrationState.InProgress);
            try
            {
                _logger.Debug("Retrieving mails from databases...");
                NotesMailExporter nrm = new(_configuration, session, _user, statistics, _monitor);
                // Exports every database in the list in one call, with the shared session.
                nrm.ExportDatabases(filesList);
            }
            catch (Exception ex)
            {
                // Errors are not logged while a stop is in progress. The rethrow always happens,
                // so contacts, calendar and tasks are skipped.
                if (!Controller.Stop)
                    _logger.Error(ex, "Process mail failed");
                throw; // Rethrow to halt user process
            }
        }

        private void ProcessContacts(NotesSession session, UserStatistics statistics, string[] mailFiles)
        {
            statistics.UpdateStatus("Now processing user account contacts...", MigrationState.InProgress);

            try
            {
                _logger.Debug("Retrieving contacts from databases...");
                AddressBookExporter ncr = new(_configuration, session, _user, statistics, _monitor);
                // Receives the same database list as mail, which can be null for non-user types.
                ncr.ExportAddressBooks(mailFiles);

            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                    _logger.Error(ex, "Process contacts failed");
                throw;
            }
        }

        private void ProcessCalendar(NotesSession session, UserStatistics statistics, string[] mailFiles)
        {
            statistics.UpdateStatus("Now processing user account calendar...", MigrationState.InProgress);
            try
            {
                _logger.Debug("Retrieving calendar from databases...");
                AppointmentExporter ncr = new(_configuration, session, _user, statistics, _monitor);

                // Users export from their mail files. Resources use a "server!!database" path
                // built from configuration. Any other type exports nothing here.
                if (_user.ObjectType == UserType.User)
                    ncr.ExportUsers(mailFiles);
                else if (_user.ExportObjectType == UserType.Resource){
                    ncr.ExportResources($"{_configuration.NotesServerAddress}!!{_configuration.NotesResourceDatabase}");
                }
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                    _logger.Error(ex, "Process calendar failed");
                throw;
            }
        }

        private void ProcessTasks(NotesSession session, UserStatistics statistics, string[] mailFiles)
        {
            statistics.UpdateStatus("Now processing user account tasks...", MigrationState.InProgress);
            try
            {
                _logger.Debug("Retrieving tasks from databases...");
                NotesTaskImporter taskRetriever = new(_configuration, session, _user, statistics, _monitor);
                // Task export goes through an importer class that takes the same database list as
                // the other categories.
                taskRetriever.ImportDatabases(mailFiles);
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                    _logger.Error(ex, "Process task failed");
                throw;
            }
        }
    }
}
