/*
 * Exports mail from a user's Notes mail databases. For each database, ProcessDatabase walks the
 * Inbox, Drafts and Sent views, then folders and configured custom views, then Trash, then folders
 * that select @All, and optionally All Documents. Each document goes through ExportMailDocument,
 * which derives an item ID, runs date and duplicate checks and hands the document to a
 * NotesMailImporter to import and save. Two sets shared across all databases track the IDs passed
 * to ContinueMigration and the items already counted as failures. After each database, the
 * temporary database held by NotesMailImporter is closed and deleted.
 */
using Domino;
using NLog;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Notes;
namespace mireza.Migration.Notes;

// ReSharper disable once CheckNamespace
// ReSharper disable SpecifyStringComparison
/// <summary>
/// Exports mail documents from Notes mail databases
/// </summary>
internal sealed class NotesMailExporter : NotesExporterBase
{
    private static readonly Logger logger = LogManager.GetLogger("Archive");
    /// <summary>
    /// Item IDs handed to ContinueMigration; the set is shared by every database and view this
    /// exporter processes.
    /// </summary>
    private readonly HybridSet<string> _exportedItems;
    /// <summary>
    /// IDs already counted as failures, so an item that fails again in another view or database is
    /// not counted or recorded twice.
    /// </summary>
    private readonly HybridSet<string> _lostItems;

    /// <summary>
    /// Initializes a new instance of the <see cref="NotesMailExporter"/> class.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="session">The NotesSession.</param>
    /// <param name="user">the user configuration, account to migration</param>
    /// <param name="userStatistics"></param>
    /// <param name="importMonitor"></param>
    public NotesMailExporter(Configuration configuration,
        NotesSession session,
        UserConfiguration user,
        UserStatistics userStatistics,
        IImportMonitor importMonitor) : base(configuration)
    {
        // Fills the base-class state that OpenDatabase and ExportViewDocuments rely on. _userId is
        // the user's ImportName, and it is appended to every item ID.
        Session = session;
        _user = user;
        _userId = user.ImportName;
        Statistics = userStatistics;
        ImportMonitor = importMonitor;
        _exportedItems = new HybridSet<string>(true);
        _lostItems = new HybridSet<string>(true);
    }

    /// <summary>
    /// Exports the specified user mail database files.
    /// </summary>
    /// <param name="mailPathname">The mail file pathnames.</param>
    public void ExportDatabases(string[] mailPathname)
    {
        // Stored IDs are processed once, after all databases, and only for a Staged migration with
        // a monitor present. Only NotesExporterException is logged here before the rethrow; other
        // exceptions propagate without a log entry.
        try
        {
            InvokeForEachDatabase(mailPathname, ImportScope.Mail, ProcessDatabase);

            if (_configuration.MigrationMethod == MigrationMethod.Staged &&
                ImportMonitor != null)
            {
                ImportMonitor.ProcessStoredIds(Statistics, MessageType.Mail, null);
            }
        }
        catch (NotesExporterException ex)
        {
            logger.Warn(ex, $"Error '{ex.Message}' for {_user.ImportName}");
            throw;
        }
    }


