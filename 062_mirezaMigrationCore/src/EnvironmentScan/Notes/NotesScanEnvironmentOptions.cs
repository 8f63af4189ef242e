/*
 * Scan options for Notes scans. They add nothing to the base class except reporting their report
 * type as NotesScan.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.Notes
{
    public class NotesScanEnvironmentOptions : BaseScanEnvironmentOptions
    {
        public NotesScanEnvironmentOptions()
            : base()
        {
        }

        public override EnvironmentScanReportType ReportType => EnvironmentScanReportType.NotesScan;
    }
}
