/*
 * Creates the Notes COM session and turns a user's archive settings into the list of databases to
 * export. OpenNotesSession passes session start-up through MutexLocker and retries initialization
 * a fixed number of times. ResolveArchiveSources reads the user's directory document with retries,
 * then builds ExportState entries from semicolon-separated paths. It validates them and rewrites
 * their server part through the configured server mapping. OpenDatabase then opens each label
 * either as a local file or as a server!file pair, first preparing the unread table when mail is
 * being exported.
 */
using Domino;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Windows;
using mireza.Migration.Notes;
namespace mireza.Migration.Notes;

// Opens Notes sessions and resolves the databases to export for a user.
internal sealed class NotesSessionHelper
{
    #region Private Fields
    private readonly Configuration _configuration;
    #endregion

    #region Private Static Fields
    private static readonly Logger _log = LogManager.GetLogger(nameof(NotesSessionHelper));
    #endregion

    #region Constructor / Destructor

    public NotesSessionHelper(Configuration configuration)
    {
        // A null configuration fails here rather than later, since every method reads
        // _configuration.
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }
    #endregion

    #region Public Methods

    public NotesSession OpenNotesSession()
    {
        _log.Debug("Opening Notes session");
        _log.Debug("Waiting for the session lock");
        // Starts the retry counter at zero; InitializeSession compares it against its limit.
        var session = MutexLocker.LockAndExecute<NotesSession>(() => OpenSessionForUser(0), "NotesSessionInit", 60000);
        _log.Debug("Notes session opened");
        _log.Debug("Notes version: {0}, platform: {1}", session.NotesVersion.Trim(), session.Platform.Trim());
        // Set once per session, after the session is opened and before it is returned.
        session.ConvertMime = false;
        return session;
    }

