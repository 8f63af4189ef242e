using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events
{
    /// <summary>
    /// A readiness scan result sent to the browsers.
    /// </summary>
    public class MigrationReadinessEventResult
    {
        public string EventId { get; set; }
        public Guid ConfigurationId { get; set; }
        public object ScanState { get; set; }
        public Guid UserId { get; set; }
    }
}
