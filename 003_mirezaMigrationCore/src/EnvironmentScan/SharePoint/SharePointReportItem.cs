/*
 * Report item for a SharePoint file or folder, adding the library it sits in and whether it is
 * shared externally.
 */
using MelveVia.Grpc.Common.Models.Enums;
namespace mireza.Migration.Core.EnvironmentScan.SharePoint
{
    public class SharePointReportItem : ReportItemBase
    {
        private string _library;
        private bool _sharedExternally;

        /// <summary>
        /// The report type is fixed to Office365, not SharePoint, for every instance built here.
        /// </summary>
        public SharePointReportItem(): base(EnvironmentScanReportType.Office365)
        {
        }

        public string Library
        {
            get { return _library; }
            set { _library = value; }
        }

        public bool SharedExternally
        {
            get { return _sharedExternally; }
            set { _sharedExternally = value; }
        }
    }
}
