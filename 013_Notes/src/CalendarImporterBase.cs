/*
 * Opens Notes databases and walks the documents of a view or folder for the item importers,
 * keeping only documents whose form type is allowed for the import mode. ProcessDatabases opens
 * each database through OpenDatabase and hands it to a callback. The callback typically calls
 * ProcessView, which resolves the view, iterates its entries with a retry loop and passes each
 * accepted document to another callback. The Session field must be assigned before any database or
 * view is opened. Every COM object obtained here is released, and memory is flushed after each
 * database and each view attempt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Notes;
using Domino;
using NLog;
using DocumentFilter = mireza.Migration.Notes.DocumentFilter;
namespace mireza.Migration.Notes;

/// <summary>
/// Common base for the Notes item importers. Opens the source databases and iterates
/// the documents of a view or folder, releasing the COM objects after use.
/// </summary>
class CalendarImporterBase : ItemExporterBase
{
    /// <summary>
    /// The fields are protected state for derived importers. Statistics is used when recording a
    /// folder error.
    /// </summary>
    protected int TotalCount;
    protected UserStatistics Statistics;
    protected IImportMonitor Monitor;
    /// <summary>
    /// Used for both opening databases and resolving ICLIDs, so it must be assigned before
    /// OpenDatabase or ProcessView runs.
    /// </summary>
    protected NotesSession Session;

    public CalendarImporterBase(Configuration config) : base(config)
    {
    }

    private static Logger Logger = LogManager.GetLogger("CalendarImporterBase");

    /// <summary>
    /// Calls the delegate for every database. This method ensures that the databases
    /// used in this method are properly released from memory
    /// </summary>
    /// <param name="databaseFilePaths"></param>
    /// <param name="folder"></param>
    /// <param name="callback"></param>
    protected void ProcessDatabases(string[] databaseFilePaths, ImportMode folder, DatabaseAction callback)
    {
        foreach (string databaseFilePath in databaseFilePaths)
        {
            NotesDatabase oDb = null;
            try
            {
                // A database that fails to open aborts the whole loop through ExportStopException.
                // An exception from the callback also stops the remaining paths, after the finally
                // block has released the current one.
                oDb = OpenDatabase(databaseFilePath, folder);
                if (oDb == null)
                {
                    throw new ExportStopException("Database cannot be null");
                }

                callback(oDb, databaseFilePath);
            }
            finally
            {
                if (oDb != null)
                {
                    Marshal.ReleaseComObject(oDb);
                }
                MemoryUtils.FlushMemory(true);
            }
        }
    }


    /// <summary>
    /// For email imports, the unread table is initialised before opening; in multi-server mode this
    /// runs impersonated as the configured Windows user. A rooted or existing local path is opened
    /// with an empty server name. Anything else must be "server!!file".
    /// </summary>
    protected NotesDatabase OpenDatabase(string databaseFilePath, ImportMode folder)
    {
        Logger.Debug("Source database located: " + databaseFilePath);

        if (folder == ImportMode.Email)
        {
            Logger.Debug("Initializing Read markes");
            if (_configuration.MultiServerMigration)
            {
                Impersonator.RunAsUser(_configuration.NotesWindowsUserName, _configuration.NotesWindowsPassword, _configuration.NotesLogonType,
                    () => NotesNativeHelper.InitUnreadTable(_configuration, _configuration.NotesAdminUsername,
                        _configuration.NotesAdminPassword, databaseFilePath, _user.ObjectRef));
            }
            else
            {
                NotesNativeHelper.InitUnreadTable(_configuration, _configuration.NotesAdminUsername,
                    _configuration.NotesAdminPassword, databaseFilePath, _user.ObjectRef);
            }
            Logger.Debug("Completed Initializing Read markes");
        }

        // Paths containing "://" skip the UNC availability check on their directory.
        if (!databaseFilePath.Contains("://"))
        {
            // Add UNC requirement
            mireza.Migration.Core.Windows.WindowsFileUtils.EnsureUncAvailability(Path.GetDirectoryName(databaseFilePath));
        }

        NotesDatabase oDb;
        if (Path.IsPathRooted(databaseFilePath) || File.Exists(databaseFilePath))
        {
            Logger.Debug($"Opening as database {databaseFilePath}");
            oDb = Session.GetDatabase(string.Empty, databaseFilePath, false);
        }
        else
        {
            // Empty entries are removed, so "srv!!mail.nsf" and "srv!mail.nsf" both split into
            // exactly the two required parts.
            string[] parts = databaseFilePath.Split(new[] { '!' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
            {
                throw new ExportStopException($"Database {databaseFilePath} source expected in the format {{serverName}}!!{{databasefileName}}.");
            }
            Logger.Debug($"Opening as sever {parts[0]} file: {parts[1]}");
            oDb = this.Session.GetDatabase(parts[0], parts[1], false);
        }

        return oDb;

    }

    /// <summary>
    /// Walks a view, or one resolved from an ICLID, and passes each document with an allowed form
    /// to the callback. The entry index survives retries, so after an error the next attempt
    /// resumes at the failing entry through GetNthEntry. Retry is reset to zero after every
    /// processed entry, so a folder is abandoned only after ten failures in a row without progress.
    /// ExportStopException and ImportThreadException are rethrown without a retry.
    /// </summary>
    public void ProcessView(NotesDatabase oDb, string notesViewFql, string viewName, string folderName, DocumentFilter callback, ImportMode dbCategory, FieldValueGetter factory, NotesDateRange notesDateRange)
    {
        NotesView oViewBase = null;
        int enrty = 1;

        // The condition tests the counter and then increments it, so the body runs with retry
        // values 1 to 10. After the tenth failure the error is saved and the loop exits.
        for (int retry = 0; retry++ < 10; /* DO NOT CHANGE. CHANGES CAN LEAD TO INFINITE LOOP */)
        {
            oViewBase = null;
            try {
                Logger.Debug("Executing for documents, viewName: " + viewName);
                NotesView oView1;

                if (notesViewFql != null)
                {
                    Logger.Debug("Resolving ICLID: " + notesViewFql);
                    try
                    {
                        // If the ICLID cannot be resolved, the code falls back to opening the view
                        // by name.
                        oView1 = (NotesView)this.Session.Resolve(notesViewFql);
                    }
                    catch (Exception e1)
                    {
                        Logger.Warn(e1, "Unable to resolve notes ICLID: " + notesViewFql + ". Error: "+e1.Message);
                        oView1 = oDb.GetView(viewName);
                    }
                }
                else
                {
                    oView1 = oDb.GetView(viewName);
                }

                oViewBase = oView1;
                // For email, a missing view throws. The generic catch below handles that, so the
                // view is retried up to ten times before a folder error is saved. Other modes give
                // up silently.
                if (oViewBase == null)
                {
                    Logger.Warn("Skipping item. Unable to open the source view/folder." + viewName);
                    if (dbCategory == ImportMode.Email)
                    {
                        throw new Exception("Unable to open the source view/folder.");
                    }
                    return;
                }

                if (dbCategory == ImportMode.Email && !NoteFieldReader.IsFolderAllowed(_configuration, viewName))
                {
                    return;
                }

                Logger.Debug($"Documents in view, {oViewBase.EntryCount}");

                // With a date range, only entries whose key matches the range are walked.
                NotesViewEntryCollection viewEnties = notesDateRange == null ? oViewBase.AllEntries : oViewBase.GetAllEntriesByKey(notesDateRange, false);

                Logger.Debug($"Documents in view as colleciton, {viewEnties.Count}");
                
                // The first pass starts at the first entry, and a retry jumps to the entry that
                // failed.
                NotesViewEntry entry = enrty == 1? viewEnties.GetFirstEntry() : viewEnties.GetNthEntry(enrty);
                Logger.Debug($"Access to first or Nth view entr, {entry}");

                while (entry != null)
                {

                    NotesDocument doc = entry.Document;

                    if (doc != null)
                    {
                        string formType;
                        {
                            bool validForm = IsAllowedFormType(dbCategory, doc, out formType);

                            if (validForm)
                            {
                                Logger.Debug("Exporting note, type: "+formType);
                                callback(oDb, doc, folderName, factory);
                            }
                            else
                            {
                                Logger.Debug("Skipping Exporting note, type: " +formType+ " not in white list.");
                            }
                        }
                        
                    }
                    else
                    {
                        Logger.Debug($" Entry {enrty}  does not container a document. Skipping.");
                    }

                    // The index moves on only after the callback returns, so an exception in the
                    // callback makes the retry process the same entry again.
                    enrty += 1;

                    // The next entry is fetched before the current one is released, because it is
                    // located relative to the current entry.
                    var ent = viewEnties.GetNextEntry(entry);
                    Marshal.ReleaseComObject(entry);
                    if (doc != null)
                    {
                        Marshal.ReleaseComObject(doc);
                    }
                    entry = ent;
                    retry = 0;
                }

                return;
            }
            catch (ExportStopException)
            {
                throw;
            }
            catch (ImportThreadException)
            {
                throw;
            }
            catch (Exception exception)
            {

                // Reaching 10 here means ten consecutive failures. The following continue then
                // ends the loop, because the test 10 < 10 is false.
                if (retry >= 10)
                {
                    Logger.Warn(exception, "Skipping folder: " + viewName+ ". Because of error: "+exception.Message);
                    ItemResult.SaveFolderError(_configuration, Statistics, _userId, viewName, exception);
                }
                else
                {
                    Logger.Warn("Retrying folder. " + viewName + ". Because of error: "+exception.Message);
                    // Waits 500 ms before the next attempt.
                    System.Threading.Thread.CurrentThread.Join(500);
                }
                continue;
            }
            finally
            {
                if (oViewBase != null)
                {
                    // The view is released after every attempt, whether it succeeded, returned
                    // early or failed.
                    Marshal.ReleaseComObject(oViewBase);
                }

                MemoryUtils.FlushMemory(true);
            }
        }

    }
    /// <summary>
    /// Uses the view name as the folder name and resolves no ICLID.
    /// </summary>
    public void ProcessView(NotesDatabase oDb, string viewName, DocumentFilter callback, ImportMode dbCategory, FieldValueGetter factory, NotesDateRange notesDateRange)
    {
        ProcessView(oDb, null, viewName, viewName, callback, dbCategory, factory, notesDateRange);
    }

    /// <summary>
    /// Email accepts documents with an empty form, while the other listed modes require the form to
    /// be in their configured list. Any import mode not listed in the switch accepts every form.
    /// </summary>
    private bool IsAllowedFormType(ImportMode dbCategory, NotesDocument doc, out string formType)
    {
        formType = NoteFieldReader.GetFirstItemText(doc, "Form");

        bool isValidFormType = true;

        switch (dbCategory)
        {
            case ImportMode.Email:
                if (!formType.Equals(string.Empty) && !IsFormTypeInCollection(_configuration.NotesMailFormTypes, formType, true))
                {
                    isValidFormType = false;
                }
                break;

            case ImportMode.Contacts:
                if (!IsFormTypeInCollection(_configuration.NotesContactFormTypes, formType, true))
                {
                    isValidFormType = false;
                }
                break;

            case ImportMode.Group:
                if (!IsFormTypeInCollection(_configuration.NotesGroupFormTypes, formType, true))
                {
                    isValidFormType = false;
                }
                break;

            case ImportMode.Calendar:
                if (!IsFormTypeInCollection(_configuration.NotesAppointmentFormTypes, formType, true))
                {
                    isValidFormType = false;
                }
                break;

            case ImportMode.Resource:
                if (!IsFormTypeInCollection(_configuration.NotesResourceFormTypes, formType, true))
                {
                    isValidFormType = false;
                }
                break;
        }

        return isValidFormType;
    }

    private static bool IsFormTypeInCollection(List<string> collection, string formType, bool ignoreCase)
    {

        foreach (string item in collection)
        {
            // With ignoreCase, the comparison uses the invariant culture and ignores case, so
            // "memo" matches "Memo".
            if (item.Equals(formType, ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture))
            {
                return true;
            }
        }

        return false;
    }

}
