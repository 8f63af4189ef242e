/*
 * Exports one Notes user's data during a migration. It opens a Notes COM session, resolves and
 * checks the user's mailbox and archive database paths, and rewrites server names through the
 * configured address map. It then passes the same session and path array to the mail, contacts,
 * calendar and task exporters, chosen by the user's flags and the import platform. ProcessAccount
 * is the entry point: it creates the session under a named lock and releases it in its finally
 * block. It uses the _user, _configuration, _monitor and _logger members that it does not declare.
 * Session creation retries by recursion, and the user configuration lookup retries with a random
 * delay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using mireza.Common;
using mireza.Migration.Core;
using Domino;
using NLog;

namespace mireza.Migration.Notes {
    public class NotesUserExporter : UserExporterBase {
        /// <summary>
        /// One Random shared by all instances, used only to spread the retry delays in
        /// GetUserConfiguration.
        /// </summary>
        static readonly Random random = new Random();

        /// <summary>
        /// Assigns the shared _logger once per type, so entries from every instance carry this
        /// class name.
        /// </summary>
        static NotesUserExporter() {
            _logger = LogManager.GetLogger(nameof(NotesUserExporter));
        }

        public NotesUserExporter(Configuration configuration) : base(configuration) { }

        /// <summary>
        /// Return the user name
        /// </summary>
        /// <returns></returns>
        string GetUserName() {
            // Falls back to "anonymous" when no user is set or its ImportName is null.
            return this._user?.ImportName ?? "anonymous";
        }

        /// <summary>
        /// Create a new Session
        /// </summary>
        /// <returns></returns>
        NotesSession GetNotesSession() {
            // Starts the retry counter at 0, which allows up to twelve attempts (levels 0 through
            // 11) before the last exception is rethrown.
            return this.GetNotesSession(0);
        }

        /// <summary>
        /// Create a new Session
        /// </summary>
        /// <returns></returns>
        NotesSession GetNotesSession(int retryLevel) {
            // The impersonation lasts only while the session is created; the Impersonator is
            // disposed as soon as the inner call returns or throws.
            if (this._configuration.MultiServerMigration) {
                _logger.Info("Impersonate as " + _configuration.NotesWindowsUserName);
                // Only use impersonation when doing a multiserver migration during the data stage
                using (Impersonator imp = new Impersonator(this._configuration.NotesWindowsUserName, this._configuration.NotesWindowsPassword)) {
                    return this.GetNotesSessionInner(retryLevel);
                }
            }
            else {
                return this.GetNotesSessionInner(retryLevel);
            }
        }

        NotesSession GetNotesSessionInner(int retryLevel) {
            NotesSession session = null;
            try {
                // Every attempt, including the first, waits two seconds before creating the COM
                // object, so twelve failed attempts take at least 24 seconds.
                Thread.Sleep(2 * 1000);
                session = new NotesSessionClass();
                // The admin password is sent to Initialize; any failure here falls into the catch
                // and leads to a retry.
                session.Initialize(this._configuration.NotesAdminPassword);
                return session;
            }
            catch (System.Exception ex) {
                _logger.Error(ex, "Unable to create notes session");
                if (session != null) {
                    // Releases the partly created COM object before retrying, so failed attempts
                    // don't keep references alive.
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(session);
                    session = null;
                }
                // Level 11 is the last attempt; a bare throw keeps the original stack trace.
                if (retryLevel > 10) {
                    throw;
                } else {
                    // Each retry recurses one level deeper and goes through the same two-second
                    // wait.
                    return this.GetNotesSessionInner(retryLevel + 1);
                }
            }
        }

        public void TestConnection() {
            // Starting at level 9 allows three attempts (9, 10, 11), so a failed connection test
            // gives up after about six seconds of waits.
            NotesSession session = this.GetNotesSession(9);
            if (session == null) {
                throw new Exception("Unable to connect to notes you might move the notes.ini to a different folder and restart as a service");
            }

            // With ConvertMime off, MIME items are read as MIME and not converted to rich text.
            session.ConvertMime = false;

            _logger.Debug("TestConnection..." + this._configuration.NotesServerAddress + "!!" + this._configuration.NotesUserDatabase);

            // The last argument stops Domino from creating the database, so null means it could
            // not be opened on that server.
            if (session.GetDatabase(this._configuration.NotesServerAddress, this._configuration.NotesUserDatabase, false) == null) {
                throw new Exception("Unable to open database names");
            }
        }

        /// <summary>
        /// Empty override, so no Notes-specific check runs before the account is processed.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics) {
        }

        /// <summary>
        /// Migrate users
        /// </summary>
        /// <param name="statistics"></param>
        protected override void ProcessAccount(UserStatistics statistics) {            
            _logger.Info("NotesUserExporter.ProcessAccount");
            _logger.Info("  MigrationProcessMail=" + this._user.ProcessMail + ", MigrationProcessCalendar=" + this._user.ProcessCalendar + ", MigrationProcessContacts=" + this._user.ProcessContacts);
            statistics.UpdateStatus("Mail-Count", MigrationState.InProgress);

            // Create new session, because we are running multhreaded
            _logger.Info("Login to notes");
            _logger.Debug("Create notes session");
            // Session creation is serialized across worker threads through the named lock
            // "NotesSessionCreate", with a 60000 ms value passed as the timeout.
            NotesSession session = MutexLocker.LockAndExecute(() => this.GetNotesSession(), "NotesSessionCreate", 60 * 1000);
            _logger.Debug("Session created");
            _logger.Info("  NotesVersion=" + session.NotesVersion.Trim() + ", Platform=" + session.Platform.Trim());
            // Set again on this session so the mail, contact, calendar and task exporters all read
            // MIME items unconverted.
            session.ConvertMime = false;

            try {
                // Stays null unless the export type is Mail; the contact, calendar and task
                // exporters then receive null paths.
                string[] importFiles = null;

                // Get archive or mail file, exclude public and group folders objects
                // To get a list of all mailfiles use: http://www-12.lotus.com/ldd/nd6forum.nsf/DateAllFlatWeb/0cef84a1a31cddd5852574e900120cc2?OpenDocument
                if (this._user.ExportObjectType.Equals(UserType.Mail)) {
                    List<string> files = new List<string>();

                    // In per-server or combined archive mode, the user's current BaseArchivePath
                    // and ObjectRef are first looked up in the directory and written into _user.
                    if (this._configuration.NotesArchiveMigration == ArchiveMigration.PerserverArchives || this._configuration.NotesArchiveMigration == ArchiveMigration.Both) {
                        // Attach to the source server
                        UserConfiguration tmpConfig= MutexLocker.LockAndExecute(() => this.GetUserConfiguration(session), "NotesGetSourceArchivePath", -1);
                        // Overwrites the user's values with the freshly read ones before they are
                        // split into paths.
                        this._user.BaseArchivePath = tmpConfig.BaseArchivePath;
                        this._user.ObjectRef = tmpConfig.ObjectRef;
                        
                        // Split archive location
                        if (this._configuration.NotesArchiveMigration == ArchiveMigration.PerserverArchives || this._configuration.NotesArchiveMigration == ArchiveMigration.Both) {
                            // Add archive for the old server
                            files.AddRange(this._user.BaseArchivePath.Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                        } 
                        // Central archives are added only in the combined mode here, after the
                        // per-server archives, so the server paths come first in the list.
                        if (this._configuration.NotesArchiveMigration == ArchiveMigration.CentralArchives || this._configuration.NotesArchiveMigration == ArchiveMigration.Both) {
                            files.AddRange(this._user.ArchivePath.Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                        }
                    }
                    else {
                        // Every other archive mode uses only the configured ArchivePath; for
                        // example "SRV1!!mail\a.nsf;;SRV2!!arch\a.nsf" gives two entries, because
                        // the empty entry is discarded.
                        files.AddRange(this._user.ArchivePath.Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries));                        
                    }

                    // Runs before the server-name rewrite, so the check sees the original
                    // server!!path form.
                    this.TestNotesFilesExists(files);
                    // Change the schema for migration over the network
                    this.ReplaceNotesImportSchema(files);

                    // An empty list, such as from a blank ArchivePath, stops this account with
                    // ExportStopException and no data is exported.
                    importFiles = files.ToArray();
                    if (importFiles.Length == 0) {
                        throw new ExportStopException("Skipped because of missing mailbox or archive");
                    }
                }

                // This can be skipped because, the monitoring is shared with Lotus/Domino.
                if (this._configuration.MigrationPlatformImport != MigrationPlatformImport.PureGSuite && this._user.ObjectType == UserType.Mail) {
                    // Item monitoring runs only for Mail users and only when the import platform
                    // is not PureGSuite; the ?. skips it when no monitor is set.
                    this._monitor?.ProcessUserItems(statistics);
                }

                _logger.Info("  Cache active users");
                statistics.UpdateStatus("Users", MigrationState.InProgress);
                // A failure while caching users is logged and swallowed, so the export goes on and
                // UserCache.AllUsers keeps whatever it held before.
                try {
                    NotesUserService notesUserService = new NotesUserService(this._configuration);
                    // UserCache.AllUsers is assigned fresh for each processed account.
                    UserCache.AllUsers = notesUserService.GetAllUsersCached();
                    _logger.Info($"  Cached {UserCache.AllUsers.Count} users");
                }
                catch(Exception ex2) {
                    _logger.Warn(ex2, "Problem while getting all users" + ex2.Message);
                }

                // Mail is exported only when the flag is set, the object type is Mail or Archive,
                // and paths were resolved above.
                if (this._user.ProcessMail) {
                    // Only when we are exporting the mail
                    if (this._user.ObjectType == UserType.Mail || this._user.ObjectType == UserType.Archive) {
                        if (importFiles != null) {
                            _logger.Info("  Export mail");
                            this.ProcessMail(session, statistics, importFiles);
                        }
                    }
                }
                // Do not export contacts
                if (this._configuration.MigrationPlatformImport == MigrationPlatformImport.PureNotes && this._user.IsGroupOrPublicFolder()) {
                    // Returns early without contacts, calendar or tasks; the finally block still
                    // releases the session.
                    _logger.Info("  Skip groups and public mail boxes");
                    return;
                }
                // Do not export contact, archive and others
                if (this._configuration.MigrationPlatformImport == MigrationPlatformImport.PureGSuite) {
                    // For PureGSuite only mail (and the monitoring above) is done, so contacts,
                    // calendar and tasks are skipped.
                    _logger.Info("  Exported mail");
                    return;
                }

                // Contacts are exported for Mail users only; the monitor is then called with false
                // as its second argument.
                if (this._user.ProcessContacts && this._user.ObjectType == UserType.Mail) {
                    _logger.Info("  Export contacts");
                    this.ProcessContacts(session, statistics, importFiles);
                    this._monitor?.ProcessContacts(statistics, false);
                }

                // Calendar is not limited to Mail here; ProcessCalendar decides between the user's
                // databases and the resource database.
                if (this._user.ProcessCalendar) {
                    _logger.Info("  Export calendar");
                    this.ProcessCalendar(session, statistics, importFiles);
                    this._monitor?.ProcessCalendar(statistics);
                }

                // Tasks, like contacts, are exported only for Mail users.
                if (this._user.ProcessTasks && this._user.ObjectType == UserType.Mail) {
                    _logger.Info("  Export tasks");
                    this.ProcessToDo(session, statistics, importFiles);
                    this._monitor?.ProcessTasks(statistics);
                }

            }
            finally {
                // Runs on every exit, including the early returns and any exception from the
                // exporters, so the session reference is released once per account.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(session);
            }
        }

        /// <summary>
        /// Test if mailbox or archive files exists
        /// </summary>
        /// <param name="files"></param>
        void TestNotesFilesExists(List<String> files) {
            // Stops at the first failing entry, so later entries are not checked.
            foreach (String file in files) {
                if (_logger.IsDebugEnabled) {
                    _logger.Debug("  Processing mail or archive file: " + file);
                }
                // when file does not exists and it doesn't look like a NOTES file => user not found
                if (!Path.IsPathRooted(file) && !File.Exists(file) && file.Split(new [] { '!' }, StringSplitOptions.RemoveEmptyEntries).Length != 2) {
                    string message = "Did not find user mailbox or archive! " + file;
                    _logger.Error(message);
                    throw new ExportStopException(message);
                }
            }
        }

        /// <summary>
        /// Migrate servername to ip address, we need this if we want to change an infrastructure.
        /// Maybe we do not have a DNS name available.
        /// </summary>
        /// <param name="files"></param>
        void ReplaceNotesImportSchema(List<String> files) {
            // With an empty mapping the list is left unchanged.
            if (this._configuration.NotesServerToIPMapping.Count > 0) {
                for (int i = 0; i < files.Count; i++) {
                    // "CN=SRV1/O=Org!!mail\a.nsf" splits into "CN=SRV1/O=Org" and "mail\a.nsf"; a
                    // local path has no '!' and gives a single part, so it is skipped.
                    string[] parts = files[i].Split(new [] { '!' }, StringSplitOptions.RemoveEmptyEntries);
                    // only replace for network databases
                    if (parts.Length > 1) {
                        // The prefix-free, upper-cased server name, such as "SRV1/ORG", is what
                        // gets compared with the mapping names.
                        string dbServer = this.TrimOffServername(parts[0]);
                        _logger.Debug("  Schema migration dbServer=" + dbServer);
                        foreach (var serverAdr in _configuration.NotesServerToIPMapping) {
                            // Matching ignores case, so a mapping name must omit the CN=, O= and
                            // OU= prefixes but keeps any slash-separated parts.
                            if (serverAdr.Name.Equals(dbServer, StringComparison.InvariantCultureIgnoreCase)) {
                                // Rebuilds the entry as mapped value, "!!", then the database
                                // path, for example "MappedHost!!mail\a.nsf"; any parts after the
                                // second are dropped.
                                string batch =  serverAdr.Value + "!!" + parts[1];
                                _logger.Debug("  Translating server\"" + files[i] + "\" to \"" + batch + "\"");

                                files[i] = batch;
                                // The first matching mapping wins, even if later ones have the
                                // same name.
                                break; // for
                            }   // if
                        }   // foreach
                    }   // if
                }   // for
            }   // if
        }   // ReplaceNotesImportSchema()

        /// <summary>
        /// Remove the prepending CN=, O= and OU= from fully distinguished notes address
        /// </summary>
        /// <param name="server"></param>
        /// <returns></returns>
        string TrimOffServername(string server) {
            // Upper-cases first, so prefix matching ignores case and the result is always upper
            // case. Every occurrence is removed, not only the leading one: "CN=Srv1/OU=Dev/O=Org"
            // becomes "SRV1/DEV/ORG", because removing "O=" leaves "OU=" untouched until its own
            // turn.
            string result = server.ToUpper();
            List<string> trimOff = new List<string>();

            trimOff.Add("CN=");
            trimOff.Add("O=");
            trimOff.Add("OU=");
            foreach (string pattern in trimOff) {
                if (result.Contains(pattern)) {
                    result = result.Replace(pattern, string.Empty);
                }
            }
            _logger.Debug("  TrimOffServerName trim " + server + " to " + result);
            return result;
        }

        /// <summary>
        /// This methods returns the configuration of a user, based on the group membership etc.
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        UserConfiguration GetUserConfiguration(NotesSession session) {
            _logger.Debug("  GetUserConfiguration for " + this._user.ExportName);
            // Allows four attempts: failures with the counter at 0, 1 and 2 wait and retry, and a
            // failure at 3 rethrows.
            int retryAttempts = 0;
            while (true) {
                NotesView view = null;
                NotesDocument userDocument = null;
                try {
                    view = NotesUserService.GetUserView(this._configuration, session);
                    if (view == null) {
                        throw new ExportStopException("Can't open view ($Users)");
                    }
                    // Get all instances
                    userDocument = view.GetDocumentByKey(this._user.ExportName, true);
                    if (userDocument == null) {
                        throw new ExportStopException("Unable to find backend server.");
                    }

                    NoteFieldReader.ReadItems(this._configuration, userDocument, "FullName");

                    Dictionary<string, string> serverConnection = NotesUserService.GetCachedServerConnectionMap(session, _configuration);

                    // Combines the user document with the cached server connection map; a null
                    // result means no connection was recorded for the user.
                    UserConfiguration config = NotesUserService.GetUserConfiguration(this._configuration, session, userDocument, serverConnection);
                    if (config == null) {
                        throw new ExportStopException("User seems to be marked as deleted, as there was no connection documented!");
                    }
                    return config;
                }
                catch (Exception ex) {
                    // ExportStopException is caught here too, so a missing view or user is also
                    // retried before it is rethrown.
                    _logger.Warn("Problem finding user configuration1 for {0}: {1}. Retry Attempts={2}", this._user.ExportName, ex.Message, retryAttempts);
                    if (retryAttempts > 2) {
                        throw;
                    }
                    // Joining the current thread with a timeout works as a sleep; random.Next(1,
                    // 20) returns 1 to 19, giving a delay of 600 to 2400 ms.
                    Thread.CurrentThread.Join(500 + (random.Next(1, 20) * 100));
                    retryAttempts++;
                }
                finally {
                    // Runs on every attempt, including the successful return, so the document and
                    // view references are released before the next try or on exit.
                    if (userDocument != null) {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(userDocument);
                    }
                    if (view != null) {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(view);
                    }
                }
            }
        }

        /// <summary>
        /// Process the mail
        /// </summary>
        /// <param name="session"></param>
        void ProcessMail(NotesSession session, UserStatistics statistics, string[] paths) {
            statistics.UpdateStatus("Mail", MigrationState.InProgress);

            try {
                _logger.Debug("  Start ProcessNotesMail()");
                // The exporter uses the caller's session without owning it; ProcessAccount
                // releases it afterwards.
                NotesMailExporter notesMail = new NotesMailExporter(this._configuration, session, this._user, statistics, this._monitor);
                notesMail.ExportUsers(paths);
            }
            catch (System.Exception ex) {
                // When Controller.Stop is set the error is not logged, but the exception still
                // propagates to ProcessAccount.
                if (!Controller.Stop) {
                    _logger.Error(ex, "Failed to process mail!");
                }
                throw;
            }
        }

        /// <summary>
        /// Process contacts
        /// </summary>
        /// <param name="session"></param>
        void ProcessContacts(NotesSession session, UserStatistics statistics, string[] paths) {
            statistics.UpdateStatus("Contacts", MigrationState.InProgress);
            try {
                _logger.Debug("  Start ProcessContacts()");

                NotesDirectoryExporter notesContact = new NotesDirectoryExporter(this._configuration, session, this._user, statistics, this._monitor);
                // Gets the same path array as the mail exporter, which may be null for non-mail
                // export types.
                notesContact.ExportAddressBooks(paths);
            }
            catch (System.Exception ex) {
                if (!Controller.Stop) {
                    _logger.Error(ex, "Failed to process contacts!");
                }
                throw;
            }
        }

        /// <summary>
        /// Process clander
        /// </summary>
        /// <param name="session"></param>
        void ProcessCalendar(NotesSession session, UserStatistics statistics, string[] paths) {
            statistics.UpdateStatus("Calendar", MigrationState.InProgress);

            try {
                _logger.Debug("  ProcessKalendar()");
                CalendarImporter notesCalendar = new CalendarImporter(this._configuration, session, this._user, statistics, this._monitor);
                // Mail users import from their own databases, resource users from the configured
                // server!!resource database, and any other type does nothing. The first branch
                // tests ObjectType and the second ExportObjectType.
                if (this._user.ObjectType == UserType.Mail) {
                    notesCalendar.ImportCalendars(paths);
                } else if (this._user.ExportObjectType == UserType.Resource) {
                    notesCalendar.ImportResourceCalendar(this._configuration.NotesServerAddress + "!!" + this._configuration.NotesResourceDatabase);
                }
            }
            catch (System.Exception ex) {
                if (!Controller.Stop) {
                    _logger.Error(ex, "Failed to process calendar!");
                }
                throw;
            }
        }

        /// <summary>
        /// Process tasks
        /// </summary>
        /// <param name="session"></param>
        void ProcessToDo(NotesSession session, UserStatistics statistics, string[] paths) {
            statistics.UpdateStatus("To-Do", MigrationState.InProgress);

            try {
                _logger.Debug("  ProcessToDo()");
                NotesTaskImporter notesToDo = new NotesTaskImporter(this._configuration, session, this._user, statistics, this._monitor);
                // Like the other exporters, any failure is rethrown after logging, which ends
                // processing of the remaining data types for this account.
                notesToDo.ImportDatabases(paths);
            }
            catch (System.Exception ex) {
                if (!Controller.Stop) {
                    _logger.Error(ex, "Failed to process to-do!");
                }
                throw;
            }
        }
    }   // class NotesUserExporter
}
