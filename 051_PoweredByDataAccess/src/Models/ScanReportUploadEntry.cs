/*
 * Holds one scan report upload record: its ids and name, upload state, start and expiration times,
 * signed URL and stored object name.
 */
namespace PoweredBy.DataAccess.Models
{
    using MelveVia.Grpc.Common.Models.Enums;
    using System;

    public class ScanReportUploadEntry
    {
        public Guid Id { get; set; }
        public string ReportId { get; set; }
        public string ReportName { get; set; }
        public ScanReportUploadState State { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string SignedUrl { get; set; }
        public string ObjectName { get; set; }
    }
}
