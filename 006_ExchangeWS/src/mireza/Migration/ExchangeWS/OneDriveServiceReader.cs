/*
 * Contract for reading OneDrive or SharePoint document libraries. SetUp receives the config
 * together with sites-migration and scan switches. The reader lists site groups, users and
 * libraries, streams document ranges, and walks files and folders. During the walk, a
 * MapListItemDelegate turns each client list item and its permissions into an internal item.
 * Collected items go through a PreProcessDelegate, and each item is handed to a
 * ProcessOneDriveItemDelegate whose bool result the reader receives.
 */
using mireza.Common;
using mireza.Migration.Core;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Sharing;
using System;
using System.Collections.Generic;
using System.IO;


namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Receives a client list item together with its role assignments and sharing settings, so the
    /// mapped internal item can carry permission data.
    /// </summary>
    public delegate mireza.Migration.Core.InternalSharePointItem MapListItemDelegate(Microsoft.SharePoint.Client.ListItem item,
        List<RoleAssignment> roleAssignments,
        mireza.Migration.Core.ObjectSharingSettings sharingSettings);

    public delegate void PreProcessDelegate(List<mireza.Migration.Core.InternalSharePointItem> item);

    public delegate bool ProcessOneDriveItemDelegate(InternalSharePointItem item, bool isListFolder = false);

    public interface IOneDriveServiceReader
    {
        IOneDriveConfig Config { get; }

        List<InternalSharePointList> LibraryLists { get; }

        bool IsGoogle { get; }

        /// <summary>
        /// Sets up the Reader service
        /// </summary>
        void SetUp(bool isSitesMigration, IOneDriveConfig config, bool forceCheckSiteGlobalAdministrator = false, bool isEnvironmentScan = false);

        System.IO.Stream GetOneDriveStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0);

        List<OneDriveGroupCollection.Result> GetSiteGroups(string resourceUrl = null);

        List<OneDriveUserCollection.Result> GetSiteUsers(string resourceUrl = null);

        void GetSharePointDetail(string siteUrl = null);

        /// <summary>
        /// Batched overload: works through the library with documentListUniqueId,
        /// sharePointBatchSizeExport items at a time, from a CSOM paging position (null by
        /// default). testRead defaults to false.
        /// </summary>
        void ProcessFilesFolders(
            ProcessOneDriveItemDelegate processDriveItem,
            HashSet<string> fields,
            int sharePointBatchSizeExport,
            Guid documentListUniqueId,
            MapListItemDelegate mapListItem,
            PreProcessDelegate preProcessFolders,
            UserStatistics statistics,
            ListItemCollectionPosition itemPosition = null,
            bool testRead = false
        );

        /// <summary>
        /// Monitor-driven overload: takes an import monitor and an isFolder switch instead of a
        /// batch size and position; process defaults to true.
        /// </summary>
        void ProcessFilesFolders(ProcessOneDriveItemDelegate processDriveItem,
                                       bool isFolder,
                                       IImportMonitor monitor,
                                       UserStatistics statistics,
                                       HashSet<string> fields,
                                       Guid documentListUniqueId,
                                       MapListItemDelegate mapListItem,
                                       PreProcessDelegate preProcessItems,
                                       bool process = true);

        void GetSiteLists();

        uint MaxItemsPerThrottledOperation();
    }
}
