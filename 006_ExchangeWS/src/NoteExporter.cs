/*
 * Exports one user's notes. ExportNotes takes the note folder records from the folder mapper and
 * hands them to the base folder walk, with a message-class filter and ExportItem as the per-item
 * callback. ExportNote skips ids that already have migration history or were already seen by this
 * instance. Otherwise it fetches and saves the note only when no stored copy exists, and records
 * an ItemResultExport with the outcome.
 */
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using System;
using System.Linq;

/// <summary>
/// Export notes
/// </summary>
internal sealed class NoteExporter : ExchangeItemExporter
{
    #region Properties

    /// <summary>
    /// Ids already handled by this instance, across all folders; Add returns false for a repeat, so
    /// a note reached through a second folder is processed once.
    /// </summary>
    private readonly mireza.Common.HybridSet<string> _sharedNotes = new mireza.Common.HybridSet<string>(false);

    private readonly CategoryManager _notesManager;

    #endregion Properties

    #region Constructors

    public NoteExporter(Configuration configuration, mireza.Migration.ExchangeWS.ExchangeService service,
        UserConfiguration user, FolderMapper folderManager, CategoryManager notesManager) : base(configuration)
    {
        exchangeService = service;
        _user = user;
        _userId = user.ImportName;
        context = folderManager;
        _notesManager = notesManager;
    }

    #endregion Constructors

    #region Code
    private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(StringTable.xp(1968586605));

    /// <summary>
    /// Export notes
    /// </summary>
    public void ExportNotes(UserStatistics statistics)
    {
        try
        {
            _logger.Debug(StringTable.xp(1968586567));
            var folders = context.GetNoteFolderRecords();
            _logger.Debug(string.Format(StringTable.xp(1968681804), folders.Count));

            // Only items whose PR_MESSAGE_CLASS equals the given string reach ExportItem.
            ExportFolderItems(statistics, folders, PropertyPathCatalog.GetItemSummaryPaths(), new Independentsoft.Exchange.IsEqualTo(Independentsoft.Exchange.MapiPropertyTag.PR_MESSAGE_CLASS, StringTable.xp(1968688658)), new ItemProcessor(ExportItem));
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, StringTable.xp(1968675315) + ex.Message);
            // Rethrown after logging, so the caller sees the whole note export fail.
            throw;
        }
    }

    private void ExportItem(Independentsoft.Exchange.Item item, UserStatistics statistics, FolderInfo folder)
    {
        var newId = ItemHelper.bkq(item.ItemId, _userId);
        ExportNote(item, statistics, newId, folder);
    }

    private void ExportNote(Independentsoft.Exchange.Item item, UserStatistics statistics, string newMessageId, FolderInfo folder)
    {
        _logger.Debug(StringTable.xp(1968586386) + newMessageId);
        // With no id there is nothing to key history or results on, so the item is skipped with
        // only a warning.
        if (newMessageId == null)
        {
            _logger.Warn(StringTable.xp(1968586378));
            return;
        }

        // History is checked before the duplicate set, so an id with history is reported as
        // already migrated every time it is met.
        if (MigrationHistoryManager.HadHistoryResult(_configuration, _userId, newMessageId))
        {
            _logger.Debug(StringTable.xp(1968680362) + newMessageId + StringTable.xp(1968680327));
            ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, newMessageId, _userId, MessageType.Note, allowUpdate: true, noteExport: true, exportLocationId: StringTable.xp(1968680427));
            return;
        }

        var result = new ItemResultExport(_configuration, _userId)
        {
            Id = newMessageId,
            UserId = _userId,
            DetailedType = MessageType.Note.ToString()
        };

        // A repeated id returns here before anything is saved, and the result built above is
        // discarded.
        if (!_sharedNotes.Add(newMessageId))
        {
            return;
        }

        InternalNote graphNote;

        bool saveResult = true;

        try
        {
            if (!NoteExists(newMessageId, _userId))
            {
                _logger.Debug(StringTable.xp(1968586442) + newMessageId);
                Independentsoft.Exchange.Note n = exchangeService.GetNote(item.ItemId, 0);

                graphNote = ItemHelper.bks(_configuration, n, _userId, _notesManager);
                _logger.Debug(StringTable.xp(1968586272) + newMessageId);
                // Notes in the default Notes folder get an empty parent; notes from any other
                // folder get that folder's name.
                var parentFolder = folder.GetFolderType().Equals(BasicFolderType.Notes) ? string.Empty : folder.GetFolderName();
                graphNote.ParentFolder = parentFolder;
                result.Details = string.Format(StringTable.xp(1968586270), graphNote.Subject);

                saveResult = graphNote.Save();

                PageSize++;
            }
            else
            {
                // Code 201 marks a note already stored; saveResult stays true, so it still counts
                // as a success.
                result.Code = 201;
                result.Reason = StringTable.xp(1968586249);
            }

            // When graphNote.Save returns false, neither the result row nor the success counter is
            // written.
            if (saveResult)
            {
                result.Save(forceSave: true);
                statistics.NoteExportSuccess++;
            }
        }
        catch (Exception ex)
        {
            // A failure in fetch, conversion or save becomes a 500 result with the exception
            // message and is not rethrown, so ExportNote returns normally.
            statistics.NoteExportFailure++;
            result.Code = 500;
            result.Reason = ex.Message;
            result.Save(forceSave: true);
            _logger.Warn(ex, StringTable.xp(1968680017) + newMessageId + StringTable.xp(1968586339));
        }
    }

    /// <summary>
    /// check if a note is already on the server
    /// </summary>
    /// <param name="contactId"></param>
    /// <param name="userId"></param>
    /// <returns></returns>
    private bool NoteExists(string contactId, string userId)
    {
        // A stub carrying just the id and user is built so its Exists check can run.
        var n = new mireza.Migration.Core.InternalNote(_configuration, userId)
        {
            Id = contactId
        };
        return n.Exists();
    }

    #endregion Code
}
