using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// The state of the environment scan that the primary runs.
    /// </summary>
    public class EnvironmentMigrationScanStatusModel
    {
        public Guid ConfigurationId { get; set; }
        public EnvironmentScannerStatus Status { get; set; }
    }
}
