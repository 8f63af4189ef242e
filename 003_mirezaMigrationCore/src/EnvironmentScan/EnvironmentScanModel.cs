/*
 * Snapshot of one environment scan: its options and its file or mail report, held as untyped
 * objects, plus run state, report type, start and end times, progress text, source options and
 * licensing flags.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class EnvironmentScanModel
    {
        /// <summary>
        /// Typed as object, so callers must cast it to the concrete options class before using
        /// source-specific members.
        /// </summary>
        public object Options {get;set;}
        public object FileReport {get;set;}
        public object MailReport {get;set;}
        public EnvironmentScannerStatus State {get;set;}
        public EnvironmentScanReportType ReportType {get;set;}

        /// <summary>
        /// Both times are nullable, and null means the value was never set.
        /// </summary>
        public DateTime? Start { get; set;}
        public DateTime? End { get; set; }

        public bool OtherScanInProgress {get;set;}

        public string ProgressState { get; set; }

        public List<ScanSourceOption> ScanSourceOptions { get; set; }

        public bool IsTrial { get; set; }
        public bool HasLicense { get; set; }
    }
}
