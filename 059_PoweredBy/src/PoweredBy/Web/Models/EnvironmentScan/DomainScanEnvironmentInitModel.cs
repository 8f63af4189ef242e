/*
 * Holds a project id together with the ids of the source and destination connections.
 */
using System;

namespace PoweredBy.Web.Models.EnvironmentScan {
    public class DomainScanEnvironmentInitModel {
        public DomainScanEnvironmentInitModel() {
        }

        public Guid ProjectId { get; set; }
        public int SourceConnectionId { get; set; }
        public int DestinationConnectionId { get; set; }
    }
}
