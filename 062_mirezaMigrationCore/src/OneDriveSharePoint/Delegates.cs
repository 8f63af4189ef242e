/*
 * Declares three callback delegate types: one receives a whole item list before processing, and
 * two return a bool for each item, the third also taking a library and a user context.
 */
namespace mireza.Migration.Core.OneDriveSharePoint
{
    using System.Collections.Generic;

    using mireza.Migration.Core.EnvironmentScan.SharePoint;

    public class Delegates
    {
        public delegate void PreProcessDelegate(List<InternalSharePointItem> item);

        public delegate bool ProcessOneDriveItemDelegate(InternalSharePointItem item);

        public delegate bool ProcessReportItemDelegate(
            InternalSharePointList library,
            InternalSharePointItem reportItem,
            SharePointScanProcessUserContext context);
    }
}
