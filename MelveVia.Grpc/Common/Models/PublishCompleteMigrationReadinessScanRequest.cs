using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// A readiness scan of a configuration has ended.
    /// </summary>
    public class PublishCompleteMigrationReadinessScanRequest
    {
        public Guid CustomerId { get; set; }
        public Guid UserId { get; set; }
        public Guid ConfigurationId { get; set; }
        public string Id { get; set; }
        public string SignedUrl { get; set; }
        public string ReportName { get; set; }
    }
}
