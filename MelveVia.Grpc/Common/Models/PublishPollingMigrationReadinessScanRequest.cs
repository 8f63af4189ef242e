using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// A readiness scan of a configuration made progress; the portal refreshes its view.
    /// </summary>
    public class PublishPollingMigrationReadinessScanRequest
    {
        public Guid CustomerId { get; set; }
        public Guid UserId { get; set; }
        public Guid ConfigurationId { get; set; }
        public string Id { get; set; }
    }
}