    /// <summary>
    /// When date-filtered views are on, the configured email dates become a date range. They pass
    /// through ToShortDateString and back through Session.CreateDateTime, so the text form follows
    /// the current culture.
    /// </summary>
    private void ProcessDatabase(NotesDatabase db, string value)
    {
        logger.Debug("processDatabase");
        NotesDateRange dateRange = null;
        if (_configuration.NotesUseDateFilteredView)
        {
            dateRange = Session.CreateDateRange();
            dateRange.StartDateTime =
                Session.CreateDateTime(_configuration.EmailFromDate.Date.ToShortDateString());
            dateRange.EndDateTime =
                Session.CreateDateTime(_configuration.EmailToDate.Date.ToShortDateString());
        }

        try
        {
            // Common special views associated with all mails
            ExportViewDocuments(db, "($Inbox)", ExportMailDocument, ImportScope.Mail, null, dateRange);
            ExportViewDocuments(db, "($Drafts)", ExportMailDocument, ImportScope.Mail, null, dateRange);
            ExportViewDocuments(db, "($Sent)", ExportMailDocument, ImportScope.Mail, null, dateRange);

            var selectUsingForumula = new List<string>();

            // If the views cannot be read as an object array, no folder views are exported for
            // this database.
            if (db.Views is object[] views)
            {
                foreach (NotesView view in views)
                {
                    if (!CanAccessView(view))
                    {
                        continue;
                    }

                    NameValueStringPair pair = null;
                    logger.Debug("Checking view: {0}", view.Name);
                    // && binds tighter than ||, so a configured custom view is taken whatever its
                    // kind. Any other view must be a folder with a non-empty name that does not
                    // start with "($" or "(a".
                    if (IsCustomView(view.Name, ref pair) ||
                        view.IsFolder &&
                        !string.IsNullOrEmpty(view.Name) &&
                        !view.Name.StartsWith("($") &&
                        !view.Name.StartsWith("(a"))
                    {
                        logger.Debug("Processing view: {0}", view.Name);
                        if (logger.IsTraceEnabled)
                        {
                            NotesItemHelper.TraceViewDetails(view);
                        }

                        // Backslash separators become "/", so "Projects\Alpha" becomes
                        // "Projects/Alpha". A custom view files its items under the configured
                        // value instead.
                        string ex = view.Name.Replace('\\', '/');
                        // A folder selecting "@All" is put off until after trash and looked up
                        // by its Notes name, with its items filed under the "/" form. The list
                        // keeps each name only once, so such a folder is exported at most once.
                        if (view.SelectionFormula != null &&
                            view.SelectionFormula.Equals("SELECT @All",
                                StringComparison.InvariantCultureIgnoreCase))
                        {
                            logger.Debug(
                                "Cannot lookup {0} using '@All' select formula. Must be processed separately",
                                ex);
                            if (!selectUsingForumula.Contains(view.Name))
                            {
                                selectUsingForumula.Add(view.Name);
                            }
                        }
                        else
                        {
                            // The view's NotesURL is tried first, and the slash form of the name
                            // is the fallback lookup.
                            ExportViewDocuments(db, view.NotesURL, ex, pair != null ? pair.Value : ex, ExportMailDocument, ImportScope.Mail, null, dateRange);
                        }
                    }
                }
            }

            ExportViewDocuments(db, "($Trash)", ExportMailDocument, ImportScope.Mail, null, dateRange);

            if (selectUsingForumula.Count > 0)
            {
                logger.Debug("Special views process (using dbCache).");

                foreach (string folder in selectUsingForumula)
                {
                    ExportViewDocuments(db, null, folder, folder.Replace('\\', '/'), ExportMailDocument, ImportScope.Mail, null, dateRange);
                }
            }

            if (_configuration.MigrationFolders == MigrationFolders.All)
            {
                // Runs last and only when all folders are selected. Documents seen in earlier
                // views come through again here, and the checks in ExportMailDocument decide
                // whether they are exported again.
                ExportViewDocuments(db, NotesConstants.NOTES_FOLDER_ALLDOCUMENTS, ExportMailDocument, ImportScope.Mail, null, dateRange);
            }
        }
        finally
        {
            try
            {
                // Runs even when an export threw. The native handle is closed first; then the COM
                // object is released, its file is deleted and the static reference is cleared, so
                // the next database starts without it. Errors here are only logged at debug level,
                // and an exception from the export still propagates.
                if (NotesMailImporter.GetTempDatabaseHandle() != 0u)
                {
                    NotesNativeHelper.NSFDbClose(NotesMailImporter.GetTempDatabaseHandle());
                }

                if (NotesMailImporter.GetTempDatabase() != null)
                {
                    string fileName = NotesMailImporter.GetTempDatabase().FilePath;
                    Marshal.FinalReleaseComObject(NotesMailImporter.GetTempDatabase());
                    System.IO.File.Delete(fileName);
                    NotesMailImporter.SetTempDatabase(null);
                }
            }
            catch (Exception ex)
            {
                logger.Debug("Error while trying to delete dBCache: {0}", ex.Message);
            }

            mireza.Migration.Core.MemoryUtils.FlushMemory(true);
        }
    }

