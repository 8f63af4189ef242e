/*
 * A per-library record of a user's SharePoint scan. It holds the library's name and dates, file
 * and folder counts and sizes (plain and unique), checked-out files, permission totals, the
 * versioning flag and site collection administrators.
 */
using System;

namespace mireza.Migration.Core.EnvironmentScan.SharePoint
{
    public class SharePointUserLibraryReport : InternalBase
    {
        public SharePointUserLibraryReport() { }
        /// <summary>
        /// The configuration, user id and optional database accessor go to InternalBase, while the
        /// library id becomes Id. So Id names the library, not the user.
        /// </summary>
        public SharePointUserLibraryReport(Configuration configuration, string userId, string libraryId, mireza.Common.IDbAccess dbAccess = null) : base(configuration, userId, dbAccess) 
        {
            Id = libraryId;
        }

        public string UserName { get; set; }

        public string LibraryName { get; set; }

        public DateTime Created { get; set; }

        public DateTime Modified { get; set; }

        public long TotalFileSize { get; set; }

        public long TotalUniqueFileSize { get; set; }

        public long TotalFileCount { get; set; }

        public long TotalFolderCount { get; set; }

        public long TotalCheckedOutFiles { get; set; }

        public long TotalExternalPermissionCount { get; set; }

        public long TotalPermissionCount { get; set; }

        public bool VersioningEnabled { get; set; }

        public long TotalUniqueFileCount { get; set; }

        public long TotalUniqueFolderCount { get; set; }

        public long TotalSiteCollectionAdministrators { get; set; }
    }
}
