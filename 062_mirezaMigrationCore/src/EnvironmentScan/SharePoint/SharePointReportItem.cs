using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.SharePoint
{
    /// <summary>
    /// Report item for One Drive and SharePoint
    /// </summary>
    public class SharePointReportItem : ReportItemBase
    {
        /// <summary>
        /// Report type is always OneDrive here, even when the item comes from a SharePoint scan.
        /// </summary>
        public SharePointReportItem() : base(EnvironmentScanReportType.OneDrive) { }


        public string Library { get; set; }

        public bool SharedExternally { get; set; }
    }
}
