using NServiceBus;
using System;
using mireza.Migration.Core.EnvironmentScan;

namespace PoweredBy.MigrationInterface.NServiceBus.Events
{
    /// <summary>
    /// Published when the environment scan of a configuration changes state.
    /// </summary>
    public class EnvironmentScanStateChangedEvent : IEvent
    {
        public Guid ConfigurationId { get; set; }
        public EnvironmentScannerStatus State { get; set; }
    }
}