    /// <summary>
    /// Matches the configured name ignoring case, and the first matching pair is returned through
    /// customView.
    /// </summary>
    private bool IsCustomView(string viewName, ref NameValueStringPair customView)
    {
        foreach (NameValueStringPair pair in _configuration.NotesCustomViews)
        {
            if (pair.Name.Equals(viewName, StringComparison.InvariantCultureIgnoreCase))
            {
                customView = pair;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only private views are probed, by reading IsFolder, and a view whose probe throws is
    /// skipped. Every other view, null included, counts as accessible.
    /// </summary>
    private bool CanAccessView(NotesView view)
    {
        try
        {
            if (view != null && view.IsPrivate)
            {
                _ = view.IsFolder;
            }

            return true;
        }
        catch (Exception notesEx)
        {
            logger.Warn("Unable to get access to default 'All Documents' view in mail file: " +
                                     notesEx.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns true when the item was saved or already existed in the target. Returns false when it
    /// was filtered out, not imported, not saved or failed. Only exceptions are recorded as
    /// failures; a false result from the importer adds to no failure count.
    /// </summary>
    public bool ExportMailDocument(NotesDatabase db, NotesDocument notesMessage, string folderName, FieldValueGetter valueGetter)
    {
        logger.Debug("exportMessageDocumentWithAttachments");
        var ir = new mireza.Migration.Core.ItemResultExport(_configuration, _userId);
        string itemId = null;
        try
        {
            // The ID comes from the NoteID item, or else a migration ID from the Body headers, or
            // else the UNID. With none of them an ERROR_ id is set, and the exception thrown is
            // caught below and recorded as a failure.
            var asByteArray = NotesItemHelper.GetFirstItemText(notesMessage, "NoteID");
            var messageId = NotesItemHelper.GetFirstItemText(notesMessage, NotesConstants.MIME_MESSAGE_ID);
            logger.Trace("exportMessageDocumentWithAttachments for messageId: {0}", messageId);
            var createdDate = NotesItemHelper.GetDocumentDate(notesMessage);

            if (string.IsNullOrEmpty(asByteArray))
            {
                if (!TryGetMigrationId(notesMessage, ref asByteArray))
                {
                    asByteArray = notesMessage.UniversalID;
                    logger.Debug($"Using UNID: {asByteArray}");

                    if (string.IsNullOrEmpty(asByteArray))
                    {
                        logger.Debug("No NoteID or MessageId found, using a generated GUID");
                        ir.Id = $"ERROR_{Guid.NewGuid()}_NO_MESSAGE_ID";
                        if (folderName.Equals("($Drafts)"))
                        {
                            throw new NotesExporterException(
                                "Error cannot save without at least 1 RecpientsList entry, Message-ID, NoteID or SaveDate Field set");
                        }
                        else
                        {
                            throw new NotesExporterException(
                                "Error cannot save without at least 1 RecpientsList entry, Message-ID, NoteID or PostedDate Field set");
                        }
                    }
                }
            }

            // An ID "00A1" for user "u1" gives "00A1-u1"; this key drives the date check, the
            // duplicate checks and the importer.
            itemId = asByteArray + "-" + _userId;

            // Check for item, validating dates if nessesary
            if (!mireza.Migration.Core.MailFilter.CheckMailDateIsInRange(_configuration, itemId, messageId, createdDate))
            {
                // not going to be migrated, continue onto the next item
                return false;
            }

            // Items are read only after the date check, so filtered documents cost no item reads.
            Dictionary<string, string> itemList = NotesItemHelper.ReadItemsToDictionary(_configuration, notesMessage, NotesConstants.ITEMNAME_BODY_TEXT);
            mireza.Migration.Core.MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, logger, asByteArray);
            logger.Debug("Migrating MessageId->{0} Created {1} Subject {2}", asByteArray, createdDate, messageId);

            ir.Id = itemId;
            ir.UserId = _userId;
            ir.Details = $"{createdDate};{messageId}";
            ir.DetailedType = MessageType.Mail.ToString();

            // Encrypted documents become failures, thrown after the result already carries its ID
            // and details.
            if (notesMessage.IsEncrypted)
            {
                throw new NotesExporterException($"Cannot export/decrypt this item: {notesMessage.UniversalID}");
            }

            if (!mireza.Migration.Core.ItemExporterBase.ContinueMigration(_configuration, itemId, _exportedItems, MessageType.Mail, Statistics, _userId))
            {
                return false;
            }

            var status = true;

            // The importer is disposed after every document, including when an exception leaves
            // the block.
            using (var im = new NotesMailImporter(_configuration, Session, _user, itemId, MessageType.Mail))
            {
                if (!im.ItemHasBeenProcessed(_userId))
                {
                    if (im.ImportMessage(notesMessage, db, itemList, folderName, createdDate, Statistics))
                    {
                        if (im.Save(Statistics, true, null))
                        {
                            SavedEmailCount++;
                        }
                        else
                        {
                            status = false;
                        }
                    }
                    else
                    {
                        status = false;
                    }
                }
                else
                {
                    // Items already in the target keep status true. They are therefore saved as
                    // results with code 201, counted as successes and passed to the monitor.
                    ir.Code = 201;
                    ir.Reason = "Item already exists in the target. Skipping message";
                }

                if (status)
                {
                    ir.Save(true, true);
                    Statistics.EmailExportSuccess++;

                    ImportMonitor?.CheckImport(itemId, im.OriginalSize, Statistics, MessageType.Mail, null);
                }
            }

            return status;
        }
        catch (mireza.Migration.Core.ImportThreadException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Keyed on ir.Id, which is the ERROR_ id when the document had no usable ID.
            if (!_lostItems.Contains(ir.Id))
            {
                _lostItems.Add(ir.Id);
                Statistics.EmailExportFailure++;
                mireza.Migration.Core.ItemExporterBase.SaveItemError(ir, itemId,
                    MessageType.Mail, ex, null);
            }

            return false;
        }
    }

    /// <summary>
    /// Parses the first Body value as message headers and takes the value stored under
    /// NotesConstants.ZENROVO_ID. itemId is left unchanged when Body is empty or that header is
    /// absent.
    /// </summary>
    private bool TryGetMigrationId(NotesDocument notesMessage, ref string itemId)
    {
        logger.Debug("Checking MIME header for migration ID");
        var migrationIdPresent = false;
        var mimeValue = NotesItemHelper.GetFirstItemText(notesMessage, "Body");

        if (!string.IsNullOrEmpty(mimeValue))
        {
            var headers = StringUtil.GetMessageHeaderList(mimeValue);
            logger.Debug("MIME part count {0}", headers.Count);

            if (headers.ContainsKey(NotesConstants.ZENROVO_ID))
            {
                var migrationId = headers[NotesConstants.ZENROVO_ID];
                itemId = migrationId;
                logger.Debug("Found migration Id {0}", migrationId);
                migrationIdPresent = true;
            }
        }
        else
        {
            logger.Debug("Unable to find MIME content to check for export ID");
        }

        return migrationIdPresent;
    }
}
