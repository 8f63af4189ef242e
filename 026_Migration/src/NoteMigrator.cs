/*
 * Migrates stored notes for one store into an Exchange mailbox and records a per-note result in
 * the statistics and the data store. ImportNotes reads the note entries for the store, loads each
 * one and resolves its target folder through the shared ExchangeFolderScanner. ImportNote then
 * either records an existing note or creates a new item and records its ItemId in the scanner's
 * note table. Every outcome, including failure, goes through ItemResultsHelper.ProcessResults.
 */
using mireza.Common;
using mireza.Migration.Core;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;

internal sealed class NoteMigrator : CategoryAssignerBase
{
  protected mireza.Migration.ExchangeWS.ExchangeService exchangeService;
  protected ExchangeFolderScanner folderMap;
  private readonly string storeId;
  private static NLog.Logger logger = NLog.LogManager.GetLogger(ResourceTextLookup.LookupString(-1681615007));

  /// <summary>
  /// The caller supplies the Exchange service, the folder scanner and the category manager; the
  /// scanner is written to during import, so its note table must outlive this object.
  /// </summary>
  public NoteMigrator(Configuration configuration, mireza.Migration.ExchangeWS.ExchangeService exchangeService, string storeId, ExchangeFolderScanner folderMap, CategoryManager categoryManager)
    : base(configuration)
  {
    this.exchangeService = exchangeService;
    this.storeId = storeId;
    this.folderMap = folderMap;
    // categoryWriter is inherited from CategoryAssignerBase and is used by AddCategories in
    // ImportNote.
    this.categoryWriter = categoryManager;
  }

  public void ImportNotes(IUserStatistics statistics)
  {
    NoteMigrator.logger.Debug(ResourceTextLookup.LookupString(-1681601850));
    // One data-access object is created here and passed to every ImportNote call, so all results
    // for this store are written through it.
    IDbAccess dataAccess = DbAccessFactory.Create(this.configuration, typeof (InternalNote), this.storeId, true, false, false);
    TableEntry[] entries = dataAccess.GetEntries(ResourceTextLookup.LookupString(-1681630738), this.storeId);
    // The status is set to in progress before the loop, so it is already set even when there are
    // no entries.
    statistics.UpdateStatus(ResourceTextLookup.LookupString(-1681614981), MigrationState.InProgress);
    // Notes are imported one at a time; an exception rethrown by ImportNote ends the loop and
    // leaves the remaining entries unprocessed.
    foreach (TableEntry tableEntry in entries)
    {
      InternalNote internalNote = new InternalNote(this.configuration, this.storeId);
      internalNote.Load(tableEntry.Id);
      // The note's parent folder is mapped to an Exchange FolderId before the item is created.
      FolderId parentFolderId = this.folderMap.GetNotesFolder(internalNote.ParentFolder);
      this.ImportNote(internalNote, statistics, dataAccess, parentFolderId);
    }
  }

  /// <summary>
  /// A note counts as already migrated when the scanner knows either its Id or its metadata Id;
  /// such a note is only recorded, never created again.
  /// </summary>
  private void ImportNote(InternalNote note, IUserStatistics statistics, IDbAccess dataAccess, FolderId parentFolderId)
  {
    try
    {
      if (this.folderMap.ContainsNote(note.Id) || this.folderMap.ContainsNote(note.GetMetadataId()))
      {
        // Records code 201 with a plain ImportMessageBase, since there is no new item to report.
        ItemResultsHelper.ProcessResults(this.configuration, dataAccess, statistics, new BatchResult[1]
        {
          new BatchResult(note.Id, 201, ResourceTextLookup.LookupString(-1681628501), string.Format(ResourceTextLookup.LookupString(-1681614863), note.Subject), null, null)
        }, MessageType.Other, new IImportMessage[1]
        {
          new ImportMessageBase(note.Id, 0L)
        }, this.storeId, false, false, true);
      }
      else
      {
        NoteMigrator.logger.Debug(ResourceTextLookup.LookupString(-1681615023), note.Id);
        NoteItem noteItem = NoteItem.FromInternalNote(note);
        // Categories are added only when the import platform is newer than Exchange 2007.
        if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(this.configuration.MigrationPlatformImport))
          this.AddCategories(note.Categories, null);
        ItemId itemId = this.exchangeService.CreateItem(noteItem.GetNote(), parentFolderId);
        // Storing the new ItemId under the source note Id keeps the source-to-Exchange mapping in
        // the shared scanner.
        this.folderMap.GetNoteTable()[note.Id] = itemId;
        ItemResultsHelper.ProcessResults(this.configuration, dataAccess, statistics, new BatchResult[1]
        {
          new BatchResult(note.Id, 200, ResourceTextLookup.LookupString(-1681628565), string.Format(ResourceTextLookup.LookupString(-1681631053), note.Subject), null, null)
        }, MessageType.Other, new IImportMessage[1]
        {
          noteItem
        }, this.storeId, false, false, true);
      }
    }
    catch (System.Exception ex)
    {
      // Every failure is recorded with code 500 and the exception message before deciding whether
      // to continue.
      ItemResultsHelper.ProcessResults(this.configuration, dataAccess, statistics, new BatchResult[1]
      {
        new BatchResult(note.Id, 500, ex.Message, string.Format(ResourceTextLookup.LookupString(-1681631053), note.Subject), null, null)
      }, MessageType.Other, this.storeId);
      if (ex is NonRetryableException) // retryable unless marked otherwise, as RetryExecuterBase decides
        return;
      // Any other exception is rethrown, which stops ImportNotes for the rest of the store.
      throw;
    }
  }
}
