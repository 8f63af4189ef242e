/*
 * Base for exporters that read items from Exchange folders. ExportFolderItems walks the given
 * folders and pages through each folder's FindItem results. It passes every returned item, with
 * the shared UserStatistics and its FolderInfo, to the caller's ItemProcessor delegate. Subclasses
 * must assign exchangeService before calling it, since it is used without a check; _configuration
 * and _user come from the base class. A per-folder ExchangeServerException with a matching inner
 * response code is recorded as a folder error and the walk moves on; any other one ends the whole
 * export.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;

/// <summary>
/// Item Exporter
/// </summary>
internal abstract class ExchangeItemExporter : ItemExporterBase
{
    private static readonly Logger logger = LogManager.GetLogger(StringTable.xp(1968697315));

    /// <summary>
    /// The service
    /// </summary>
    protected ExchangeService exchangeService;

    /// <summary>
    /// The page size
    /// </summary>
    protected int PageSize;

    /// <summary>
    /// The folder mapping context
    /// </summary>
    protected FolderMapper context;

    /// <summary>
    /// Initializes a new instance of the <see cref="ExchangeItemExporter" /> class.
    /// </summary>
    /// <param name="config">
    /// Configuration value
    /// </param>
    protected ExchangeItemExporter(Configuration config)
        : base(config)
    {
    }

    /// <summary>
    /// Loops the items by folder.
    /// </summary>
    /// <param name="itemStats">Statistical value</param>
    /// <param name="listFolders">Folder list</param>
    /// <param name="pathNotInclude">Properties to load for the items</param>
    /// <param name="restriction">Item restriction</param>
    /// <param name="query">Item processing method</param>
    protected void ExportFolderItems(UserStatistics itemStats, List<FolderInfo> listFolders, List<PropertyPath> pathNotInclude, Restriction restriction, ItemProcessor query)
    {
        // Passes a null public-folder restriction, so every folder, public or not, is queried with
        // restriction.
        this.ExportFolderItems(itemStats, listFolders, pathNotInclude, restriction, null, query);
    }

    /// <summary>
    /// Loops the items by folder.
    /// </summary>
    /// <param name="itemStats">Statistical value</param>
    /// <param name="listFolders">Folder list </param>
    /// <param name="pathNotInclude">Properties to load for the items</param>
    /// <param name="restriction">Item restriction</param>
    /// <param name="queryRestriction">Item restriction for public folders</param>
    /// <param name="query">Item processing method</param>
    protected void ExportFolderItems(UserStatistics itemStats, List<FolderInfo> listFolders, List<PropertyPath> pathNotInclude, Restriction restriction, Restriction queryRestriction, ItemProcessor query)
    {
        if (listFolders != null && listFolders.Count > 0)
        {
            logger.Debug(StringTable.xp(1968697286));
        }

        foreach (var folder in listFolders)
        {
            try
            {
                // Folders for which ExchangeFolderHelper.ffd returns false for this configuration,
                // type and name are skipped before any server call.
                if (!ExchangeFolderHelper.ffd(this._configuration, folder.GetFolderType(), folder.GetFolderName()))
                {
                    logger.Debug(StringTable.xp(1968669279) + folder.GetFolderName() + StringTable.xp(1968697121));
                    continue;
                }

                // Public folders, with or without subfolders, use queryRestriction when one is
                // given; every other folder, and public folders when it is null, use restriction.
                Restriction useRestriction = (folder.GetFolderType() == BasicFolderType.PublicFolder || folder.GetFolderType() == BasicFolderType.PublicFolderWithSubFolders) && queryRestriction != null ? queryRestriction : restriction;
                // Pages hold at most 100 items, and the first page starts at offset 0.
                IndexedPageView view = new IndexedPageView() { MaxEntriesReturned = 100 };

                logger.Debug(string.Format(StringTable.xp(1968697203), folder.GetFolderName(), folder.GetFolderType()));
                FindItemResponse findItemResponse;
                // A non-null property list selects the FindItem overload that also takes it; the
                // same choice is repeated for every later page.
                if (pathNotInclude != null)
                {
                    findItemResponse = exchangeService.FindItem(folder.GetFolderId(), pathNotInclude, useRestriction, view, 0);
                }
                else
                {
                    findItemResponse = exchangeService.FindItem(folder.GetFolderId(), useRestriction, view, 0);
                }

                logger.Debug(string.Format(StringTable.xp(1968697158), findItemResponse.Items.Count));
                foreach (var item in findItemResponse.Items)
                {
                    query(item, itemStats, folder);
                }

                // Each response gives the offset of the next page; e.g. 250 items arrive as 100
                // (offset 100), 100 (offset 200), then 50 with IncludesLastItemInRange set, which
                // ends the loop.
                while (!findItemResponse.IncludesLastItemInRange)
                {
                    logger.Debug(string.Format(StringTable.xp(1968696995), findItemResponse.IndexedPagingOffset));
                    view = new IndexedPageView(findItemResponse.IndexedPagingOffset) { MaxEntriesReturned = 100 };
                    if (pathNotInclude != null)
                    {
                        findItemResponse = exchangeService.FindItem(folder.GetFolderId(), pathNotInclude, useRestriction, view, 0);
                    }
                    else
                    {
                        findItemResponse = exchangeService.FindItem(folder.GetFolderId(), useRestriction, view, 0);
                    }

                    logger.Debug(string.Format(StringTable.xp(1968697158), findItemResponse.Items.Count));
                    // Without this check, an empty page that still reports more items could keep
                    // the loop requesting pages without progress.
                    if (!findItemResponse.IncludesLastItemInRange && findItemResponse.Items.Count == 0)
                    {
                        logger.Debug(StringTable.xp(1968697043));
                        break;
                    }

                    foreach (var item in findItemResponse.Items)
                    {
                        query(item, itemStats, folder);
                    }
                }
            }
            catch (ExchangeServerException e)
            {
                logger.Warn(e, StringTable.xp(1968696930) + folder.GetFolderName() + StringTable.xp(1968696899) + e.Message);
                // The response code is read from the inner ServiceRequestException; the as-cast
                // leaves null when the inner exception is of another type.
                ServiceRequestException internalServiceRequestEx = e.InnerException != null ? e.InnerException as ServiceRequestException : null;
                if (internalServiceRequestEx != null && StringTable.xp(1968695739).Equals(internalServiceRequestEx.ResponseCode))
                {
                    // Only this response code is treated as a folder-level failure: it is saved
                    // against the user's import name and the next folder is processed.
                    ItemResult.SaveFolderError(this._configuration, itemStats, this._user.ImportName, folder.GetFolderName(), e);
                    continue;
                }

                // Any other server error propagates, leaving the remaining folders unexported.
                throw;
            }
        }
    }
}
