/*
 * Exports a OneDrive document library by giving the reader a bundle of arguments and callbacks.
 * The reader walks the library and calls back for folders and items, while this class supplies
 * parent links. Document metadata is not exported for this source.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.OneDriveSharePoint;
using static mireza.Migration.Core.OneDriveSharePoint.Delegates;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint;
using NLog;
using System.Linq;

internal sealed class OneDriveLibraryExporter : OneDriveExporterBase, IOneDriveExporter
{
    public OneDriveLibraryExporter(Configuration configuration,
        IOneDriveServiceReader oneDriveServiceReader,
        UserConfiguration userFile,
        IImportMonitor loggingWorkflow,
        IExportBatchManager batchManager,
        UserStatistics userStatistics,
        IFailedItemManager failedItemManager
        ) : base(
            oneDriveServiceReader, userStatistics, loggingWorkflow, configuration, userFile, batchManager, failedItemManager, null)
    {

    }
    private static readonly Logger Logger = LogManager.GetLogger("OneDriveExporter");

    public override void ProcessLibrary()
    {
        // The reader drives the walk. PreProcess is wired to ProcessAllFolders and ProcessItem to
        // ProcessOneDriveItem, with the statistics, user id and list URL carried along.
        var args = new GetAllLibraryItemsArgs(_configuration, _listDetail.Id, _oneDriveServiceReader.Config.AuthenticateUrl)
        {
            Statistics = _statistics,
            UserId = _userId,
            ProcessItem = ProcessOneDriveItem,
            ListServerRelativeUrl = _listServerRelativeUrl,
            GoogleFolder = GoogleFolder,
            PreProcess = ProcessAllFolders,
            SharePointDocumentLibrary = _listDetail
        };
        _oneDriveServiceReader.ProcessFilesFolders(args);
    }
    public override void ProcessDocumentMetadata(string listId)
    {
        // Only logs a warning; no metadata is read for the given list.
        Logger.Warn("Document metadata is NOT being exported from source for OneDrive");
    }

    public override void ResolveExporterSpecific(InternalSharePointItem item)
    {
        ThrowIf.Argument.IsNull(item, nameof(item));
        // The lookup key is the item's full path, Folder plus "/" plus Name. When nothing is
        // found, ParentId becomes the literal "ROOT"; otherwise it is the found item's UniqueId.
        var folder = GetParentItem(item.Folder + "/" + item.Name);
        item.ParentId = folder == null ? "ROOT" : folder.UniqueId;
    }
}
