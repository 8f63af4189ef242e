using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Starts or stops the readiness scan of a configuration.
    /// </summary>
    public class MigrationReadinessScanRequest
    {
        public string Id { get; set; }
        public Guid UserId { get; set; }
        public Guid ConfigurationId { get; set; }
        public Guid CustomerId { get; set; }
    }
}
