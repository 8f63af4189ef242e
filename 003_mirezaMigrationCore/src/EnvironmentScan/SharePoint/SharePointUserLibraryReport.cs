/*
 * Holds the figures reported for one user's library. These cover identity (user, library name and
 * id), created and modified times, file and folder sizes and counts with their unique
 * counterparts, and checked-out files. They also include external and total permission counts, the
 * versioning flag and site collection administrators. Every member is a plain get/set over a
 * private field with no checks. Values therefore stay at their defaults (null, Guid.Empty,
 * DateTime.MinValue, 0, false) until set.
 */
using System;

namespace mireza.Migration.Core.EnvironmentScan.SharePoint
{
    public class SharePointUserLibraryReport
    {
        private string _userName;
        private string _libraryname;
        /// <summary>
        /// Guid.Empty until set; nothing here ties the id to LibraryName.
        /// </summary>
        private Guid _libraryid;
        /// <summary>
        /// Created and Modified default to DateTime.MinValue, so a report never filled in shows
        /// that value rather than an empty date.
        /// </summary>
        private DateTime _created;
        private DateTime _modified;
        /// <summary>
        /// Sizes and counts are longs, so totals over large libraries are not limited to the int
        /// range.
        /// </summary>
        long _totalFileSize;
        long _totalUniqueFileSize;
        long _totalFileCount;
        long _totalFolderCount;
        long _totalCheckedOutFiles;
        /// <summary>
        /// The external and total permission counts are set independently; this class does not
        /// check that the external count stays within the total.
        /// </summary>
        long _totalExternalPermissionCount;
        long _totalPermissionCount;
        bool _versioningEnabled;
        long _totalUniqueFileCount;
        long _totalUniqueFolderCount;
        long _totalSiteCollectionAdministrators;

        public SharePointUserLibraryReport()
        { }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string LibraryName
        {
            get { return _libraryname; }
            set { _libraryname = value; }
        }

        public Guid LibraryId
        {
            get { return _libraryid; }
            set { _libraryid = value; }
        }

        public DateTime Created
        {
            get { return _created; }
            set { _created = value; }
        }

        public DateTime Modified
        {
            get { return _modified; }
            set { _modified = value; }
        }

        public long TotalFileSize
        {
            get { return _totalFileSize; }
            set { _totalFileSize = value; }
        }

        public long TotalUniqueFileSize
        {
            get { return _totalUniqueFileSize; }
            set { _totalUniqueFileSize = value; }
        }

        public long TotalFileCount
        {
            get { return _totalFileCount; }
            set { _totalFileCount = value; }
        }

        public long TotalFolderCount
        {
            get { return _totalFolderCount; }
            set { _totalFolderCount = value; }
        }

        public long TotalCheckedOutFiles
        {
            get { return _totalCheckedOutFiles; }
            set { _totalCheckedOutFiles = value; }
        }

        public long TotalExternalPermissionCount
        {
            get { return _totalExternalPermissionCount; }
            set { _totalExternalPermissionCount = value; }
        }
        public long TotalPermissionCount
        {
            get { return _totalPermissionCount; }
            set { _totalPermissionCount = value; }
        }

        public bool VersioningEnabled
        {
            get { return _versioningEnabled; }
            set { _versioningEnabled = value; }
        }

        public long TotalUniqueFileCount
        {
            get { return _totalUniqueFileCount; }
            set { _totalUniqueFileCount = value; }
        }

        public long TotalUniqueFolderCount
        {
            get { return _totalUniqueFolderCount; }
            set { _totalUniqueFolderCount = value; }
        }

        public long TotalSiteCollectionAdministrators
        {
            get { return _totalSiteCollectionAdministrators; }
            set { _totalSiteCollectionAdministrators = value; }
        }
    }
}
