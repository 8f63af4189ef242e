using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events
{
    /// <summary>
    /// An environment scan changed its state.
    /// </summary>
    public class EnvironmentScanStateChangedInfo
    {
        public EnvironmentScannerStatus State { get; set; }
        public Guid ConfigurationId { get; set; }
        public Guid ProjectId { get; set; }
        public int SourceConnectionId { get; set; }
        public bool DomainScanEnvironment { get; set; }
    }
}
