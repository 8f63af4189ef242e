/*
 * Contract for reading a OneDrive or SharePoint source. SetUp takes the config and the
 * sites-migration flag. The reader then exposes the target URL, config and library lists, and
 * returns file streams, site groups, users, files, folders and single items.
 */
using System.Collections.Generic;
using System.IO;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;

namespace mireza.Migration.SharePoint
{
    public interface IOneDriveServiceReader
    {
        string ServiceTargetUrl { get; }
        IOneDriveConfig Config { get; }
        List<InternalSharePointList> LibraryLists { get; }
        bool IsGoogle { get; }
        void SetUp(bool isSitesMigration, IOneDriveConfig config, bool isEnvironmentScan = false);
        /// <summary>
        /// This overload reads a from/to byte range with a retry count. The next one reads a whole
        /// document for a UserType.
        /// </summary>
        Stream GetOneDriveStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0);
        Stream GetOneDriveStream(InternalDocument document, UserType userType, string tempFile);
        /// <summary>
        /// resourceUrl defaults to null here and in GetSiteUsers.
        /// </summary>
        List<Core.OneDriveGroupCollection.Result> GetSiteGroups(string resourceUrl = null);
        List<Core.OneDriveSharePoint.OneDriveUserCollection.Result> GetSiteUsers(string resourceUrl = null);
        void ProcessFilesFolders(GetAllLibraryItemsArgs getAllItemsArgs);
        void GetSiteLists();

        /// <summary>
        /// processByPath defaults to false, so callers that leave it out get the non-path lookup.
        /// </summary>
        InternalSharePointItem ProcessItem(GetItemArgs getItemArgs, bool processByPath = false);
    }
}
