/*
 * Report item built with the Box report type; ExternalCollaborators stays null until a caller
 * assigns a list.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.Box
{
    public class BoxReportItem : ReportItemBase
    {
        public BoxReportItem() : base(EnvironmentScanReportType.Box)
        {
        }

        public List<string> ExternalCollaborators { get; set; }
    }
}
