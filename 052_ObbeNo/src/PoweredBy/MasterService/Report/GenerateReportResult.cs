/*
 * Holds the outcome of generating a report: its state, the report bytes if any, and when it was
 * generated.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;

namespace PoweredBy.MasterService.Report
{
    public class GenerateReportResult
    {
        public GenerateReportState State { get; set; }
        public Byte[]? Report { get; set; }
        public DateTime GeneratedOn { get; set; }
    }
}
