/*
 * Imports notes from a per-user source database into Exchange folders. ImportItems marks the
 * user's status as processing. For each stored entry it loads the note, resolves or creates the
 * note's target folder through the shared FolderMapper, and passes both to PublicFolderCreateNote.
 * That method creates the item over Exchange Web Services and records the new ItemId in the
 * mapper. It then reports the outcome through ItemResultsHelper, so each note that reaches it gets
 * one result, whether created, skipped or failed.
 */
using System;
using System.Diagnostics;
using NLog;

using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using mireza.Migration.ExchangeWS.Utils;
using Independentsoft.Exchange;

internal sealed class ExchangeItemImporter : MigrationItemBase
{
	public ExchangeItemImporter(Configuration configuration, ExchangeService service, String userEmailAddress, FolderMapper itemIdMap, CategoryManager categoryManager)
		: base(configuration)
	{
		exchangeService = service;
		this.userEmailAddress = userEmailAddress;
		this.itemIdMap = itemIdMap;
		ItemWriter = categoryManager;
	}

	protected ExchangeService exchangeService;
	/// <summary>
	/// Shared with the caller: it maps source note ids to created ItemIds and supplies target
	/// folders, so its contents decide which notes count as already imported.
	/// </summary>
	protected FolderMapper itemIdMap;
	private readonly string userEmailAddress;

	private static NLog.Logger logger = NLog.LogManager.GetLogger("ExchangeImportBatchRequestExchangeWs");

	public void ImportItems(UserStatistics userStatistics)
	{
		logger.Debug("Start ProcessPublicFolderNotes");

		InternalNote note;
		IDbAccess sourceNoteDb = DbAccessFactory.Create(MigrationConfig, typeof(InternalNote), userEmailAddress, true, false);
		TableEntry[] sourceNoteEntries = sourceNoteDb.GetEntries(StringTable.xp(1968680914), userEmailAddress);
		userStatistics.UpdateStatus(StringTable.xp(1968585104), MigrationState.Processing);

		foreach (TableEntry sourceNoteEntry in sourceNoteEntries)
		{
			note = new InternalNote(MigrationConfig, userEmailAddress);
			note.Load(sourceNoteEntry.Id);
			// This call sits outside PublicFolderCreateNote's try block, so a failure here leaves
			// ImportItems and stops the loop rather than producing a 500 result for the note.
			FolderId folderId = itemIdMap.GetOrCreateNotes(note.ParentFolder);
			PublicFolderCreateNote(note, userStatistics, sourceNoteDb, folderId);
		}
	}

	private void PublicFolderCreateNote(InternalNote note, UserStatistics userStatistics, IDbAccess sourceNoteDb, FolderId folderId)
	{
		try
		{
			// A note already in the map gets a 201 result and is not sent again, which keeps
			// repeated runs from creating a second copy.
			if (itemIdMap.ContainsNoteItem(note.Id))
			{
				ItemResultsHelper.ProcessResults(MigrationConfig, sourceNoteDb, userStatistics, new BatchResult[] { new BatchResult(note.Id, 201, "SMTP_ERR", string.Format("Duplicate Exists, update not implemented:{0}", note.Subject), null) }, MessageType.Note, new IImportMessage[] { new ImportMessageBase(note.Id, 0L) }, userEmailAddress, false, false);
				return;
			}
			logger.Debug("Try creating Note" + note.Id );
			ItemHelper ecl = ItemHelper.bks(note);

			if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(MigrationConfig.MigrationPlatformImport))
			{
				AddCategories(note.Categories, null);
			}
			ItemId itemId = exchangeService.CreateItem(ecl.bko(), folderId, 0);
			// The id is stored only after CreateItem succeeds, so a failed create leaves the note
			// unmapped and the duplicate check above will not skip it next time.
			itemIdMap.GetNoteItems()[note.Id] = itemId;

			// Process Success
			ItemResultsHelper.ProcessResults(MigrationConfig, sourceNoteDb, userStatistics, new BatchResult[] { new BatchResult(note.Id, 200, "SMTP_OK", string.Format("Note Imported:{0}", note.Subject), null) }, MessageType.Note, new IImportMessage[] { ecl }, userEmailAddress, false, false);
		}
		catch (Exception ex)
		{
			// process error
			ItemResultsHelper.ProcessResults(MigrationConfig, sourceNoteDb, userStatistics, new BatchResult[] { new BatchResult(note.Id, 500, ex.Message, string.Format("Note Imported:{0}", note.Subject), null) }, MessageType.Note, userEmailAddress);
		}
	}
}
