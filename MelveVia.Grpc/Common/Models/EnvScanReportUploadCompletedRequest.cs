using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// The upload of an environment scan report has ended.
    /// </summary>
    public class EnvScanReportUploadCompletedRequest
    {
        public string Id { get; set; }
        public string SignedUrl { get; set; }
        public ScanReportUploadState State { get; set; }
        public string ReportName { get; set; }
    }
}