    /// <summary>
    /// attempt is handed on unchanged to InitializeSession, which counts its retries from this
    /// value.
    /// </summary>
    public NotesSession OpenSessionForUser(int attempt)
    {
        if (_configuration.MultiServerMigration)
        {
            _log.Debug("Initializing Notes session as {0}", _configuration.NotesWindowsUserName);
            Impersonator.RunAsUser<NotesSession>(_configuration.NotesWindowsUserName, _configuration.NotesWindowsPassword,
                _configuration.NotesLogonType, () => InitializeSession(attempt));
        }

        return InitializeSession(attempt);
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Only the calendar date of each argument is used. The time of day is dropped, and the text
    /// given to CreateDateTime follows the current culture's short date format.
    /// </summary>
    internal NotesDateRange CreateDateRange2(NotesSession session, DateTime start, DateTime end)
    {
        var range = session.CreateDateRange();
        range.StartDateTime = session.CreateDateTime(start.Date.ToShortDateString());
        range.EndDateTime = session.CreateDateTime(end.Date.ToShortDateString());
        return range;
    }

    /// <summary>
    /// Returns at least one source or throws. User archives come from the user's directory document
    /// and are flagged false. Listed archives come from archivePaths and are flagged true. Both
    /// lists are split on ';' with empty entries dropped, so "a.nsf;;SRV!!b.nsf" yields two
    /// sources. objectRef stays empty unless the user document is read.
    /// </summary>
    internal IList<ExportState> ResolveArchiveSources(NotesSession session, string userName, string archivePaths, out string objectRef,
        UserConfiguration user)
    {
        var sources = new List<ExportState>();
        objectRef = string.Empty;
        if (_configuration.NotesArchiveMigration == ArchiveMigration.UserArchives ||
            _configuration.NotesArchiveMigration == ArchiveMigration.All)
        {
            var userConfig = MutexLocker.LockAndExecute<UserConfiguration>(() => GetUserConfiguration(session, userName, false),
                "NotesUserLookup", -1);
            // A supplied UserConfiguration receives the base archive paths and object reference
            // just read, so the caller can reuse them.
            if (user != null)
            {
                user.BaseArchivePath = userConfig.BaseArchivePath;
                user.ObjectRef = userConfig.ObjectRef;
            }

            var basePaths = userConfig.BaseArchivePath;
            objectRef = userConfig.ObjectRef;
            if (_configuration.NotesArchiveMigration == ArchiveMigration.UserArchives ||
                _configuration.NotesArchiveMigration == ArchiveMigration.All)
            {
                sources.AddRange(basePaths.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries).Select(path =>
                {
                    var source = new ExportState();
                    source.SetLabel(path);
                    source.SetFlagged(false);
                    return source;
                }));
            }

            if (_configuration.NotesArchiveMigration == ArchiveMigration.ListedArchives ||
                _configuration.NotesArchiveMigration == ArchiveMigration.All)
            {
                sources.AddRange(archivePaths.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries).Select(path =>
                {
                    var source = new ExportState();
                    source.SetLabel(path);
                    source.SetFlagged(true);
                    return source;
                }));
            }
        }
        else
        {
            sources.AddRange(archivePaths.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries).Select(path =>
            {
                var source = new ExportState();
                source.SetLabel(path);
                source.SetFlagged(true);
                return source;
            }));
        }

        // Validation comes before mapping, so the labels checked are the ones the user gave; the
        // first invalid label aborts the whole call.
        ValidateSources(sources);
        ApplyServerMapping(sources);
        var result = sources.ToArray();
        if (result.Length == 0)
        {
            throw new NotesExporterException("No databases found to export");
        }

        return result;
    }

    internal NotesDatabase OpenDatabase(NotesSession session, ExportState source, ImportScope scope, string unreadTableName)
    {
        _log.Debug("Opening database {0}", source.GetLabel());
        if (scope == ImportScope.Mail)
        {
            _log.Debug("Initializing unread table");
            if (_configuration.MultiServerMigration)
            {
                Impersonator.RunAsUser(_configuration.NotesWindowsUserName, _configuration.NotesWindowsPassword,
                    _configuration.NotesLogonType, () =>
                    {
                        NotesNativeHelper.InitUnreadTable(_configuration, _configuration.NotesAdminUsername,
                            _configuration.NotesAdminPassword, source.GetLabel(), unreadTableName);
                    });
            }
            else
            {
                NotesNativeHelper.InitUnreadTable(_configuration, _configuration.NotesAdminUsername,
                    _configuration.NotesAdminPassword, source.GetLabel(), unreadTableName);
            }

            _log.Debug("Unread table initialized");
        }

        if (!source.GetLabel().Contains("!"))
        {
            WindowsFileUtils.EnsureUncAvailability(Path.GetDirectoryName(source.GetLabel()));
        }

        NotesDatabase database;
        if (Path.IsPathRooted(source.GetLabel()) || File.Exists(source.GetLabel()))
        {
            _log.Debug("Opening local database {0}", source.GetLabel());
            database = session.GetDatabase(string.Empty, source.GetLabel(), false);
        }
        else
        {
            var parts = source.GetLabel().Split(new[] {'!'}, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
            {
                throw new NotesExporterException(string.Format("Invalid database path {0}", source));
            }

            _log.Debug("Opening database {1} on server {0}", parts[0], parts[1]);
            database = session.GetDatabase(parts[0], parts[1], false);
        }

        return database;
    }

    /// <summary>
    /// Reading IsFolder on a private view is used as a probe: a view the session cannot read
    /// throws, and any exception gives false.
    /// </summary>
    internal bool IsViewAccessible(NotesView view)
    {
        try
        {
            if (view.IsPrivate)
            {
                _ = view.IsFolder;
            }

            return true;
        }
        catch (Exception e)
        {
            _log.Warn("Unable to access view - {0}", e.Message);
            return false;
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Each attempt first sleeps 2 seconds. A failed attempt releases the partial session and
    /// recurses with attempt + 1. The exception is rethrown once attempt exceeds 10, so a call
    /// starting at 0 makes up to 12 attempts, about 24 seconds of sleep in all.
    /// </summary>
    private NotesSession InitializeSession(int attempt)
    {
        NotesSession session = null;
        try
        {
            Thread.Sleep(2000);
            session = new NotesSessionClass();
            session.Initialize(_configuration.NotesAdminPassword);
            return session;
        }
        catch (Exception e)
        {
            _log.Error(e, "Failed to initialize Notes session");
            if (session != null)
            {
                Marshal.FinalReleaseComObject(session);
                session = null;
            }

            if (attempt > 10)
            {
                throw;
            }

            return InitializeSession(attempt + 1);
        }
    }

    /// <summary>
    /// Makes up to four tries and rethrows on the fourth failure. A missing view, document or
    /// configuration is raised as an exception on purpose so that it takes the same retry path.
    /// With useCachedMap false, the connection map is read fresh rather than taken from the cache.
    /// </summary>
    private UserConfiguration GetUserConfiguration(NotesSession session, string userName, bool useCachedMap)
    {
        _log.Debug("Looking up user configuration for {0}", userName);
        var attempt = 0;
        while (true)
        {
            NotesView view = null;
            NotesDocument document = null;
            try
            {
                view = NotesUserService.GetUserView(_configuration, session);
                if (view == null)
                {
                    throw new NotesExporterException("Unable to open the user view");
                }

                document = view.GetDocumentByKey(userName, true);
                if (document == null)
                {
                    throw new NotesExporterException("Unable to find the user document");
                }

                NotesItemHelper.ReadItemsToDictionary(_configuration, document, "UserDocument");
                var connectionMap = useCachedMap
                    ? NotesUserService.GetCachedServerConnectionMap(session, _configuration)
                    : NotesUserService.ReadConnectionMap(session, _configuration);
                var userConfig = NotesUserService.GetUserConfiguration(_configuration, session, document, connectionMap);
                if (userConfig == null)
                {
                    throw new NotesExporterException("Unable to read the user configuration");
                }

                return userConfig;
            }
            catch (Exception e)
            {
                _log.Warn("Failed to read user configuration for {0} - {1} (attempt {2})", userName, e.Message, attempt);
                if (attempt > 2)
                {
                    throw;
                }

                // The wait has a random part to spread out retries; for example, a draw of 5 waits
                // 500 + 5 × 100 = 1000 ms.
                Thread.CurrentThread.Join(500 + SafeRandom.Next(1, 20) * 100);
                attempt++;
            }
            finally
            {
                // Runs on every pass, including the successful return, so each try releases its
                // own document and view.
                if (document != null)
                {
                    Marshal.ReleaseComObject(document);
                }

                if (view != null)
                {
                    Marshal.ReleaseComObject(view);
                }
            }
        }
    }

    /// <summary>
    /// A label is accepted if it is a rooted path, names an existing file, or splits on '!' into
    /// exactly two non-empty parts. "a!b!c" gives three parts and throws.
    /// </summary>
    private void ValidateSources(IList<ExportState> sources)
    {
        foreach (var label in sources.Select(source => source.GetLabel()))
        {
            _log.Trace("Validating database path {0}", label);
            if (!Path.IsPathRooted(label) && !File.Exists(label) &&
                label.Split(new[] {'!'}, StringSplitOptions.RemoveEmptyEntries).Length != 2)
            {
                var message = "Invalid database path: " + label;
                _log.Error(message);
                throw new NotesExporterException(message);
            }
        }
    }

    private void ApplyServerMapping(IList<ExportState> sources)
    {
        if (_configuration.NotesServerToIPMapping.Count <= 0)
        {
            return;
        }

        foreach (var source in sources)
        {
            var parts = source.GetLabel().Split(new[] {'!'}, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 1)
            {
                var serverName = NormalizeServerName(parts[0]);
                _log.Debug("Looking up server mapping for {0}", serverName);
                foreach (var mapping in _configuration.NotesServerToIPMapping)
                {
                    if (mapping.Name.Equals(serverName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        var mappedPath = mapping.Value + "!!" + parts[1];
                        _log.Debug("Mapped {0} to {1}", source.GetLabel(), mappedPath);
                        source.SetLabel(mappedPath);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The name is upper-cased before the prefixes are removed, so lower-case prefixes are stripped
    /// too; Replace removes every occurrence, not just the first.
    /// </summary>
    private string NormalizeServerName(string serverName)
    {
        var normalized = serverName.ToUpper();
        var prefixes = new List<string>();
        prefixes.Add("CN=");
        prefixes.Add("OU=");
        prefixes.Add("O=");
        foreach (var prefix in prefixes)
        {
            if (normalized.Contains(prefix))
            {
                normalized = normalized.Replace(prefix, string.Empty);
            }
        }

        _log.Debug("Normalized server name {0} to {1}", serverName, normalized);
        return normalized;
    }

    #endregion
}
