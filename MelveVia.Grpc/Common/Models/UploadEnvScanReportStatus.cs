using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Where an environment scan report upload stands.
    /// </summary>
    public class UploadEnvScanReportStatus
    {
        public Guid Id { get; set; }
        public ScanReportUploadState State { get; set; }
        public string ReportName { get; set; }
        public string SignedUrl { get; set; }
    }
}
