/*
 * Opens Notes/Domino COM sessions, builds the list of databases to export for a user, and opens
 * each one. OpenSession runs initialization through MutexLocker under the name NCS_INIT, reaching
 * InitNotesSessionInternal by way of CreateInitialSession and OpenImpersonatedSession, which may
 * run it as a configured Windows user. BuildMigrationItems looks up the user's archive paths,
 * wraps every path in an ExportState, then validates the labels and rewrites server names before
 * OpenDatabase turns a label into a NotesDatabase. All instances share one static Random, used to
 * spread out user-lookup retries. ExportStopException marks conditions that stop the export.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Domino;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Notes;
namespace mireza.Migration.Notes;

internal sealed class NotesMigrationHelper {
    private readonly Configuration configuration;

    public NotesMigrationHelper(Configuration configuration) {
        this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }

    /// <summary>
    /// Shared by all instances and used only to add a random delay between user-lookup retries.
    /// </summary>
    private static readonly Random random = new Random();
    private static readonly Logger Trace = LogManager.GetLogger("Service.NotesService");

    public NotesSession OpenSession() {
        Trace.Debug("Attempting to create a new Notes session");

        Trace.Debug("Initializing Notes subsystem..");
        // The lock name NCS_INIT is also the one passed for the whole retry chain of
        // CreateInitialSession, so callers going through this lock initialize one at a time.
        var notesSession = MutexLocker.LockAndExecute<NotesSession>(CreateInitialSession, "NCS_INIT", 60000);

        Trace.Debug("..done.");

        Trace.Debug("NCS: Notes Version: " + notesSession.NotesVersion.Trim() + " Platform " +
            notesSession.Platform.Trim());

        // With ConvertMime off, Notes leaves MIME items as MIME instead of converting them to rich
        // text when documents are read.
        notesSession.ConvertMime = false;
        return notesSession;
    }

    public NotesSession OpenImpersonatedSession(int attempt) {
        // Without multi-server migration the session starts under the current process identity;
        // otherwise the same initialization runs inside Impersonator with the configured Windows
        // credentials and logon type.
        if (!configuration.MultiServerMigration) return InitNotesSessionInternal(attempt);
        Trace.Debug("Performing implicit login as "+configuration.NotesWindowsUserName);
        return Impersonator.RunAsUser(configuration.NotesWindowsUserName, configuration.NotesWindowsPassword, configuration.NotesLogonType,
            () => InitNotesSessionInternal(attempt));
    }

    /// <summary>
    /// Retries by recursion: on failure the COM object is released and the call repeats with
    /// attempt+1. Starting from 0, attempts 0 to 11 run, which makes 12 tries, each after a
    /// 2-second sleep; the exception is rethrown when attempt 11 fails.
    /// </summary>
    private NotesSession InitNotesSessionInternal(int attempt) {
        NotesSession session = null;
        try {
            // Performing a sleep here, to ensure that Notes is not concurrently initializing..
            Thread.Sleep(2000);
            session = new NotesSessionClass();
            session.Initialize(configuration.NotesAdminPassword);

            return session;
        } catch (Exception e) {
            Trace.Error(e, "Failed to initialize Notes session");
            if (session != null) {
                // Assure COM object is released.
                Marshal.FinalReleaseComObject(session);
                session = null;
            }

            if (attempt > 10) throw;
            return InitNotesSessionInternal(attempt+1);
        }
    }

    /// <summary>Returns a dateRange from the start of the first calendar day to the start of the last calendar day.</summary>
    /// <param name="from">The calendar start day.</param>
    /// <param name="to">The calendar end day.</param>
    /// <returns>A NotesDateRange. Free after use</returns>
    internal NotesDateRange CreateDateRange2(NotesSession session, DateTime from, DateTime to) {
        // Both ends pass through Date and ToShortDateString, so the time of day is dropped and the
        // text follows the current culture's short date pattern before CreateDateTime parses it.
        NotesDateRange dateRange = session.CreateDateRange();
        dateRange.StartDateTime = session.CreateDateTime(from.Date.ToShortDateString());
        dateRange.EndDateTime = session.CreateDateTime(to.Date.ToShortDateString());
        return dateRange;
    }

    /// <summary>
    /// In UserArchives or All mode, archive paths come from the user lookup and are added
    /// unflagged. Inside that branch the semicolon-separated databaseSubset is added, flagged, only
    /// for All; every other mode takes the else branch, which adds the subset alone. Empty segments
    /// are skipped, so "a.nsf;;b.nsf" gives two items. The caller's userConfig, if given, receives
    /// the looked-up archive path and ObjectRef, and ObjectRef is also returned through
    /// domino9Template.
    /// </summary>
    internal IList<ExportState> BuildMigrationItems(NotesSession session, string username, string databaseSubset, out string domino9Template, UserConfiguration userConfig) {
        var allTargetDbs = new List<ExportState>();
        domino9Template = string.Empty;

        if (configuration.NotesArchiveMigration == ArchiveMigration.UserArchives || configuration.NotesArchiveMigration == ArchiveMigration.All) {
            // User lookups from different callers are serialized under NCS_USER_LOOKUP, with -1
            // passed as the timeout.
            var cachedUserInfo = MutexLocker.LockAndExecute(() => GetUserConfiguration(session, username, false), "NCS_USER_LOOKUP", -1);
            if (userConfig != null) {
                userConfig.BaseArchivePath = cachedUserInfo.BaseArchivePath;
                userConfig.ObjectRef = cachedUserInfo.ObjectRef;
            }

            var baseArchivePath = cachedUserInfo.BaseArchivePath;
            domino9Template = cachedUserInfo.ObjectRef;
            if (configuration.NotesArchiveMigration == ArchiveMigration.UserArchives ||
                configuration.NotesArchiveMigration == ArchiveMigration.All)
                allTargetDbs.AddRange(from db in baseArchivePath.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) select CreateItem(db, false));

            if (configuration.NotesArchiveMigration == ArchiveMigration.ListedArchives ||
                configuration.NotesArchiveMigration == ArchiveMigration.All)
                allTargetDbs.AddRange(from db in databaseSubset.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) select CreateItem(db, true));
        }
        else
            allTargetDbs.AddRange(from db in databaseSubset.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) select CreateItem(db, true));

        // Validation runs before mapping, so it checks the labels as given rather than the
        // rewritten "host!!path" forms.
        CheckTargetDatabasePaths(allTargetDbs);
        MapServerPaths(allTargetDbs);

        var allTargetDbsArray = allTargetDbs.ToArray();
        // An empty result, for example an empty archive path and an empty subset, stops the export
        // here instead of returning nothing.
        if (allTargetDbsArray.Length == 0) throw new ExportStopException("No database path(s) returned from mail in-file check or archive collector! Perhaps something wrong with your storage path?");
        return allTargetDbsArray;
    }

    private static ExportState CreateItem(string path, bool enabled) {
        var item = new ExportState();
        item.SetLabel(path);
        item.SetFlagged(enabled);
        return item;
    }

    /// <summary>Retrieves the location of the local archive for a given user as well as user Domino version.</summary>
    /// <returns>UserInfo structure filled with pathname(s) of archive(s).</returns>
    private UserConfiguration GetUserConfiguration(NotesSession session, string username, bool isReplay) {
        // Makes up to four tries (attempt 0 to 3); ExportStopException thrown inside the try is
        // caught and retried like any other error. Between tries the thread joins itself, which
        // just waits 500 + k*100 ms with k from 1 to 19, so 600 to 2400 ms. The finally block
        // releases the document and view on every pass, including the successful return.
        Trace.Debug("NCS: Searching for pathnames of existing archives of user " + username);

        var attempt = 0;
        while (true) {
            NotesView userView = null;
            NotesDocument userDocument = null;

            try {
                userView = NotesUserService.GetUserView(configuration, session);
                if (userView == null) throw new ExportStopException("userView not available");

                userDocument = userView.GetDocumentByKey(username, true);
                if (userDocument == null) {
                    throw new ExportStopException("User not found.");
                }

                NoteFieldReader.ReadItems(configuration, userDocument, "MailServerInfo");

                // In replay the cached server connection map is used; otherwise the map is read
                // again.
                var userConfiguration = isReplay ? NotesUserService.GetCachedServerConnectionMap(session, configuration) : NotesUserService.ReadConnectionMap(session, configuration);
                var result = NotesUserService.GetUserConfiguration(configuration, session, userDocument, userConfiguration);
                if (result == null) {
                    throw new ExportStopException("unable to load user profile");
                }
                return result;
            }
            catch (Exception e) {
                Trace.Warn("User lookup failed for {0}: {1} (Attempt {2})", username, e.Message, attempt);
                if (attempt > 2) throw;
                Thread.CurrentThread.Join(500 + random.Next(1, 20) * 100);
                attempt++;
            }
            finally {
                if (userDocument != null) Marshal.ReleaseComObject(userDocument);
                // Assure COM object is released.
                if (userView != null) Marshal.ReleaseComObject(userView);
            }
        }
    }

    private void CheckTargetDatabasePaths(IList<ExportState> dbs) {
        foreach (var path in dbs.Select(x => x.GetLabel())) {
            Trace.Trace("Checking path " + path);
            if (Path.IsPathRooted(path) || File.Exists(path) ||
                (path.Split(new[] {'!'}, StringSplitOptions.RemoveEmptyEntries).Length == 2)) continue;
            var message = "DB list contains invalid (ln://) path: " + path;
            Trace.Error(message);
            throw new ExportStopException(message);
        }
    }

    private void MapServerPaths(IList<ExportState> dbs) {
        if (configuration.NotesServerToIPMapping.Count <= 0) return;
        foreach (var namedDatabase in dbs) {
            var parts = namedDatabase.GetLabel().Split(new[] { '!' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length <= 1) continue;
            var domino = GetDominoServerName(parts[0]);
            Trace.Debug("Domino server name = " + domino);
            foreach (var nvsp in configuration.NotesServerToIPMapping) {
                if (!nvsp.Name.Equals(domino, StringComparison.InvariantCultureIgnoreCase)) continue;
                var dbUrl = nvsp.Value + "!!" + parts[1];
                Trace.Debug("Temporarily mapped " + namedDatabase.GetLabel() + " to " + dbUrl);
                namedDatabase.SetLabel(dbUrl);
                break;
            }
        }
    }

    /// <summary>
    /// Uppercases, then removes every "CN=", "/O=" and "/OU" in that order. For example
    /// "CN=A/OU=B/O=C" becomes "A/OU=BC" after the first two steps and then "A=BC".
    /// </summary>
    private string GetDominoServerName(string value) {
        var short_name = value.ToUpper();
        var remove_list = new List<string>();
        remove_list.Add("CN=");
        remove_list.Add("/O=");
        remove_list.Add("/OU");
        foreach (var name in remove_list) {
            if (short_name.Contains(name)) short_name = short_name.Replace(name, string.Empty);
        }
        Trace.Debug("Short name of " + value + " = " + short_name);
        return short_name;
    }

    internal NotesDatabase OpenDatabase(NotesSession session, ExportState databasePath, ImportMode notesContext, string session_user) {
        Trace.Debug("Locating Notes database "+ databasePath.GetLabel());

        if (notesContext == ImportMode.Replay) {
            Trace.Debug("Replay invocation, initializing cache..");
            if (configuration.MultiServerMigration) {
                Impersonator.RunAsUser(configuration.NotesWindowsUserName, configuration.NotesWindowsPassword, configuration.NotesLogonType,
                    () => NotesNativeHelper.InitUnreadTable(configuration, configuration.NotesAdminUsername, configuration.NotesAdminPassword, databasePath.GetLabel(), session_user));
            }
            else {
                NotesNativeHelper.InitUnreadTable(configuration, configuration.NotesAdminUsername, configuration.NotesAdminPassword, databasePath.GetLabel(), session_user);
            }
            Trace.Debug("..done.");
        }

        if (!databasePath.GetLabel().Contains("ln://")) { mireza.Migration.Core.Windows.WindowsFileUtils.EnsureUncAvailability(Path.GetDirectoryName(databasePath.GetLabel())); }
        NotesDatabase mailDatabase;
        // Support local and not full UNC path
        if (Path.IsPathRooted(databasePath.GetLabel()) || File.Exists(databasePath.GetLabel())) {
            Trace.Debug("Using Non-Notes.ini DB access: " + databasePath.GetLabel());
            mailDatabase = session.GetDatabase(string.Empty, databasePath.GetLabel(), false);
        } else {
            var parts = databasePath.GetLabel().Split(new[] {'!'}, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2) throw new ExportStopException(string.Format("Invalid path. Ln:// type path expected. Got {0}", databasePath));

            Trace.Debug("Using Notes.ini access to server " + parts[0] + ", to Database " + parts[1]);
            mailDatabase = session.GetDatabase(parts[0], parts[1], false);
        }
        return mailDatabase;
    }

    /// <summary>
    /// Reading IsPrivate and IsFolder serves only as a probe: if either property throws, the view
    /// counts as inaccessible and a warning is logged.
    /// </summary>
    internal bool IsViewAccessible(NotesView mailFileView) {
        try {
            if (mailFileView.IsPrivate && mailFileView.IsFolder) { }
            return true;
        } catch (Exception e) {
            Trace.Warn("Mail file accessible, but eligibility check failed: " + e.Message);
        }
        return false;
    }

    /// <summary>
    /// Serves as the callback MutexLocker runs under NCS_INIT, and starts the retry count at 0.
    /// </summary>
    private NotesSession CreateInitialSession() {
        return OpenImpersonatedSession(0);
    }
}

/// <summary>
/// Thrown for a missing user view, an unknown user, an unloadable profile, invalid database paths
/// or an empty database list; it carries the standard three constructors.
/// </summary>
internal sealed class ExportStopException : Exception {
    public ExportStopException() { }

    public ExportStopException(string message) : base(message) { }

    public ExportStopException(string message, Exception inner) : base(message, inner) { }
}
