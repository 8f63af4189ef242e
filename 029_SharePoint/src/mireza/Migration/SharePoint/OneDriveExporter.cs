/*
 * Exports a OneDrive document library by building a GetAllLibraryItemsArgs and handing it to the
 * service reader, which walks the library's files and folders. The reader is given
 * ProcessAllFolders as the pre-process step and ProcessOneDriveItem as the per-item step. Those
 * methods, along with the configuration, user id and library details these methods read, come from
 * OneDriveExporterBase. The two entry points differ only in whether the names of custom list
 * fields are passed along with the arguments.
 */
using System.Collections.Generic;
using NLog;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;

namespace mireza.Migration.SharePoint
{
    /// <summary>
    /// Holds no state of its own, since the constructor passes every argument straight to the base
    /// class.
    /// </summary>
    public class OneDriveExporter : OneDriveExporterBase, IOneDriveExporter
    {
        private static readonly Logger _logger = LogManager.GetLogger(StringTable.GetString(-1728302033));

        public OneDriveExporter(Configuration configuration,
                                IOneDriveServiceReader oneDriveServiceReader,
                                UserConfiguration userConfiguration,
                                IImportMonitor monitor,
                                IUserStatistics statistics,
                                IExportBatchManager exportBatchManager,
                                IFailedItemManager failedItemManager,
                                string destinationUrl): base(
            oneDriveServiceReader,
            statistics,
            monitor,
            configuration,
            userConfiguration,
            exportBatchManager,
            failedItemManager,
            destinationUrl)
        { }

        /// <summary>
        /// CustomFields is left null here, unlike in ProcessDocumentMetadata.
        /// </summary>
        public override void ProcessLibrary()
        {
            var args = new GetAllLibraryItemsArgs(_configuration,
                                                   _listDetail.Id,
                                                   _oneDriveServiceReader.Config.AuthenticateUrl)
            {
                Statistics = _statistics,
                UserId = _userId,
                ProcessItem = ProcessOneDriveItem,
                ListServerRelativeUrl = _listServerRelativeUrl,
                GoogleFolder = GoogleFolder,
                SharePointDocumentLibrary = _listDetail,
                PreProcess = ProcessAllFolders,
                CustomFields = null
            };

            _oneDriveServiceReader.ProcessFilesFolders(args);
        }

        public override void ProcessDocumentMetadata(string listId)
        {
            // A null listId fails here, before any metadata is loaded.
            ThrowIf.Argument.IsNull(listId, StringTable.GetString(-1728278754));

            // Loads the field definitions of the given list for this user. Only the names of its
            // custom fields are kept for the reader.
            var fields = new InternalSharePointListMetadata(_configuration, _userId);
            fields.Load(listId);

            var customFields = new List<string>();
            foreach (InternalSharePointListField field in fields.CustomFields)
            {
                customFields.Add(field.Name);
            }

            // An empty name list is sent as null, so a list with no custom fields produces the
            // same arguments as ProcessLibrary.
            var args = new GetAllLibraryItemsArgs(_configuration,
                                                   _listDetail.Id,
                                                   _oneDriveServiceReader.Config.AuthenticateUrl)
            {
                Statistics = _statistics,
                UserId = _userId,
                ProcessItem = ProcessOneDriveItem,
                ListServerRelativeUrl = _listServerRelativeUrl,
                GoogleFolder = GoogleFolder,
                SharePointDocumentLibrary = _listDetail,
                PreProcess = ProcessAllFolders,
                CustomFields = CollectionChecks.HasItems(customFields)? customFields: null
            };


            _oneDriveServiceReader.ProcessFilesFolders(args);
        }

        /// <summary>
        /// Returns without reading or changing internalSharePointItem.
        /// </summary>
        public override void ResolveExporterSpecific(InternalSharePointItem internalSharePointItem)
        {
            // not implemented in O365 exporter
        }
    }
}
