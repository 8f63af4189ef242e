/*
 * Searches a list of Exchange folders for items and hands each item found to a caller-supplied
 * callback, together with the folder and the user's statistics. Each folder is first checked
 * against the configuration. It is then searched either with a restriction, paging through results
 * 100 at a time, or with the configured OFFICEMAIL query, reading a single page. Subclasses must
 * assign exchangeService before calling ExportFolderItems, because every search goes through it.
 * An attachment error is recorded for its folder and the loop moves on, while any other Exchange
 * server error ends the export of the remaining folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using mireza.Migration.ExchangeWS.ServiceResolver;
using Independentsoft.Exchange;
using NLog;

/// <summary>
/// Base for exporters that read items from Exchange folders; subclasses choose the folders,
/// properties and restrictions and decide what the callback does with each item.
/// </summary>
abstract class ExchangeFolderExporter : ItemExporterBase
{
    /// <summary>
    /// Used by every FindItem call below but not assigned here, so it must be set before an export
    /// starts.
    /// </summary>
    protected ExchangeService exchangeService;
    protected int pendingCount;
    protected ExchangeFolderScanner exportState;

    protected ExchangeFolderExporter(Configuration configuration) : base(configuration)
    {
    }

    static readonly Logger Log = LogManager.GetLogger("ExchangeWSExport");

    /// <summary>
    /// Passes no Sent Items override and no filename, so every folder uses the same restriction and
    /// every page is read.
    /// </summary>
    protected void ExportFolderItems(UserStatistics userStatistics, List<ExchangeFolder> folders, List<PropertyPath> propertyPaths, Restriction restriction, ItemCallback output)
    {
        ExportFolderItems(userStatistics, folders, propertyPaths, restriction, null, output, null);
    }

    /// <summary>
    /// differentRestriction, when given, replaces defaultRestriction only for Sent Items. A
    /// non-empty filename switches the search to the configured OFFICEMAIL query. In that mode only
    /// the first page is read; the paging loop below, which pages by the restriction, is skipped.
    /// </summary>
    protected void ExportFolderItems(UserStatistics userStatistics, List<ExchangeFolder> folders, List<PropertyPath> propertyPaths, Restriction defaultRestriction, Restriction differentRestriction, ItemCallback output, string filename)
    {
        if (folders != null && folders.Count > 0)
        {
            Log.Debug("Starting migration of folders...");
        }
        foreach (ExchangeFolder folder in folders)
        {
            try
            {
                // Folders ruled out by the configuration are skipped before any search, so they
                // cost no server call.
                if (!ExchangeFolderHelper.ShouldMigrateFolder(_configuration, folder.FolderType, folder.Name))
                {
                    Log.Debug("Skipping export of inconclusive folder {0}.", folder.Name);
                    continue;
                }

                Restriction restriction = folder.FolderType == BasicFolderType.SentItems && differentRestriction != null ? differentRestriction : defaultRestriction;

                // The first page starts at offset 0 and asks for at most 100 items; later pages
                // keep the same size.
                IndexedPageView pageView = new IndexedPageView()
                {
                    MaxEntriesReturned = 100
                };

                FindItemResponse response;

                Log.Debug("Searching for items in {0} as {1}.", folder.Name, folder.FolderType);

                if (!string.IsNullOrWhiteSpace(filename))
                {
                    Log.Debug("Performing search using query filter with OFFICEMAIL keyword.", filename);
                    // This search uses the configured query string instead of the restriction and
                    // keeps only the first response; if none comes back the folder is skipped.
                    response = exchangeService.FindItem(folder.FolderId, propertyPaths, pageView, _configuration.Deprovisioning.OfficeMailQuery, 0).FirstOrDefault();
                    if (response == null)
                    {
                        Log.Debug("No item found.");
                        continue;
                    }
                }
                else if (propertyPaths != null)
                {
                    // The two branches differ only in whether explicit property paths are
                    // requested from the server.
                    response = exchangeService.FindItem(folder.FolderId, propertyPaths, restriction, pageView);
                }
                else
                {
                    response = exchangeService.FindItem(folder.FolderId, restriction, pageView);
                }

                Log.Debug("Found #{0} items.", response.Items.Count);
                foreach (Item item in response.Items)
                {
                    output(item, userStatistics, folder);
                }

                // Example: a folder with 250 matching items gives pages of 100, 100 and 50, so
                // this loop runs twice and ends when the server reports that the last item is
                // included.
                while (response.IncludesLastItemInRange == false && string.IsNullOrWhiteSpace(filename))
                {
                    Log.Debug("Doing paging to retrieve next 100 - IndexedPagingOffset: {0}", response.IndexedPagingOffset);
                    // Each further page starts at the IndexedPagingOffset returned with the
                    // previous response.
                    pageView = new IndexedPageView(response.IndexedPagingOffset)
                    {
                        MaxEntriesReturned = 100
                    };

                    if (propertyPaths != null)
                    {
                        response = exchangeService.FindItem(folder.FolderId, propertyPaths, restriction, pageView);
                    }
                    else
                    {
                        response = exchangeService.FindItem(folder.FolderId, restriction, pageView);
                    }

                    Log.Debug("Found #{0} items.", response.Items.Count);
                    // An empty page that still reports more items ends paging for this folder
                    // rather than requesting again.
                    if (response.IncludesLastItemInRange == false && response.Items.Count == 0)
                    {
                        Log.Debug("No items to migrate. Abandoning loop for {0}!");
                        break;
                    }

                    foreach (Item item in response.Items)
                    {
                        output(item, userStatistics, folder);
                    }
                }
            }
            catch (ExchangeServerException ex)
            {
                // known error may happen during item search. as example
                // SchemaValidationException from Sharepoint mailboxes.

                Log.Warn(ex, "Known error to Folder {0}. Error: {1}", folder.Name, ex.Message);
                // Only an inner ServiceRequestException with ErrorCannotOpenFileAttachment is
                // saved as a folder error and skipped; items already passed to output for this
                // folder stay delivered. Any other server error is rethrown, so later folders are
                // not exported.
                if (ex.InnerException is ServiceRequestException serviceEx
                        && @"ErrorCannotOpenFileAttachment".Equals(serviceEx.ResponseCode))
                {
                    ItemResult.SaveFolderError(_configuration, userStatistics, _user.ImportName, folder.Name, ex);
                    continue;
                }
                // otherwise, rethrow exception
                throw;
            }
        }
    }
}
