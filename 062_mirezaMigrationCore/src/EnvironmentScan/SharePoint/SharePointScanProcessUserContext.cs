using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.SharePoint
{
    /// <summary>
    /// Scanner user process context
    /// </summary>
    public class SharePointScanProcessUserContext : ScanProcessUserContextBase
    {
        /// <summary>
        /// The zero assignments only restate the field defaults. Counts start at zero either way.
        /// </summary>
        public SharePointScanProcessUserContext() : base() 
        {
            TotalUserCheckedOutFiles = 0;
            TotalUserExternalPermissionCount = 0;
            TotalUserLibraries = 0;
            TotalUserLibraryCountEmpty = 0;
            TotalUserLibraryCountVersioningEnabled = 0;
            TotalUserLibraryCountLastModifiedOver12Months = 0;
            TotalSiteCollectionAdministrators = 0;
        }

        /// <summary>
        /// Takes the names, folder and import type from the scan item. A null item throws before
        /// ReportOnFilePermissions is set.
        /// </summary>
        public SharePointScanProcessUserContext(ItemToScan item, bool reportOnFilePermissions) : base(item.ExportUserName, item.ImportUserName, item.Folder, item.ImportType)
        {
            ReportOnFilePermissions = reportOnFilePermissions;
        }


        public bool ReportOnFilePermissions { get; set; }

        /// <summary>
        /// The site fields below are public fields, not properties, so reflection over properties
        /// or property-based mapping will not see them.
        /// </summary>
        public string SiteTitle;

        public bool IsTeamSite;

        /// <summary>
        /// The total amount of Libraries for the site
        /// </summary>
        public int TotalUserLibraries;

        /// <summary>
        /// The total amount of checked out files
        /// </summary>
        public long TotalUserCheckedOutFiles;

        /// <summary>
        /// The total amount of external permissions
        /// </summary>
        public long TotalUserExternalPermissionCount;

        /// <summary>
        /// The total amount of libraries with no files
        /// </summary>
        public int TotalUserLibraryCountEmpty;

        /// <summary>
        /// The total about of Libraries with file versioning
        /// </summary>
        public int TotalUserLibraryCountVersioningEnabled;

        /// <summary>
        /// The total amount of libraries where last modified over 12 months
        /// </summary>
        public int TotalUserLibraryCountLastModifiedOver12Months;

        /// <summary>
        /// Count of site collection administrators, kept per user context alongside the library
        /// totals.
        /// </summary>
        public int TotalSiteCollectionAdministrators;


    }
}
