using System;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events
{
    /// <summary>
    /// The upload of an environment scan report has ended; sent on to the browsers.
    /// </summary>
    public class EnvScanReportUploadCompletedEventArgs : EventArgs
    {
        public string Id { get; set; }
        public string SignedUrl { get; set; }
        public ScanReportUploadState State { get; set; }
        public string ReportName { get; set; }
    }
}
