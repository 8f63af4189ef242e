/*
 * Holds per-user state for a SharePoint scan: site title, team-site flag, whether file permissions
 * are reported, and running totals of libraries, checked-out files, external permissions and site
 * collection administrators. The totals are public fields that callers update directly, with no
 * checks here.
 */
using MelveVia.Grpc.Common.Models;
namespace mireza.Migration.Core.EnvironmentScan.SharePoint
{
    public class SharePointScanProcessUserContext : ScanProcessUserContextBase
    {
        public string SiteTitle;
        private bool _reportOnFilePermissions;
        public bool IsTeamSite;

        public int TotalUserLibraries;
        public long TotalUserCheckedOutFiles;
        public long TotalUserExternalPermissionCount;
        public int TotalUserLibraryCountEmpty;
        public int TotalUserLibraryCountVersioningEnabled;
        public int TotalUserLibraryCountLastModifiedOver12Months;
        public int TotalSiteCollectionAdministrators;

        public SharePointScanProcessUserContext()
            : base()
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
        /// User names, folder and import type go to the base from the item. The totals are not
        /// touched and keep their default of zero, matching what the parameterless constructor sets
        /// explicitly.
        /// </summary>
        public SharePointScanProcessUserContext(ItemToScan item, bool reportOnFilePermissions)
            : base(item.ExportUserName, item.ImportUserName,
                    item.Folder, item.ImportType)

        {
            this.ReportOnFilePermissions = reportOnFilePermissions;
        }

        public bool ReportOnFilePermissions
        {
            get
            {
                return _reportOnFilePermissions;
            }

            set
            {
                _reportOnFilePermissions = value;
            }
        }
    }
}
