using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events
{
    /// <summary>
    /// A report that the primary generated is ready (or failed).
    /// </summary>
    public class GenerateReportCompletedInfo
    {
        public string MigrationItemId { get; set; }
        public Guid ConfigurationId { get; set; }
        public DateTime? GeneratedOn { get; set; }
        public GenerateReportState GenerateReportState { get; set; }
        public Guid CustomerId { get; set; }
        public Guid UserId { get; set; }
        public bool IsFailureItemsReport { get; set; }
    }
}
