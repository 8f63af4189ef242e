/*
 * Exports a user's sticky notes from the scanner's note folders into internal notes. ExportNotes
 * enumerates items of message class IPM.StickyNote with base item properties and hands each one to
 * StoreNote. StoreNote skips keys found in migration history or already seen in this run. It
 * fetches and converts new notes using the category manager, and writes a result record and a
 * statistics counter for each outcome.
 */
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using Common = mireza.Common;
using ExchangeService = mireza.Migration.ExchangeWS.ExchangeService;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;
using MessageType = mireza.Migration.Core.MessageType;

sealed class NoteExporter : ExchangeFolderExporter
{

    private readonly CategoryManager categoryManager;
    /// <summary>
    /// Keys of notes handled in this run; a key is added before the store is checked, so a repeated
    /// note produces no further result.
    /// </summary>
    private readonly Common.HybridSet<string> allSavedNotes = new Common.HybridSet<string>(false);

    public NoteExporter(Configuration configuration, ExchangeService exchangeService,
        UserConfiguration u, ExchangeFolderScanner exchangeFolderScanner, CategoryManager categoryManager) : base(configuration)
    {
        this.exchangeService = exchangeService;
        _user = u;
        _userId = u.ImportName;
        exportState = exchangeFolderScanner;
        this.categoryManager = categoryManager;
    }


    private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("ExchangeMigrationNoteExporter");
    /// <summary>
    /// Errors reaching this level are logged and rethrown; errors inside StoreNote's try block are
    /// caught there.
    /// </summary>
    public void ExportNotes(UserStatistics statistics)
    {
        try
        {
            logger.Debug("ExportNotes");

            List<ExchangeFolder> folders = exportState.GetNoteFolders();
            logger.Debug("folders.Count={0}", folders.Count);

            // export notes
            ExportFolderItems(statistics, folders, PropertyPathSets.GetItemBaseProperties(), new IsEqualTo(MapiPropertyTag.PR_MESSAGE_CLASS, "IPM.StickyNote"), StoreNote);
        }
        catch (Exception e)
        {
            logger.Warn(e, "Prepare ExportContacts failed;{0}", e.Message);
            throw;
        }
    }
    private void StoreNote(Item matchedItem, UserStatistics statistics, ExchangeFolder folder)
    {
        string id = NoteItem.BuildNoteId(matchedItem.ItemId, _userId);
        StoreNote(matchedItem, statistics, id, folder);
    }
    private void StoreNote(Item matchedItem, UserStatistics statistics, string id, ExchangeFolder folder)
    {

        logger.Debug("StoreNote id={0}", id);
        if (id == null)
        {
            logger.Warn("StoreNote no id");
            return;
        }

        // Notes found in history get an already-migrated result and are not added to
        // allSavedNotes.
        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, id))
        {
            logger.Debug("skip already exported item={0}", id);
            ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, id, _userId,
                MessageType.Note, true, true);
            return;
        }

        ItemResultExport item = new ItemResultExport(_configuration, _userId)
        {
            Id = id,
            UserId = _userId,
            DetailedType = MessageType.Note.ToString()
        };


        if (!allSavedNotes.Add(id))
        {
            return;
        }
        bool saved = true;
        Note note;
        try
        {
            // Existing notes get code 201 and are not fetched from the server.
            if (!ExistsNote(id, _userId))
            {

                logger.Debug("StoreNote mapi all data id={0}", id);
                note = exchangeService.GetNote(matchedItem.ItemId, PropertySet.Standard);

                InternalNote exportNote = NoteItem.ToInternalNoteFromNote(_configuration, note, _userId, categoryManager);
                logger.Debug(ResourceTextLookup.LookupString(-1681615337), id);
                // Notes in the root folder get an empty parent folder; all others keep their
                // folder name.
                string folderName = folder.FolderType.Equals(BasicFolderType.RootFolder) ? string.Empty : folder.Name;
                exportNote.ParentFolder = folderName;
                item.Details = string.Format(ResourceTextLookup.LookupString(-1681614863),exportNote.Subject);
                // When Save returns false, neither the result record nor the success counter is
                // written.
                saved = exportNote.Save();
                pendingCount++;
            }
            else
            {
                item.Code = 201;
                item.Reason = "skip existing note";
            }
            if (saved)
            {
                item.Save(true, true);
                statistics.NoteExportSuccess++;
            }
        }
        catch (Exception e)
        {
            // Fetch, conversion or save failures are recorded as code 500, and the remaining notes
            // are still processed.
            statistics.NoteExportFailure++;
            item.Code = 500;
            item.Reason = e.Message;
            item.Save(true,true);
            logger.Warn(e, "StoreNote: unexpected exception; hash={0}", id);
        }

    }
    /// <summary>
    /// Existence check by key only; nothing is written.
    /// </summary>
    private bool ExistsNote(string id, string userId)
    {
        InternalNote note = new InternalNote(_configuration, userId)
        {
            Id = id
        };

        return note.Exists();
    }
}
