using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Asks the primary to store an environment scan report file.
    /// </summary>
    public class UploadEnvironmentScanReportRequest
    {
        public string FilePath { get; set; }
        public Guid ConfigurationId { get; set; }
        public string ReportName { get; set; }
    }
}
