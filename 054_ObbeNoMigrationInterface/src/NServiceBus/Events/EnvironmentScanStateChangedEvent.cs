/*
 * Event payload reporting a new scanner status for a configuration, with its project, its source
 * connection id and a domain-scan flag.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;
using mireza.Migration.Core.EnvironmentScan;

namespace MelveVia.Grpc.Common.Models.Events
{
    public class EnvironmentScanStateChangedEvent
    {
        public Guid ConfigurationId { get; set; }
        public EnvironmentScannerStatus State { get; set; }
        public Guid ProjectId { get; set; }
        public int SourceConnectionId { get; set; }
        public bool DomainScanEnvironment { get; set; }
    }
}
