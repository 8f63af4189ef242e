/*
 * Provides the shared code for pulling documents out of Notes databases. InvokeForEachDatabase
 * opens each listed database through OpenDatabase, hands it to a callback and releases it; in the
 * mail exporter that callback calls ExportViewDocuments once per view. ExportViewDocuments
 * resolves a view and walks its entries. It keeps a retry budget and resumes at the first
 * unprocessed entry. Each document's Form item is checked through IsFormTypeAllowed, and the
 * documents that pass go to a per-document delegate. Derived constructors must set Session,
 * Statistics and ImportMonitor before any of this runs, because opening databases and resolving
 * views both go through Session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Domino;
using NLog;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Windows;
using mireza.Migration.Notes;
using DocumentFilter = mireza.Migration.Notes.DocumentFilter;
namespace mireza.Migration.Notes;

// ReSharper disable SpecifyStringComparison
/// <summary>
/// Notes Native Exporter/Extractor
/// </summary>
internal class NotesExporterBase : ItemExporterBase
{
    /// <summary>
    /// Exported items
    /// </summary>
    protected int SavedEmailCount;

    /// <summary>
    /// the user statistics
    /// </summary>
    protected UserStatistics Statistics;
    /// <summary>
    /// Set by derived constructors and may be null, so callers check it before use.
    /// </summary>
    protected IImportMonitor ImportMonitor;
    /// <summary>
    /// Every database open, view resolution and date object goes through this session, so it must
    /// be assigned before any export call.
    /// </summary>
    protected NotesSession Session;

    /// <summary>
    /// Initializes a new instance of the <see cref="NotesExporterBase"/> class.
    /// </summary>
    /// <param name="configuration">The Configuration</param>
    public NotesExporterBase(Configuration configuration) : base(configuration)
    {
    }

    private static Logger logger = LogManager.GetLogger("NotesNativeExporter");

    /// <summary>
    /// Handles the paths in order, one database at a time. Nothing is caught here, so a failure to
    /// open a database or inside the callback stops the loop and leaves later paths unprocessed.
    /// The finally still releases the current database's COM object and flushes memory before the
    /// exception leaves.
    /// </summary>
    protected void InvokeForEachDatabase(string[] mailPath, ImportScope fileType, DatabaseAction customAction)
    {
        foreach (string path in mailPath)
        {
            NotesDatabase notesDatabase = null;
            try
            {
                notesDatabase = OpenDatabase(path, fileType);
                if (notesDatabase == null)
                {
                    // Turns a null from the session into an exception, so the callback never
                    // receives a null database.
                    throw new NotesExporterException("null return from getDatabase");
                }

                customAction.Invoke(notesDatabase, path);
            }
            finally
            {
                if (notesDatabase != null)
                {
                    Marshal.ReleaseComObject(notesDatabase);
                }

                MemoryUtils.FlushMemory(true);
            }
        }
    }

    /// <summary>
    /// Accepts two forms of name. A file path that is rooted, or relative but existing on disk, is
    /// opened on the local session with an empty server name. Anything else must be a
    /// "server!database" pair. For mail scope the unread table is initialised first.
    /// </summary>
    protected NotesDatabase OpenDatabase(string filename, ImportScope fileType)
    {
        logger.Debug($"getDatabase {filename}");

        if (fileType == ImportScope.Mail)
        {
            logger.Debug("opening Notes Note task 'IAmUserDataManager'.");
            if (_configuration.MultiServerMigration)
            {
                // Runs the initialisation under the configured Windows user, password and logon
                // type; the other branch makes the same call under the current identity.
                Impersonator.RunAsUser(
                    _configuration.NotesWindowsUserName,
                    _configuration.NotesWindowsPassword,
                    _configuration.NotesLogonType,
                    () =>
                    {
                        NotesNativeHelper.InitUnreadTable(_configuration, 
                            _configuration.NotesAdminUsername, 
                            _configuration.NotesAdminPassword, 
                            filename, 
                            _user.ObjectRef);
                    });
            }
            else
            {
                NotesNativeHelper.InitUnreadTable(_configuration, 
                    _configuration.NotesAdminUsername, 
                    _configuration.NotesAdminPassword, 
                    filename, 
                    _user.ObjectRef);
            }

            logger.Debug("initialized Notes Note task 'IAmUserDataManager'.");
        }

        // Only paths that contain "\\" go through the UNC availability check.
        if (filename.Contains("\\\\"))
        {
            // The check is made on the directory holding the file, so \\host\share\mail\a.nsf
            // checks \\host\share\mail.
            WindowsFileUtils.EnsureUncAvailability(Path.GetDirectoryName(filename));
        }

        NotesDatabase db;
        var isPath = Path.IsPathRooted(filename);
        // A relative name that does not exist as a file falls through to server!database parsing.
        if (isPath || File.Exists(filename))
        {
            logger.Debug($"Reading local database {filename}");
            db = Session.GetDatabase(string.Empty, filename, false);
        }
        else
        {
            var split = filename.Split(new[] { '!' }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length != 2)
            {
                throw new NotesExporterException($"Unable to resolve notes database '{filename}'");
            }

            logger.Debug($"Reading server '{split[0]}', database '{split[1]}'");
            db = Session.GetDatabase(split[0], split[1], false);
        }

        return db;
    }

    /// <summary>
    /// Executes an operation against the NotesViews for this database.
    /// </summary>
    /// <param name="db"></param>
    /// <param name="bestEffortView"></param>
    /// <param name="currentView"></param>
    /// <param name="folderName"></param>
    /// <param name="customAction"></param>
    /// <param name="fileType"></param>
    /// <param name="messageType"></param>
    /// <param name="folderDateRange">If specified, only items within the range will be migrated</param>
    /// <exception cref="NotesExporterException">If fileType is mail and resultant view not found</exception>
    public void ExportViewDocuments(NotesDatabase db, string bestEffortView, string currentView, string folderName, DocumentFilter customAction, ImportScope fileType, FieldValueGetter messageType, NotesDateRange folderDateRange)
    {
        // This is the 1-based position of the next entry to process. It survives retries, so a new
        // attempt resumes there instead of repeating entries already handled.
        var currentEntry = 1;
        // Counts consecutive failed attempts and is reset after every processed entry, so the
        // limit of 10 applies to failures without progress, not to the whole view.
        var tries = 0;
        // The post-increment makes the attempt numbers inside the body run from 1 to 10. After the
        // tenth failure the catch records a folder error, and the next check ends the loop.
        while (tries++ < 10)
        {
            NotesView view = null;
            try
            {
                var retryCounter = "Processing mail view " + currentView;
                if (tries > 0)
                {
                    retryCounter += $" attempt (#{tries})";
                }

                logger.Debug(retryCounter);

                // A best-effort URL is resolved through the session first, and the name lookup is
                // the fallback if that throws. When the resolve succeeds, currentView is used only
                // for filtering and logging.
                if (bestEffortView != null)
                {
                    logger.Debug("Trying best effort: {0}", bestEffortView);
                    try
                    {
                        view = (NotesView)Session.Resolve(bestEffortView);
                    }
                    catch (Exception ex)
                    {
                        logger.Warn(ex, "Unable to use best effort: {0}, defaulting to looking up view: ", bestEffortView, ex.Message);
                        view = db.GetView(currentView);
                    }
                }
                else
                {
                    view = db.GetView(currentView);
                }

                // Non-mail scopes skip a missing view quietly. For mail the exception is caught
                // below like any other error, so the lookup is retried up to the limit and then
                // saved as a folder error.
                if (view == null)
                {
                    logger.Warn($"Path '{currentView}' is not found. Folder not migrated.");
                    if (fileType == ImportScope.Mail)
                    {
                        throw new NotesExporterException($"Unable to find view: '{currentView}'");
                    }

                    return;
                }

                // filter by operation selection
                if (fileType == ImportScope.Mail && !NotesItemHelper.IsFolderAllowed(_configuration, currentView))
                {
                    return;
                }

                // The collection holds every entry, or with a date range only the entries matched
                // by key with exactMatch false.
                logger.Debug("View Entry Count (GetView): {0}", view.EntryCount);

                // Retrieve a current view
                var entryCollection = folderDateRange == null ? view.AllEntries : view.GetAllEntriesByKey(folderDateRange, false);
                logger.Debug($"There are {entryCollection.Count} entries in this collection");

                // The first attempt starts at the first entry, and a retry jumps to the saved
                // position: a failure after three entries resumes with GetNthEntry(4).
                var viewEntry = currentEntry == 1
                    ? entryCollection.GetFirstEntry()
                    : entryCollection.GetNthEntry(currentEntry);
                logger.Debug("First ViewEntry: " + viewEntry + " " + currentEntry);

                while (viewEntry != null)
                {
                    // Get the 1st document of the view currentEntry
                    var notesMessage = viewEntry.Document;
                    // Entries without a document still advance currentEntry, so the resume
                    // position stays aligned with the collection.
                    if (notesMessage != null)
                    {
                        // only process document if it meets criteria
                        if (IsFormTypeAllowed(fileType, notesMessage, out var formType))
                        {
                            logger.Debug($"Exporting {formType}");
                            // The delegate's boolean result is ignored. If the delegate throws,
                            // the attempt ends before currentEntry advances, so the same entry is
                            // tried again on retry.
                            customAction(db, notesMessage, folderName, messageType);
                        }
                        else
                        {
                            logger.Debug($"Skipping item type {formType}");
                        }
                    }
                    else
                    {
                        logger.Debug("no document for item {0}", currentEntry);
                    }
                    currentEntry++;

                    // Clean up
                    var tempVE = entryCollection.GetNextEntry(viewEntry);

                    // Recycle the ViewEntry - this is no longer needed
                    Marshal.ReleaseComObject(viewEntry);
                    if (notesMessage != null)
                    {
                        Marshal.ReleaseComObject(notesMessage);
                    }

                    viewEntry = tempVE;
                    tries = 0;
                }

                // Reaching the end of the collection counts as success and leaves the retry loop.
                break;
            }
            catch (ImportThreadException)
            {
                // Import thread exceptions pass straight through, with no retry and no folder
                // error record.
                throw;
            }
            catch (Exception fnoEx)
            {
                if (tries >= 10)
                {
                    logger.Warn(fnoEx, $"Stopping thread. Error {fnoEx.GetFlattenedMessage()} trying to get {currentView}");
                    mireza.Migration.Core.ItemResult.SaveFolderError(_configuration, Statistics, _userId, currentView, fnoEx, null, null);
                }
                else
                {
                    logger.Warn("Retrying worker thread on error '{0}' to get {1}", fnoEx.GetFlattenedMessage(), currentView);
                    // Joining the current thread blocks it for 500 ms before the next attempt.
                    Thread.CurrentThread.Join(500);
                }
                continue;
            }
            finally
            {
                // Runs on every exit, including the early returns, so each attempt's view is
                // released and memory is flushed.
                if (view != null)
                {
                    Marshal.ReleaseComObject(view);
                }
                MemoryUtils.FlushMemory(true);
            }
        }
    }

    /// <summary>
    /// Short form with no best-effort URL, in which the view name is also used as the folder name.
    /// </summary>
    public void ExportViewDocuments(NotesDatabase source,
        string currentView,
        DocumentFilter customAction,
        ImportScope fileType,
        FieldValueGetter messageType,
        NotesDateRange dateRange)
    {
        ExportViewDocuments(source, null, currentView, currentView, customAction, fileType, messageType, dateRange);
    }
    
    /// <summary>
    /// Compares the first Form value with the configured list for the scope, ignoring case. Mail
    /// accepts a document with no Form value. The other listed scopes reject one unless their list
    /// holds an empty entry, and scopes outside the switch accept everything. itemType is set to
    /// the Form value either way, for logging.
    /// </summary>
    private bool IsFormTypeAllowed(ImportScope ag, NotesDocument notesMessage, out string itemType)
    {
        var valueString = NotesItemHelper.GetFirstItemText(notesMessage, NotesConstants.ITEMNAME_FORM);
        itemType = valueString;
        var result = true;
        switch (ag)
        {
            case ImportScope.Mail:
                if (!valueString.Equals(string.Empty) &&
                    !ContainsValue(_configuration.NotesMailFormTypes, valueString, true))
                {
                    result = false;
                }

                break;
            case ImportScope.Contacts:
                if (!ContainsValue(_configuration.NotesContactFormTypes, valueString, true))
                {
                    result = false;
                }

                break;
            case ImportScope.Groups:
                if (!ContainsValue(_configuration.NotesGroupFormTypes, valueString, true))
                {
                    result = false;
                }

                break;
            case ImportScope.Calendar:
                if (!ContainsValue(_configuration.NotesAppointmentFormTypes, valueString, true))
                {
                    result = false;
                }

                break;
            case ImportScope.Resource:
                if (!ContainsValue(_configuration.NotesResourceFormTypes, valueString, true))
                {
                    result = false;
                }

                break;
        }

        return result;
    }

    /// <summary>
    /// Scans the list in order with an invariant-culture comparison and returns on the first match.
    /// </summary>
    private static bool ContainsValue(List<string> inList, string value, bool ignoreCase)
    {
        foreach (var text in inList)
        {
            if (text.Equals(value, ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture))
            {
                return true;
            }
        }

        return false;
    }
}
